/*
 * Checks that OfflineViewerLicenseProvider is valid only when its configured app-setting key is
 * present.
 */
using Rendario.Applications.Perseus.Licensing.Logging;
using Xunit;

namespace Rendario.Applications.Perseus.Licensing.Tests
{
    public class OfflineViewerLicenseProviderTests
    {
        [Fact]
        public void SettingSelectsTheOfflineViewerAndItsAbsenceDoesNot()
        {
            var bySetting = new OfflineViewerLicenseProvider(new LicenseLogger())
            {
                // Any key that the test config holds stands for a set Licensing.OfflineViewer.
                OfflineViewerLicenseAppConfigKey = FlexNetLicenseProvider.ActivateFlexNetProviderKey
            };
            // Keeps the default key, which the test expects to find unset.
            var byNeither = new OfflineViewerLicenseProvider(new LicenseLogger());

            // Both providers are validated before IsValid is read.
            bySetting.Validate();
            byNeither.Validate();

            Assert.True(bySetting.IsValid);
            Assert.False(byNeither.IsValid);
        }
    }
}
