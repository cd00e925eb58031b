/*
 * Wraps ULM's static LicenseCheck API for the FlexNet provider. Initialize runs LicenseCheck.Init,
 * Validate checks out a feature and wraps the result in FlexNetFeatureSpecifications, and
 * LastWarning exposes LicenseCheck's latest warning. A FlexException is turned into a
 * FlexNetValidationException carrying the error name. FindUsbKeyLicense looks for a license file
 * in the root of removable drives.
 */
using System;
using System.IO;
using System.Linq;
using Rendario.Applications.Perseus.Licensing.License.Connectors;
using Rendario.Applications.Perseus.Licensing.License.Connectors.Exceptions;
using Rendario.Applications.Perseus.Licensing.Logging;
using ULM;
using ULM.FlexNet;

namespace Rendario.Applications.Perseus.Licensing
{
    internal class FlexNetLicenseChecker : IFlexNetLicenseChecker
    {
        private readonly ILogger logger;
        private const string DefaultMapsLicenseFilename = "MapsLicenses.txt";

        public FlexNetLicenseChecker(ILogger logger)
        {
            this.logger = logger;
        }
        
        public void Initialize()
        {
            LicenseCheck.Init();
        }

        /// <summary>
        /// Arguments go to LicenseCheck.Checkout unchanged; the original FlexException is kept as
        /// the inner exception.
        /// </summary>
        public IFlexNetFeatureSpecifications Validate(string optionName, string productVersion, int numLicenses,
            bool subscriptionLicense, string licenseId = null, string licenseFile = null)
        {
            try
            {
                return new FlexNetFeatureSpecifications(
                    LicenseCheck.Checkout(optionName, productVersion, numLicenses, subscriptionLicense, licenseId, licenseFile)
                    );
            }
            catch (FlexException ex)
            {
                throw new FlexNetValidationException(ex.Message, ex.ErrorName, ex);
            }
        }
        public FlexWarning? LastWarning
        {
            // Read from the static LicenseCheck after each call; this object keeps no warning of
            // its own.
            get { return LicenseCheck.LastWarning; }
        }

        /// <summary>
        /// Returns the first removable drive root, in GetDrives order, holding MapsLicenses.txt, or
        /// null. Example: E: without the file and F: with it gives F:\MapsLicenses.txt.
        /// </summary>
        public string FindUsbKeyLicense()
        {
            string licenseFile = null;
            try
            {
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable))
                {
                    string file = Path.Combine(drive.RootDirectory.FullName, DefaultMapsLicenseFilename);

                    if (File.Exists(file))
                    {
                        licenseFile = file;
                        break;
                    }
                }
                return licenseFile;
            }
            catch (Exception ex)
            {
                logger.WriteException("Cannot check removable drives for a Maps license file.", Category.InternalError, "FlexNetLicenseProvider", ex);
                return licenseFile;
            }
        }
    }
}
