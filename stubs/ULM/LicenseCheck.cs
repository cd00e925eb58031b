// Stand-in for the FlexNet licensing library's licence check, which can't be had here.
// It holds no licence, so every checkout is refused.
namespace ULM.FlexNet
{
    public static class LicenseCheck
    {
        public static FlexWarning? LastWarning { get; private set; }

        public static void Init()
        {
            LastWarning = null;
        }

        public static FeatureSpecifications Checkout(string feature, string version, int numLicenses,
            bool subscriptionLicense, string licenseId, string licenseFile)
        {
            throw new FlexException($"No licence for feature {feature} version {version}.", "NotLicensed");
        }
    }
}
