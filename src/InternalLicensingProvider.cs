/*
 * Grants an internal-use license when LicenseServiceClient reports the product as licensed. On
 * success it fills in the full provider state and reads the option list through an
 * InternalLicenseOptionProvider built from the app data path. Trial licenses are refused with
 * NotSupportedException.
 */
using System;
using Rendario.Applications.Licensing;
using Rendario.Applications.Perseus.Licensing.Logging;

namespace Rendario.Applications.Perseus.Licensing
{
    internal class InternalLicensingProvider : BaseLicenseProvider
    {
        private const string ProductId = "YOUR-PRODUCT-ID";
        private const string ProductName = "Maps 3.0";

        private InternalLicenseOptionProvider optionProvider;

        public InternalLicensingProvider(ILogger logger, string appDataPath = null)
            : base(logger, "Internal Licensing")
        {
            optionProvider = new InternalLicenseOptionProvider(appDataPath);
        }

        /// <summary>
        /// On success every state flag is set, including IsInternal, which
        /// LicenseService.IsInternal passes on. On failure nothing is set here and false is
        /// returned.
        /// </summary>
        protected override bool DoValidation()
        {
            if (LicenseServiceClient.IsLicensed(ProductId, ProductName))
            {
                IsInternal = true;
                IsValid = true;
                NotValidErrorMessage = string.Empty;
                // Options are appended to LicensedOptions, not substituted for its contents.
                LicensedOptions.AddRange(optionProvider.Read());
                IsRegistered = true;
                IsTrialLicense = false;
                IsExpired = false;
                CanCreateProjects = true;
                LicenseInfoDescription = "Licensed for INTERNAL USE ONLY.";

                return true;
            }
            else
            {
                return false;
            }
        }

        public override void StartTrialLicense()
        {
            string message = string.Format("Trial license is not supported by {0}", UserFriendlyName);

            // The refusal is logged before the throw, so it appears in the log even if the caller
            // swallows the exception.
            Logger.Write(message, LogSeverity.Verbose, Category.Developer2, LoggingOriginator);
            throw new NotSupportedException(message);
        }
    }
}
