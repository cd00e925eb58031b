/*
 * State that one license source exposes after Validate. LicenseService calls Validate on each
 * provider in priority order, calls Invalidate when Validate throws, and then reads these
 * properties from the provider it chose.
 */
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;
using System;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Licensing
{
    public interface ILicenseProvider
    {
        bool IsRegistered { get; }
        bool IsValid { get; }
        bool IsInternal { get; }
        string NotValidErrorMessage { get; }
        bool IsTrialLicense { get; }
        bool IsExpired { get; }
        DateTime ExpiryDate { get; }
        IEnumerable<LicenseOption> GetLicensedOptions();

        bool CanCreateProjects { get; }
        string LicenseInfoDescription { get; }
        void Validate();
        void Invalidate();
        void StartTrialLicense();
        bool CanStartTrialLicense { get; }
    }
}
