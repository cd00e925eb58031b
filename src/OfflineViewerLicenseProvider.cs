/*
 * Grants an offline-viewer license when an application setting is present or the caller asked to
 * start as offline viewer. That license carries only the OfflineViewer option and forbids creating
 * projects.
 */
using System;
using System.Configuration;
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;
namespace Rendario.Applications.Perseus.Licensing
{
    internal class OfflineViewerLicenseProvider : BaseLicenseProvider
    {
        /// <summary>
        /// The settings key is read on each DoValidation call. Because it is settable, it can be
        /// changed before validation to read a different key.
        /// </summary>
        internal string OfflineViewerLicenseAppConfigKey { get; set; } = "Licensing.OfflineViewer";
        private readonly bool startingOfflineViewer;

        public OfflineViewerLicenseProvider(ILogger logger, bool startAsOfflineViewer = false)
            : base(logger,"Offline Viewer Licensing")
        {
            startingOfflineViewer = startAsOfflineViewer;
        }

        protected override bool DoValidation()
        {
            string offlineViewerSetting = ConfigurationManager.AppSettings[OfflineViewerLicenseAppConfigKey];
            // Any non-empty value enables the license, whatever its text. With no value, the
            // startAsOfflineViewer flag alone still validates.
            if (string.IsNullOrEmpty(offlineViewerSetting) && !startingOfflineViewer)
            {
                Logger.Write("No Offline Viewer License present", LogSeverity.Verbose, Category.Developer2, LoggingOriginator);
                // Returns false without setting any provider state here.
                return false;
            }
            IsValid = true;
            NotValidErrorMessage = string.Empty;
            LicensedOptions.Add(new LicenseOption(LicenseOptionName.OfflineViewer));
            CanCreateProjects = false;
            LicenseInfoDescription = "Licensed for Offline Viewer.";
            return true;
        }

        public override void StartTrialLicense()
        {
            var message = "Trial license is not supported for Offline Viewer";
            Logger.Write(message, LogSeverity.Verbose, Category.Developer2, LoggingOriginator);
            throw new NotSupportedException(message);
        }
    }
}
