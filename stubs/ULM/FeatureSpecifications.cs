// Stand-in for the FlexNet licensing library's specifications of a checked-out feature, which
// can't be had here.
using System.Collections.Generic;
using System.Linq;

namespace ULM
{
    public class FeatureSpecifications
    {
        private readonly List<IFeatureSpecification> specifications;

        public FeatureSpecifications(IEnumerable<IFeatureSpecification> specifications)
        {
            this.specifications = specifications.ToList();
        }

        public T Get<T>() where T : class, IFeatureSpecification
        {
            return specifications.OfType<T>().FirstOrDefault();
        }

        public bool Has<T>() where T : class, IFeatureSpecification
        {
            return specifications.OfType<T>().Any();
        }
    }
}
