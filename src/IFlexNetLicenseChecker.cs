/*
 * Contract for a FlexNet license check: an Initialize step, a Validate that returns feature
 * specifications, the most recent warning, and a USB-key license lookup.
 */
using ULM.FlexNet;

namespace Rendario.Applications.Perseus.Licensing
{
    public interface IFlexNetLicenseChecker
    {
        void Initialize();

        IFlexNetFeatureSpecifications Validate(string optionName, string productVersion, int numLicenses,
            bool subscriptionLicense, string licenseId = null, string licenseFile = null);

        FlexWarning? LastWarning { get; }

        string FindUsbKeyLicense();
    }
}
