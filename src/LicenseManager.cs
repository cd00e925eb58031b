/*
 * Decides once, at construction, which product features this process may use, and exposes the
 * result as read-only properties. The constructor either takes the offline-viewer path, which
 * grants only the viewer option, or queries the licensing service through Initialize; if that
 * yields no valid license it asks LicenseServiceClient and, on success, grants every option. Each
 * path sends flag bits through EvaluateOptions into licensedOptions, whose display names come from
 * DescriptionAttribute values and are joined into LicenseInfoDescription. StartTrialLicense
 * registers or rekeys the product and activates a trial, but does not refresh this instance's
 * state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Rendario.Logging;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Licensing;
using BProtected = LicenceManagement.BProtected.Service;

namespace Rendario.Applications.Perseus.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Bit values of the raw integer flag field that the licensing service reports.
        /// EvaluateOptions maps them onto LicensingOption. The enum has no Flags attribute, so a
        /// combination such as 65 prints as the number when formatted, not as a name list.
        /// </summary>
        private enum Options
        {
            None = 0,
            BigSnapshot = 1 << 0,
            XtOnline = 1 << 1,
            ExternalImageImport = 1 << 2,
            StageCorrelation = 1 << 4,
            ColorCorrelation = 1 << 5,
            Stitching = 1 << 6,
            LaOnline = 1 << 7,
            Gdi = 1 << 8,
            EdsAcquisition = 1 << 9,
            MineralClassification = 1 << 10,
            Annotations = 1 << 11,
            TemOnline = 1 << 12,
            ArrayTomography = 1 << 13,
            /// <summary>
            /// Int32.MaxValue sets bits 0 to 30, so every single-bit test in EvaluateOptions passes
            /// for All.
            /// </summary>
            All = Int32.MaxValue
        };

        #region Licensing Member Variables

        /// <summary>
        /// The same id is used to open application access, to find the product among registered
        /// ones, to register or rekey it, and to create the trial activator.
        /// </summary>
        private const string ProductId = "<PRODUCT_ID>";
        private const string ProductName = "RENDARIO MAPS 2.0";
        private const string TrialProductKey = "<TRIAL_PRODUCT_KEY>";
        private const string TrialActivationCode = "<TRIAL_ACTIVATION_CODE>";

        private const string UserId = "NoUser";
        private const string UserPassword = null;
        private const string ActivationServer = "automatic.bprotected.nl";
        private const string ActivationWebsite = "www.vendor.example/software/licensing";
        private const string LoggingOriginator = "LicenseManager";
        private const string BprotectedServiceName = "LicenceManagementService";

        /// <summary>
        /// Static, so the handle is shared by every instance. StartTrialLicense reuses it if it is
        /// still non-null and creates one otherwise.
        /// </summary>
        private static LicenceManagement.BProtected.Service.LicenceServiceControl licenceServiceControl;
        private static LicenceManagement.BProtected.Service.ApplicationAccess applicationAccess;
        /// <summary>
        /// Every LicensingOption mapped to its display name. The constructor's description loop
        /// indexes it by each licensed key.
        /// </summary>
        private Dictionary<LicensingOption, string> allLicenseOptions = new Dictionary<LicensingOption, string>();
        /// <summary>
        /// Only the options granted to this process. IsLicensed and CurrentLicensingOptions read
        /// it, and it is only ever added to.
        /// </summary>
        private Dictionary<LicensingOption, string> licensedOptions = new Dictionary<LicensingOption, string>();

        #endregion

        public LicenseManager()
        {
            // Must run first, because the description loop below looks up allLicenseOptions. It
            // also makes construction throw if any enum member lacks a description.
            SetupAllLicenseOptions();

            LicenseInfoDescription = "None";
            // Any non-empty value of this setting selects the viewer-only path and skips the
            // licensing service entirely.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["Licensing.OfflineViewer"]))
            {
                InitializeOfflineViewer();
            }
            else
            {
                // Always allow the ability to create new projects. If newly licensed computer, this will allow for license activation.
                CanCreateProjects = true;
                Initialize();
                // Initialize leaves IsValid false on every failure. Only then is the license
                // server consulted, and a positive answer overwrites the state with full
                // internal-use options.
                if (!IsValid)
                {
                    // attempt to license via license server
                    if (LicenseServiceClient.IsLicensed(ProductId, ProductName))
                    {
                        InitializeInternal();
                    }
                }

            }

            // Appended after whichever path ran. If no option was granted, the loop is skipped and
            // the text ends with this header.
            LicenseInfoDescription += "\n  Licensed Options - \n    ";
            foreach (var option in licensedOptions)
            {
                LicenseInfoDescription += allLicenseOptions[option.Key];
                // Keys are unique, so comparing with the last key puts a separator between names
                // but not after the final one. For example, Viewer and Stitching give
                // "Stitching,\n    Viewer" in dictionary order.
                if (option.Key != licensedOptions.LastOrDefault().Key)
                {
                    LicenseInfoDescription += ",\n    ";
                }
            }
        }

        /// <summary>
        /// Grants every option through Options.All. It replaces the service-derived description, so
        /// the state string from Initialize is lost.
        /// </summary>
        private void InitializeInternal()
        {
            IsValid = true;
            NotValidErrorMessage = String.Empty;
            EvaluateOptions(Options.All);
            IsTrialLicense = false;
            IsExpired = false;
            LicenseInfoDescription = "Licensed for INTERNAL USE ONLY.";
        }

        /// <summary>
        /// Options.None still yields Viewer, because EvaluateOptions always adds it. Project
        /// creation is turned off only on this path.
        /// </summary>
        private void InitializeOfflineViewer()
        {
            IsValid = true;
            CanCreateProjects = false;
            NotValidErrorMessage = String.Empty;
            EvaluateOptions(Options.None);
            LicenseInfoDescription = "Licensed for Offline Viewer.";
        }

        /// <summary>
        /// Reads the license state from the service and fills the validity properties. On a valid
        /// license it also reads the option flags. Both service handles are disposed and nulled on
        /// success, so nothing stays open after construction.
        /// </summary>
        private void Initialize()
        {
            Log.Write("Checking License...", LogSeverity.Debug, "Developer1", LoggingOriginator);
            try
            {
                string state = "Unknown";
                // A FileNotFoundException here is treated as the service not running. The service
                // is started and construction is retried once. A second failure, or a failure
                // starting the service, falls to the outer catch.
                try
                {
                    licenceServiceControl = new BProtected.LicenceServiceControl();
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    // Problem with checking out application access.
                    Log.WriteException("B'Protected license service not running, attempting to start.", "InternalError", LoggingOriginator, ex);
                    StartBprotectedService();
                    // Retry to instantiate license service control.
                    licenceServiceControl = new BProtected.LicenceServiceControl();
                }
                // CreateApplicationAccess is called outside the inner try, so any failure here
                // goes straight to the outer catch.
                applicationAccess = licenceServiceControl.CreateApplicationAccess(ProductId, UserId);
                NotValidErrorMessage = String.Empty;
                BProtected.ApplicationAccess.LicenceProperties licenceProperties = applicationAccess.GetLicenceProperties();
                IsTrialLicense = licenceProperties.m_LicenceState == BProtected.enmLicenceState.eTrial;
                IsExpired = licenceProperties.m_Expired;
                // A trial counts only while not expired. A complete license counts regardless of
                // the expired flag; for example, state eComplete with m_Expired true still gives
                // IsValid true.
                IsValid = (IsTrialLicense && !IsExpired) || (licenceProperties.m_LicenceState == BProtected.enmLicenceState.eComplete);
                ExpiryDate = licenceProperties.m_ExpiryDate;

                state = licenceProperties.m_LicenceState.ToString();

                // Stays None for an invalid license, so EvaluateOptions is not called and
                // licensedOptions remains empty unless the license-server path later fills it.
                Options options = Options.None;
                if (IsValid)
                {
                    // CheckOutLicence is setting permissions 
                    applicationAccess.CheckOutLicence((short)0);
                    // Flags come from the properties read before checkout. A raw value of 65 sets
                    // bits 0 and 6, which grants BigSnapShot and Stitching, plus Viewer and
                    // Annotations inside EvaluateOptions.
                    int intOptions = licenceProperties.m_Flags;
                    Log.Trace("Raw flag returned from B'Protected is: " + intOptions, LogSeverity.Info);
                    options = (Options)intOptions;
                    EvaluateOptions(options);
                    if (applicationAccess.LicenceCheckedOut)
                    {
                        applicationAccess.CheckInLicence();
                    }
                }
                // Reached only when no exception was thrown. The catch block nulls both handles
                // without disposing them.
                applicationAccess.Dispose();
                applicationAccess = null;
                licenceServiceControl.Dispose();
                licenceServiceControl = null;

                // The options value prints as a name only for a single defined bit. For example,
                // 64 prints as Stitching, but 65 prints as 65.
                LicenseInfoDescription = String.Format("License State - IsValid: {0}, IsTrial: {1}, IsExpired: {2}, State: {3}, OptionFlags: {4}",
                    IsValid,
                    IsTrialLicense,
                    IsExpired,
                    state,
                    options);
            }
            catch (Exception ex)
            {
                // One specific COM error code is logged as a warning rather than with its
                // exception. Every other failure is logged as an internal error. Both end with an
                // invalid license.
                if (ex is System.Runtime.InteropServices.COMException && ((System.Runtime.InteropServices.COMException)ex).ErrorCode == -2147214454)
                {
                    // Product not registered.
                    Log.Write("Product not registered.", LogSeverity.Warning, "Notification", LoggingOriginator);

                }
                else
                {
                    Log.WriteException("Error while validating license.", "InternalError", LoggingOriginator, ex);
                }
                // The exception message becomes the user-visible reason, and any options added
                // before the failure stay in licensedOptions.
                IsValid = false;
                applicationAccess = null;
                licenceServiceControl = null;
                NotValidErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Translates flag bits into licensed options and sets the three feature properties for TEM
        /// online, EDS acquisition and mineral classification. Repeated calls are harmless because
        /// entries are set by key.
        /// </summary>
        private void EvaluateOptions(Options options)
        {
            if ((options & Options.BigSnapshot) == Options.BigSnapshot)
            {
                AddLicensingOption(LicensingOption.BigSnapShot);
            }
            if ((options & Options.XtOnline) == Options.XtOnline)
            {
                AddLicensingOption(LicensingOption.XtComputer);
            }
            if ((options & Options.LaOnline) == Options.LaOnline)
            {
                AddLicensingOption(LicensingOption.LaComputer);
            }
            if ((options & Options.TemOnline) == Options.TemOnline)
            {
                AddLicensingOption(LicensingOption.TemComputer);
                TemOnlineEnabled = true;
            }
            if ((options & Options.ExternalImageImport) == Options.ExternalImageImport)
            {
                AddLicensingOption(LicensingOption.ExternalImageImport);
            }
            if ((options & Options.StageCorrelation) == Options.StageCorrelation)
            {
                AddLicensingOption(LicensingOption.StageCorrelation);
            }
            if ((options & Options.ColorCorrelation) == Options.ColorCorrelation)
            {
                AddLicensingOption(LicensingOption.ColorCorrelation);
            }
            if ((options & Options.Stitching) == Options.Stitching)
            {
                AddLicensingOption(LicensingOption.Stitching);
            }
            if ((options & Options.EdsAcquisition) == Options.EdsAcquisition)
            {
                AddLicensingOption(LicensingOption.EdsAcquisition);
                EdsAcquisition = true;
            }
            if ((options & Options.MineralClassification) == Options.MineralClassification)
            {
                AddLicensingOption(LicensingOption.MineralClassification);
                MineralClassification = true;
            }
            if ((options & Options.ArrayTomography) == Options.ArrayTomography)
            {
                AddLicensingOption(LicensingOption.ArrayTomography);
            }

            // Viewer is unconditional, so every path that reaches this method grants at least one
            // option.
            AddLicensingOption(LicensingOption.Viewer);
            // Annotations is derived from other options rather than its own bit. It must come
            // after the bit checks above, or it would miss options added in this same call.
            if (IsLicensed(LicensingOption.Stitching) || IsLicensed(LicensingOption.ExternalImageImport)
                || IsLicensed(LicensingOption.XtComputer) || IsLicensed(LicensingOption.TemComputer)
                || IsLicensed(LicensingOption.LaComputer))
            {
                AddLicensingOption(LicensingOption.Annotations);
            }
        }

        /// <summary>
        /// Assigning by key rather than calling Add keeps a repeated grant from throwing.
        /// </summary>
        private void AddLicensingOption(LicensingOption option)
        {
            licensedOptions[option] = GetUserFriendlyNameForLicenseOption(option);
        }

        /// <summary>
        /// Enum.GetValues returns only named members, so every key here has a name that GetMember
        /// can resolve.
        /// </summary>
        private void SetupAllLicenseOptions()
        {
            foreach(LicensingOption type in Enum.GetValues(typeof(LicensingOption)))
            {
                allLicenseOptions[type] = GetUserFriendlyNameForLicenseOption(type);
            }
        }

        /// <summary>
        /// Reads the DescriptionAttribute of the enum member through reflection. A member without
        /// one leaves the attribute array empty, so indexing it throws IndexOutOfRangeException,
        /// which is turned into the exception below.
        /// </summary>
        private string GetUserFriendlyNameForLicenseOption(LicensingOption option)
        {
            string userFriendlyName;
            try
            {
                Type type = typeof(LicensingOption);
                // For a value with no named member, ToString yields the number. GetMember then
                // returns an empty array, and memInfo[0] reaches the same catch.
                MemberInfo[] memInfo = type.GetMember(option.ToString());
                object[] attributes = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                userFriendlyName = ((DescriptionAttribute)attributes[0]).Description;
            }
            catch (IndexOutOfRangeException)
            {
                throw new Exception("New licensing option " + option + " is missing a user friendly name. A developer must add this to the LicensingOption enum.");
            }
            return userFriendlyName;
        }

        /// <summary>
        /// Start throws if the service cannot be started, for example when it is already running.
        /// WaitForStatus throws a timeout exception after 30 seconds without reaching Running. Both
        /// propagate to Initialize's outer catch.
        /// </summary>
        private static void StartBprotectedService()
        {
            ServiceController sc = new ServiceController(BprotectedServiceName);
            TimeSpan timeout = TimeSpan.FromSeconds(30.0);
            sc.Start();
            sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }

        public bool IsValid { get; private set; }
        public string NotValidErrorMessage { get; private set; }
        public bool IsTrialLicense { get; private set; }
        public bool IsExpired { get; private set; }
        public DateTime ExpiryDate { get; private set; }

        /// <summary>
        /// Triggers a trial license activation. Throws exceptions if activation failed.
        /// </summary>
        public void StartTrialLicense()
        {
            try
            {
                Log.Write("Activating Trial License...", LogSeverity.Debug, "Developer1", LoggingOriginator);
                // After a successful Initialize the static handle is null, so a fresh one is
                // normally created here.
                if (licenceServiceControl == null)
                {
                    licenceServiceControl = new BProtected.LicenceServiceControl();
                }
                BProtected.LicenceAdministrator administrator = licenceServiceControl.CreateLicenceAdministrator(true, null);
                bool foundProduct = false;
                BProtected.LicenceAdministrator.Product product;
                // Stops at the first product whose id matches, or when the enumeration runs out.
                while (!foundProduct && administrator.GetNextProduct(out product))
                {
                    if (product.m_ProductID == ProductId)
                    {
                        foundProduct = true;
                    }
                }
                // A first-time product is registered with the trial key. An existing one has its
                // key reset to the trial key, after which the trial is activated in both cases.
                if (!foundProduct)
                {
                    // Register product (don't change this)
                    administrator.RegisterProduct(ProductId, ProductName, TrialProductKey, ActivationServer, ActivationWebsite);
                }
                else
                {
                    // Set product key (comment this out if you do not want to reset the product key, but e.g. only register the product the first time the installation application is started)
                    administrator.SetProductKey(ProductId, TrialProductKey);
                }

                // Activate trial period (don't change this)
                BProtected.LicenceActivator activator = licenceServiceControl.CreateLicenceActivator(ProductId, null);
                activator.Trial(TrialActivationCode);
                // Only the service control is disposed; the administrator and activator are not
                // disposed here. This instance's IsValid and options are not updated, so a new
                // LicenseManager is needed to see the trial.
                licenceServiceControl.Dispose();
                licenceServiceControl = null;

                Log.Write("Activation of Trial License Success.", LogSeverity.Info, "Developer2", LoggingOriginator);
            }
            catch (Exception ex)
            {
                Log.WriteException("Error while activating trial license", "InternalError", LoggingOriginator, ex);
                // The handle is dropped without disposal and the exception is rethrown, so callers
                // see activation failures directly.
                licenceServiceControl = null;
                throw;
            }
        }

        public bool TemOnlineEnabled { get; private set; }
        public bool EdsAcquisition { get; private set; }
        public bool MineralClassification { get; private set; }
        public string LicenseInfoDescription { get; private set; }
        /// <summary>
        /// Returns a new list of display names on each call, so changes to it do not affect
        /// licensedOptions.
        /// </summary>
        public IList<string> CurrentLicensingOptions
        {
            get
            { 
                return licensedOptions.Values.ToList();
            }
        }

        public bool CanCreateProjects { get; private set; }

        /// <summary>
        /// True only for options granted on the path the constructor took. Nothing is removed
        /// afterwards, so the answer never changes for the life of the instance.
        /// </summary>
        public bool IsLicensed(LicensingOption option)
        {
            return licensedOptions.ContainsKey(option);
        }

        public void Dispose()
        {
        }
    }
}
