/*
 * Licence state a caller can read, plus the two calls that change it: starting a trial and
 * registering an alternate licence source. Per-option queries take a LicenseOptionName, while
 * CurrentOptionNames gives the option names as strings.
 */
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services.LicenseService
{
    public interface ILicenseService
    {
        bool IsValid { get; }
        string NotValidErrorMessage { get; }
        bool IsTrialLicense { get; }
        bool IsExpired { get; }
        bool IsRegistered { get; }
        DateTime ExpiryDate { get; }
        string LicenseInfoDescription { get; }
        bool CanCreateProjects { get; }
        bool IsInternal { get; }
        void StartTrialLicense();
        /// <summary>
        /// A method rather than a property, so a caller must call it to ask.
        /// </summary>
        bool CanStartTrialLicense();
        IList<string> CurrentOptionNames { get; }
        bool IsLicensed(LicenseOptionName option);
        LicenseOption GetLicense(LicenseOptionName option);
        void RegisterLicenseAlternate(ILicenseAlternate licenseAlternate);
    }
}
