/*
 * Checks FlexNetLicenseProvider when every checkout is refused. LicenseCheck.Checkout throws
 * FlexException, and the provider is expected to stay registered while being neither valid nor
 * able to create projects.
 */
using System;
using System.Linq;
using Maps.Plugins.Interfaces.Services.LicenseService;
using Rendario.Applications.Perseus.Licensing.Logging;
using Xunit;

namespace Rendario.Applications.Perseus.Licensing.Tests
{
    public class FlexNetLicenseProviderTests
    {
        [Fact]
        public void RefusedCheckoutsGiveOneOptionNotActivatedEach()
        {
            var logger = new LicenseLogger();
            var provider = new FlexNetLicenseProvider(logger, new FlexNetLicenseChecker(logger));

            // Validate runs before any property or option is read.
            provider.Validate();

            var options = provider.GetLicensedOptions().ToList();
            Assert.True(provider.IsRegistered);
            Assert.False(provider.IsValid);
            Assert.False(provider.CanCreateProjects);
            // Expects one option per FlexNetOption member, so a member added to that enum must
            // also come back from GetLicensedOptions, not activated.
            Assert.Equal(Enum.GetValues(typeof(FlexNetLicenseProvider.FlexNetOption)).Length, options.Count);
            Assert.All(options, option => Assert.False(option.IsActivated));
            Assert.Contains(options, option => option.LicenseName == LicenseOptionName.Annotations);
            Assert.Contains(options, option => option.LicenseName == LicenseOptionName.Mineralogy);
        }
    }
}
