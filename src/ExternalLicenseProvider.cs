/*
 * Adapts an external licensing source to the base provider. Validation copies each option the
 * source reports into LicensedOptions. It marks the license valid and registered only when at
 * least one option exists. Trial licenses are refused.
 */
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;
using System;
using System.Linq;

namespace Rendario.Applications.Perseus.Licensing
{
    internal class ExternalLicenseProvider : BaseLicenseProvider
    {
        private ILicenseAlternate externalLicensing;

        /// <summary>
        /// A null source throws on GetType before the field is set.
        /// </summary>
        public ExternalLicenseProvider(ILogger logger, ILicenseAlternate externalLicensing) : base(logger, externalLicensing.GetType().Name)
        {
            this.externalLicensing = externalLicensing;
        }

        protected override bool DoValidation()
        {
            foreach (LicenseOptionName option in externalLicensing.Options)
            {
                LicensedOptions.Add(new LicenseOption(option));
            }
            // With no options, IsValid, IsRegistered and CanCreateProjects keep their earlier
            // values, so the return reflects whatever IsValid already held.
            if (externalLicensing.Options.Count() > 0)
            {
                IsValid = true;
                IsRegistered = true;
                CanCreateProjects = externalLicensing.Options.Contains(LicenseOptionName.PerseusProServer);
            }
            return IsValid;
        }

        public override void StartTrialLicense()
        {
            string message = string.Format("Trial license is not supported by {0}", UserFriendlyName);

            Logger.Write(message, LogSeverity.Verbose, Category.Developer2, LoggingOriginator);
            // Callers must catch this exception, which is only logged at verbose severity.
            throw new NotSupportedException(message);
        }
    }
}
