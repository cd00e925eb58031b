/*
 * Checks Maps licenses against FlexNet, one feature per FlexNetOption member. The constructor
 * reads two app settings: whether the provider is enabled, and an optional local license file
 * path. When enabled, DoValidation prefers a license file found on a removable drive, then the
 * configured path, and passes null when the file does not exist. It initialises the checker and
 * checks out each feature in turn, adding a LicenseOption per result. The license counts as valid
 * when at least one option is activated; trial licenses are not supported.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Rendario.Applications.Perseus.Licensing.License.Connectors;
using Rendario.Applications.Perseus.Licensing.License.Connectors.Exceptions;
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;
using ULM;
using ULM.FlexNet;

namespace Rendario.Applications.Perseus.Licensing
{
    public class FlexNetLicenseProvider : BaseLicenseProvider, ICustomerOfficialProvider
    {
        #region options names/identifiers

        /// <summary>
        /// The member names, not the Description texts, are sent to FlexNet as feature names;
        /// declaration order is the order features are checked and added.
        /// </summary>
        internal enum FlexNetOption
        {
            [Description("XtOnline")] FMapsXtOnline,
            [Description("TemOnline")] FMapsTemOnline,
            [Description("ExternalImageImport")] FMapsExternalImageImport,
            [Description("Stitching")] FMapsStitching,
            [Description("Annotations")] FMapsAnnotations,
            [Description("BigSnapshot")] FMapsBigSnapshot,
            [Description("StageCorrelation")] FMapsStageCorrelation,
            [Description("ColorCorrelation")] FMapsColorCorrelation,
            [Description("ArrayTomography")] FMapsArrayTomography,
            [Description("Analytics")] FMapsAnalytics,
            [Description("Mineralogy")] FMapsMineralogy,
        }

        #endregion

        public const string ActivateFlexNetProviderKey = "ActivateFlexNetProvider";
        public const string MapsLicenseFileKey = "LocalLicenseFile";
        public const string ProductVersion = "3.0";

        private readonly bool isActivated;
        private readonly IFlexNetLicenseChecker flexNetLicenseChecker;
        /// <summary>
        /// Starts as the configured path and is overwritten during each DoValidation with the path
        /// actually used.
        /// </summary>
        private string mapsLicenseFilePath;

        public FlexNetLicenseProvider(ILogger logger, IFlexNetLicenseChecker flexNetLicenseChecker) : base(logger, "FlexNet Licensing")
        {
            this.flexNetLicenseChecker = flexNetLicenseChecker;

            // Read activate flex net provider value from app.config
            string valueStr = ConfigurationManager.AppSettings?[ActivateFlexNetProviderKey];
            isActivated = false;
            if (!string.IsNullOrWhiteSpace(valueStr))
            {
                // TryParse accepts only true or false, in any letter case; a missing key or a
                // value such as "yes" leaves the provider disabled.
                bool.TryParse(valueStr, out isActivated);
            }
            mapsLicenseFilePath = ConfigurationManager.AppSettings?[MapsLicenseFileKey];
        }

        public override void StartTrialLicense()
        {
            // CanStartTrialLicense is never set by this provider, so it stays false.
            throw new InvalidOperationException("Maps trial license is not supported by FlexNet license provider.");
        }

        protected override bool DoValidation()
        {
            try
            {
                // When disabled, nothing is filled in, so the state stays as the preceding
                // Invalidate left it and the check reports failure.
                if (!isActivated)
                {
                    return false;
                }

                // A license file on a removable drive takes priority over the configured path.
                mapsLicenseFilePath = flexNetLicenseChecker.FindUsbKeyLicense() ?? mapsLicenseFilePath;
                if (mapsLicenseFilePath != null && !File.Exists(mapsLicenseFilePath))
                {
                    Logger.Write($"No license file found there, falling back to Trusted Storage license validation : {mapsLicenseFilePath}",
                        LogSeverity.Warning, Category.Developer2, nameof(FlexNetLicenseProvider));
                    // A null path is passed to the checker as the license file for every feature
                    // check below.
                    mapsLicenseFilePath = null;
                }

                // Initialisation must come before any checkout; its warnings are logged right
                // away.
                flexNetLicenseChecker.Initialize();
                LogIfAny(flexNetLicenseChecker.LastWarning);

                var options = Enum.GetValues(typeof(FlexNetOption)).Cast<FlexNetOption>();

                foreach (var option in options)
                {
                    string optionName = Enum.GetName(typeof(FlexNetOption), option);
                    LicenseOption maybeLicenseOption = null;
                    try
                    {
                        // Checks out one license, non-subscription, with no license ID, against
                        // this product version.
                        var specifications = flexNetLicenseChecker.Validate(optionName, ProductVersion, 1, false, null, mapsLicenseFilePath);
                        LogIfAny(flexNetLicenseChecker.LastWarning);

                        // An option is only created when both the version and the expiry
                        // specification are present; otherwise the feature is left out entirely,
                        // not even added as inactive.
                        if (specifications.Has<IVersionInfoSpecification>() && specifications.Has<ITimeBoundedSpecification>())
                        {
                            var versionInfo = specifications.Get<IVersionInfoSpecification>();
                            var timeBomb = specifications.Get<ITimeBoundedSpecification>();
                            // Active only when the versions compare equal and the expiry lies in
                            // the future. Example: feature version "3.0.0" differs from "3.0"
                            // because the build parts are 0 and -1, so the option is added
                            // inactive.
                            maybeLicenseOption = ConvertOption(option,
                                new Version(ProductVersion).Equals(new Version(versionInfo.Version)) &&
                                timeBomb.ExpirationDate > DateTime.Now, false, timeBomb.ExpirationDate);
                        }
                    }
                    catch (FlexNetValidationException flexException)
                    {
                        // A failed checkout still adds the option, marked inactive with no expiry,
                        // and the loop moves on to the next feature.
                        Logger.Write($"Cannot validate {optionName} license option ({flexException.ErrorCode}).", LogSeverity.Warning, Category.Developer2, nameof(FlexNetLicenseProvider));
                        // Supposed to keep going.
                        maybeLicenseOption = ConvertOption(option, false, false, null);
                    }
                    if (maybeLicenseOption != null)
                    {
                        LicensedOptions.Add(maybeLicenseOption);
                    }
                }

                // Example: if only Stitching is activated and every other option is inactive, the
                // license is valid and projects can be created.
                var isLicenseAvailable = LicensedOptions.Any(l => l.IsActivated);

                IsInternal = false;
                IsTrialLicense = false;
                IsRegistered = true;
                IsValid = isLicenseAvailable;
                CanCreateProjects = isLicenseAvailable;
                return isLicenseAvailable;
            }
            catch (Exception ex)
            {
                // Any other error clears the options and all flags and returns false, so Validate
                // sees a plain failure and NotValidErrorMessage stays empty.
                LicensedOptions.Clear();
                Logger.WriteException("An error occured when activating Maps using FlexNet provider", Category.InternalError, nameof(FlexNetLicenseProvider), ex);
                IsRegistered = IsTrialLicense = IsInternal = IsValid = CanCreateProjects = false;
                return false;
            }
        }

        private void LogIfAny(FlexWarning? flexWarning)
        {
            // Logs a warning only when the checker reported one.
            if (flexWarning.HasValue)
            {
                Logger.Write($"Warning during FlexNet initialization ({flexWarning.Value.CodeName}) : {flexWarning.Value.Description}",
                    LogSeverity.Warning, Category.Developer2, nameof(FlexNetLicenseProvider));
            }
        }

        /// <summary>
        /// Returns the member's Description attribute or null; SingleOrDefault throws if a member
        /// had more than one.
        /// </summary>
        private DescriptionAttribute GetDescriptionAttribute(Enum value)
        {
            var type = value.GetType();
            string name = Enum.GetName(type, value);
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<DescriptionAttribute>()
                .SingleOrDefault();
        }

        /// <summary>
        /// Maps each FlexNet member to the LicenseOptionName with the same suffix; all eleven
        /// members have a branch, so null comes only from a value outside the enum.
        /// </summary>
        private LicenseOption ConvertOption(FlexNetOption flexNetOption, bool isActivated, bool isTrial, DateTime? expirationDate)
        {
            if (flexNetOption == FlexNetOption.FMapsBigSnapshot)
            {
                return new LicenseOption(LicenseOptionName.BigSnapshot, isActivated, isTrial,
                    expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsXtOnline)
            {
                return new LicenseOption(LicenseOptionName.XtOnline, isActivated, isTrial, expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsTemOnline)
            {
                return new LicenseOption(LicenseOptionName.TemOnline, isActivated, isTrial, expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsExternalImageImport)
            {
                return new LicenseOption(LicenseOptionName.ExternalImageImport, isActivated, isTrial,
                    expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsStageCorrelation)
            {
                return new LicenseOption(LicenseOptionName.StageCorrelation, isActivated, isTrial,
                    expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsColorCorrelation)
            {
                return new LicenseOption(LicenseOptionName.ColorCorrelation, isActivated, isTrial,
                    expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsStitching)
            {
                return new LicenseOption(LicenseOptionName.Stitching, isActivated, isTrial, expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsAnnotations)
            {
                return new LicenseOption(LicenseOptionName.Annotations, isActivated, isTrial, expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsArrayTomography)
            {
                return new LicenseOption(LicenseOptionName.ArrayTomography, isActivated, isTrial,
                    expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsAnalytics)
            {
                return new LicenseOption(LicenseOptionName.Analytics, isActivated, isTrial, expirationDate);
            }
            if (flexNetOption == FlexNetOption.FMapsMineralogy)
            {
                return new LicenseOption(LicenseOptionName.Mineralogy, isActivated, isTrial,
                    expirationDate);
            }
            return null;
        }
    }
}
