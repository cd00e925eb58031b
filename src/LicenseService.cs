/*
 * Chooses one license provider from a priority-ordered list and exposes its state as the
 * application's license. InitLicense validates providers in order, stops at the first valid one,
 * keeps it in currentProvider, and copies its options into licensedOptions, where EvaluateOptions
 * may add a derived PerseusProServer option. Every ILicenseService member reads through
 * currentProvider or licensedOptions, and they stay consistent because InitLicense rebuilds both
 * together. RegisterLicenseAlternate inserts an extra provider and re-runs InitLicense.
 */
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Licensing
{
    public class LicenseService : ILicenseService
    {
        private const string LoggingOriginator = "LicenseService";

        private ILicenseProvider currentProvider;

        private readonly IList<ILicenseProvider> licenseProviders;
        private readonly ILogger logger;

        /// <summary>
        /// The default priority order is offline viewer, FlexNet, BProtected, then internal; an
        /// earlier valid provider hides all later ones.
        /// </summary>
        public LicenseService(ILogger logger, string appDataPath = null, bool startAsOfflineViewer = false) : this(logger,
            new OfflineViewerLicenseProvider(logger, startAsOfflineViewer),
            new FlexNetLicenseProvider(logger, new FlexNetLicenseChecker(logger)),
            new BProtectedLicenseProvider(logger),
            new InternalLicensingProvider(logger,appDataPath))
        {
        }

        /// <summary>
        /// Holds the chosen provider's options plus any derived PerseusProServer entry; InitLicense
        /// clears and refills it.
        /// </summary>
        private readonly IList<LicenseOption> licensedOptions = new List<LicenseOption>();

        /// <summary>
        /// The array is copied into a list so RegisterLicenseAlternate can insert into it later.
        /// InitLicense runs at once, so every property is ready as soon as construction returns.
        /// </summary>
        internal LicenseService(ILogger logger, params ILicenseProvider[] licenseProvidersInOrderOfPriority)
        {
            this.logger = logger;
            licenseProviders = new List<ILicenseProvider>(licenseProvidersInOrderOfPriority);

            InitLicense();
        }

        private void InitLicense()
        {
            // Clearing first keeps a re-run after RegisterLicenseAlternate from duplicating
            // options.
            licensedOptions.Clear();
            EvaluateOptions(new List<LicenseOption>());

            ILicenseProvider preferredProvider = null;
            foreach (var provider in licenseProviders)
            {
                try
                {
                    provider.Validate();
                }
                catch (Exception e)
                {
                    // A provider whose validation threw is logged and then invalidated, so the
                    // loop can treat it as not valid and move on.
                    logger.WriteException("Error while validating license.", Category.InternalError,
                        LoggingOriginator, e);
                    provider.Invalidate();
                }

                // The first provider is taken as a fallback. An invalid choice is then replaced by
                // any official provider, or by any valid one. For example, with A invalid, B
                // invalid and official, and C invalid, B stays chosen, so B's error message is
                // shown. If C were valid, C would replace B.
                if (preferredProvider == null
                    || (!preferredProvider.IsValid && provider is ICustomerOfficialProvider)
                    || (!preferredProvider.IsValid && provider.IsValid)
                )
                {
                    preferredProvider = provider;
                }
                if (preferredProvider.IsValid)
                {
					// there's a valid option
                    break;
                }
            }

            currentProvider = preferredProvider;

            if (currentProvider != null)
            {
                // Options come only from a valid provider; otherwise licensedOptions stays empty
                // and IsLicensed is false for every option.
                if (IsValid)
                {
                    EvaluateOptions(currentProvider.GetLicensedOptions());
                }
                // The description is built even when the chosen provider is invalid; it then lists
                // no options.
                AppendLicencedOptionsDescription();
            }
        }

        /// <summary>
        /// Example: a provider description "X" with options A and B yields "X\n  Licensed Options -
        /// \n    A,\n    B", with no comma after the last name.
        /// </summary>
        private void AppendLicencedOptionsDescription()
        {
            LicenseInfoDescription = currentProvider.LicenseInfoDescription;
            LicenseInfoDescription += "\n  Licensed Options - \n    ";
            for (var i = 0; i < licensedOptions.Count; i++)
            {
                LicenseInfoDescription += licensedOptions[i].LicenseDisplayName;
                if (i < licensedOptions.Count - 1)
                {
                    LicenseInfoDescription += ",\n    ";
                }
            }
        }

        private bool CheckLicenseAlternate(ILicenseAlternate licenseAlternate)
        {
            // Only an alternate whose Guid equals this fixed value is accepted.
            Guid expectedGuid = Guid.Parse("{9228DB87-59FE-48DB-819E-AF92F59751F5}");
            return licenseAlternate.Guid == expectedGuid;
        }

        private void EvaluateOptions(IEnumerable<LicenseOption> options)
        {
            foreach (LicenseOption option in options)
            {
                licensedOptions.Add(option);
            }

            // PerseusProServer is added when any SAR, GridSampling, Forest, TimeSeries or
            // Hydrology option is activated and no PerseusProServer entry exists yet. The
            // existing-entry check ignores activation, so an inactive PerseusProServer option
            // blocks the derived one.
            if (!licensedOptions.Any(l => l != null && l.LicenseName == LicenseOptionName.PerseusProServer))
            {
                if (IsLicensed(LicenseOptionName.SAR) || IsLicensed(LicenseOptionName.GridSampling) ||
                    IsLicensed(LicenseOptionName.Forest) || IsLicensed(LicenseOptionName.TimeSeries) ||
                    IsLicensed(LicenseOptionName.Hydrology))
                {
                    licensedOptions.Add(new LicenseOption(LicenseOptionName.PerseusProServer));
                }
            }
        }

        #region ILicenseService Members

        /// <summary>
        /// With no chosen provider, this and the other boolean properties report false.
        /// </summary>
        public bool IsValid => currentProvider != null && currentProvider.IsValid;

        public string NotValidErrorMessage
        {
            get
            {
                if (currentProvider != null)
                {
                    return currentProvider.NotValidErrorMessage;
                }
                return string.Empty;
            }
        }

        public bool IsTrialLicense => currentProvider != null && currentProvider.IsTrialLicense;
        public bool IsExpired => currentProvider != null && currentProvider.IsExpired;
        public bool IsRegistered => currentProvider != null && currentProvider.IsRegistered;

        public DateTime ExpiryDate
        {
            get
            {
                if (currentProvider != null)
                {
                    return currentProvider.ExpiryDate;
                }
                // With no chosen provider the license never expires.
                return DateTime.MaxValue;
            }
        }

        public string LicenseInfoDescription { get; private set; }

        public bool CanCreateProjects => currentProvider != null && currentProvider.CanCreateProjects;

        public bool IsInternal => currentProvider != null && currentProvider.IsInternal;

        /// <summary>
        /// Only the first provider able to start a trial is used. InitLicense is not re-run here,
        /// so the properties keep showing the earlier choice.
        /// </summary>
        public void StartTrialLicense()
        {
            logger.Write("Start Trial License...", LogSeverity.Verbose, Category.Developer2, LoggingOriginator);
            foreach (ILicenseProvider provider in licenseProviders)
            {
                if (provider.CanStartTrialLicense)
                {
                    provider.StartTrialLicense();
                    return;
                }
            }
            throw new NotSupportedException("No providers are able to start a trial license.");
        }

        public bool CanStartTrialLicense()
        {
            foreach (ILicenseProvider provider in licenseProviders)
            {
                if (provider.CanStartTrialLicense)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only activated options are listed, by display name.
        /// </summary>
        public IList<string> CurrentOptionNames => licensedOptions.Where(l => l.IsActivated)
            .Select(l => l.LicenseDisplayName).ToList();

        public bool IsLicensed(LicenseOptionName option)
        {
            return licensedOptions.Any(l => l != null && l.LicenseName == option && l.IsActivated);
        }

        public LicenseOption GetLicense(LicenseOptionName option)
        {
            // Returns null when no option has that name; SingleOrDefault throws
            // InvalidOperationException if two options share it.
            return licensedOptions.SingleOrDefault(l => l.LicenseName == option);
        }

        public void RegisterLicenseAlternate(ILicenseAlternate licenseAlternate)
        {
            if (CheckLicenseAlternate(licenseAlternate))
            {
                logger.Write(string.Format("Using alternate license provider, GUID = {0}", licenseAlternate.Guid),
                    LogSeverity.Information, Category.Notification, LoggingOriginator);

                ILicenseProvider externalLicenseSource = new ExternalLicenseProvider(logger, licenseAlternate);
                // Index 1 places the alternate second in priority; with the default constructor
                // that is just after the offline viewer.
                licenseProviders.Insert(1, externalLicenseSource);

                // Re-running InitLicense re-validates providers from the top, so the alternate is
                // used only if no earlier provider is valid.
                InitLicense();
            }
            else
            {
                logger.Write(string.Format("Unknown alternate license provider,  GUID = {0}", licenseAlternate.Guid),
                    LogSeverity.Warning, Category.InternalError, LoggingOriginator);
            }
        }

        #endregion ILicenseService Members
    }
}
