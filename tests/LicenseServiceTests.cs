/*
 * Tests LicenseService built with a logger alone, or with a null path and the offline-viewer flag,
 * when no licence source grants a licence. The unlicensed case expects the service's error message
 * to equal that of a BProtectedLicenseProvider validated on its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Maps.Plugins.Interfaces.Services.LicenseService;
using Rendario.Applications.Perseus.Licensing.Logging;
using Xunit;

namespace Rendario.Applications.Perseus.Licensing.Tests
{
    public class LicenseServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a new logger.
        /// </summary>
        private readonly ILogger logger = new LicenseLogger();

        [Fact]
        public void StartsNotValidWithTheBProtectedStateAndATrialOnOffer()
        {
            var service = new LicenseService(logger);
            var bProtected = new BProtectedLicenseProvider(logger);
            // Only the test validates this provider. The service is expected to reach the same
            // message from its constructor alone.
            bProtected.Validate();

            Assert.False(service.IsValid);
            Assert.False(service.IsRegistered);
            Assert.NotEmpty(service.NotValidErrorMessage);
            Assert.Equal(bProtected.NotValidErrorMessage, service.NotValidErrorMessage);
            // A trial is expected to be on offer even though the licence is not valid.
            Assert.True(service.CanStartTrialLicense());
            Assert.False(service.CanCreateProjects);
            Assert.Empty(service.CurrentOptionNames);
            Assert.False(service.IsLicensed(LicenseOptionName.Maps));
        }

        [Fact]
        public void OfflineViewerArgumentLicensesTheViewerAlone()
        {
            // The second argument is the app-data path, passed here as null. The third turns on
            // offline-viewer mode.
            var service = new LicenseService(logger, null, true);

            Assert.True(service.IsValid);
            Assert.True(service.IsLicensed(LicenseOptionName.OfflineViewer));
            Assert.True(service.GetLicense(LicenseOptionName.OfflineViewer).IsActivated);
            // Expects exactly one name, so no option other than the viewer is licensed in this
            // mode.
            Assert.Equal(new[] { "OfflineViewer" }, service.CurrentOptionNames);
            Assert.False(service.CanCreateProjects);
        }

        [Fact]
        public void StartTrialLicenseRethrowsTheRefusalOrHasNoProvider()
        {
            // Without the viewer, the refusal thrown by LicenceActivator.Trial is expected to
            // reach the caller as COMException. In offline-viewer mode, NotSupportedException is
            // expected instead.
            Assert.Throws<COMException>(() => new LicenseService(logger).StartTrialLicense());
            Assert.Throws<NotSupportedException>(() => new LicenseService(logger, null, true).StartTrialLicense());
        }

        [Fact]
        public void UnknownLicenseAlternateChangesNothing()
        {
            var service = new LicenseService(logger);
            // Captured before registering, so the test can show the message is unchanged
            // afterwards.
            string message = service.NotValidErrorMessage;

            service.RegisterLicenseAlternate(new UnknownAlternate());

            Assert.False(service.IsValid);
            Assert.False(service.CanCreateProjects);
            Assert.False(service.IsLicensed(LicenseOptionName.PerseusProServer));
            Assert.Empty(service.CurrentOptionNames);
            Assert.Equal(message, service.NotValidErrorMessage);
        }

        /// <summary>
        /// Each instance has a new random Guid, which the service has not seen before, and offers
        /// PerseusProServer.
        /// </summary>
        private class UnknownAlternate : ILicenseAlternate
        {
            public Guid Guid { get; } = Guid.NewGuid();
            public IEnumerable<LicenseOptionName> Options => new[] { LicenseOptionName.PerseusProServer };
        }
    }
}
