/*
 * Adapts ULM.FeatureSpecifications to IFlexNetFeatureSpecifications by forwarding Get and Has
 * unchanged. Both are implemented explicitly, so they can be reached only through the interface.
 */
using ULM;

namespace Rendario.Applications.Perseus.Licensing.License.Connectors
{
    internal class FlexNetFeatureSpecifications : IFlexNetFeatureSpecifications
    {
        private ULM.FeatureSpecifications featureSpecifications;

        public FlexNetFeatureSpecifications(ULM.FeatureSpecifications featureSpecifications)
        {
            this.featureSpecifications = featureSpecifications;
        }

        T IFlexNetFeatureSpecifications.Get<T>()
        {
            return featureSpecifications.Get<T>();
        }

        bool IFlexNetFeatureSpecifications.Has<T>()
        {
            return featureSpecifications.Has<T>();
        }
    }
}
