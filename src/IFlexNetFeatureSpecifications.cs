/*
 * Contract for querying typed feature specifications: fetch one or test for its presence.
 */
using ULM;

namespace Rendario.Applications.Perseus.Licensing
{
    public interface IFlexNetFeatureSpecifications
    {
        T Get<T>() where T : class, IFeatureSpecification;
        bool Has<T>() where T : class, IFeatureSpecification;
    }
}
