/*
 * Checks a Maps license through the B'Protected licence service and can install a trial license.
 * DoValidation opens a LicenceServiceControl, starting the Windows service and retrying once if
 * construction throws FileNotFoundException. It reads the product's licence properties, fills the
 * inherited state, and when valid checks the licence out, turns the raw flag integer into
 * LicenseOption entries and checks it back in. A COM "product not registered" error becomes an
 * unregistered, trial-startable state, and other errors go up to BaseLicenseProvider.Validate.
 * StartTrialLicense registers the product or replaces its key with the trial key, then activates
 * the trial code; both methods dispose the service objects in finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Rendario.Applications.Perseus.Licensing.Logging;
using LicenceManagement.BProtected.Service;
using Maps.Plugins.Interfaces.Services.LicenseService;

namespace Rendario.Applications.Perseus.Licensing
{
    public class BProtectedLicenseProvider : BaseLicenseProvider, ICustomerOfficialProvider
    {
        /// <summary>
        /// Bit values matched against properties.m_Flags; 8, 256, 512 and 1024 have no member, so a
        /// raw value with those bits still casts but they produce no option.
        /// </summary>
        [Flags]
        internal enum BProtectedOptions
        {
            None = 0,
            All = int.MaxValue,
            BigSnapshot = 1,
            XtOnline = 2,
            ExternalImageImport = 4,
            StageCorrelation = 16,
            ColorCorrelation = 32,
            Stitching = 64,
            LaOnline = 128,
            Annotations = 2048,
            TemOnline = 4096,
            ArrayTomography = 8192,
            Analytics = 16384
        }

        /// <summary>
        /// Identifies the product to the service, both when opening application access and when
        /// searching or registering products for a trial.
        /// </summary>
        public const string ProductId = "<PRODUCT_ID>";
        public const string ProductName = "Maps 3.0";
        private const string TrialProductKey = "<TRIAL_PRODUCT_KEY>";
        private const string TrialActivationCode =
            "<TRIAL_ACTIVATION_CODE>";

        /// <summary>
        /// Passed as the user to CreateApplicationAccess.
        /// </summary>
        private const string UserId = "NoUser";
        private const string UserPassword = null;
        /// <summary>
        /// Server and website are only sent when StartTrialLicense has to register the product for
        /// the first time.
        /// </summary>
        private const string ActivationServer = "automatic.bprotected.nl";
        private const string ActivationWebsite = "www.vendor.example/software/licensing";
        /// <summary>
        /// Windows service name started by StartBprotectedService when the control object cannot be
        /// created.
        /// </summary>
        private const string BprotectedServiceName = "LicenceManagementService";

        /// <summary>
        /// The display name is used in the base class's log messages.
        /// </summary>
        public BProtectedLicenseProvider(ILogger logger) : base(logger, "B'Protected Licensing")
        {
        }
        /// <summary>
        /// Relies on Validate having called Invalidate first, so LicensedOptions starts empty
        /// before AddRange appends to it; the return value is the final IsValid.
        /// </summary>
        protected override bool DoValidation()
        {
            // Declared outside the try so the finally block can dispose whichever objects were
            // actually created.
            LicenceServiceControl control = null;
            ApplicationAccess userLicenseAccess = null;
            try
            {
                string feedbackText = "Unknown";
                try
                {
                    // If construction throws FileNotFoundException, the service is started and
                    // construction retried once; a second failure reaches the outer catch and is
                    // rethrown.
                    control = new LicenceServiceControl();
                }
                catch (FileNotFoundException ex)
                {
                    Logger.WriteException("B'Protected license service not running, attempting to start.",
                        Category.InternalError, LoggingOriginator, ex);
                    StartBprotectedService();
                    control = new LicenceServiceControl();
                }

                // This call or the property read can throw the COMException with the "not
                // registered" code handled in the catch below.
                userLicenseAccess = control.CreateApplicationAccess(ProductId, UserId);
                NotValidErrorMessage = string.Empty;

                var properties = userLicenseAccess.GetLicenceProperties();

                IsRegistered = true;
                IsTrialLicense = properties.m_LicenceState == enmLicenceState.LICENCE_STATE_TRIAL;
                CanStartTrialLicense = !IsTrialLicense;
                IsExpired = properties.m_Expired;
                // Example: state TRIAL and not expired gives valid, state VALID gives valid
                // whatever m_Expired says, and state TRIAL with m_Expired true gives invalid.
                IsValid = (IsTrialLicense && !IsExpired) || (properties.m_LicenceState == enmLicenceState.LICENCE_STATE_VALID);
                ExpiryDate = properties.m_ExpiryDate;
                feedbackText = properties.m_LicenceState.ToString();


                // Stays None when the licence is not valid, so the description then reports
                // OptionFlags: None.
                var bProtectedOptions = BProtectedOptions.None;
                if (IsValid)
                {
                    // Checked out only for a valid licence, and checked back in at the end of this
                    // block only when LicenceCheckedOut reports it.
                    userLicenseAccess.CheckOutLicence();
                    int baseProperties = properties.m_Flags;
                    Logger.Trace($"Raw flag returned from B'Protected is: {baseProperties}", LogSeverity.Information);
                    // Example: raw 66 is 64 + 2, giving Stitching | XtOnline, which ConvertOptions
                    // turns into XtOnline and Stitching options.
                    bProtectedOptions = (BProtectedOptions)baseProperties;

                    LicensedOptions.AddRange(ConvertOptions(bProtectedOptions, IsTrialLicense, ExpiryDate));
                    // The base Maps option is added whenever the licence is valid; it carries an
                    // expiry only for trials, while ConvertOptions stamps ExpiryDate on every
                    // feature option.
                    LicensedOptions.Add(new LicenseOption(LicenseOptionName.Maps, true, IsTrialLicense,
                        IsTrialLicense ? (DateTime?) ExpiryDate : null));
                    CanCreateProjects = true;
                    if (userLicenseAccess.LicenceCheckedOut)
                    {
                        userLicenseAccess.CheckInLicence();
                    }
                }
                // Built for valid and invalid outcomes alike, but not when an exception leaves the
                // try block.
                LicenseInfoDescription =
                    string.Format(
                        "License State - IsValid: {0}, IsTrial: {1}, IsExpired: {2}, State: {3}, OptionFlags: {4}",
                        IsValid, IsTrialLicense, IsExpired, feedbackText, bProtectedOptions);
            }
            catch (Exception ex)
            {
                IsValid = false;
                // Only this COM error code is absorbed; anything else is rethrown to Validate,
                // which logs it, sets IsValid false and stores the message.
                if (ex is COMException && ((COMException) ex).ErrorCode == -2147214454) // 'Product Not Registered'
                {
                    // Product not activated.
                    IsRegistered = false;
                    // An unregistered product can have a trial started, which StartTrialLicense
                    // does by registering it.
                    CanStartTrialLicense = true;
                    Logger.Write("Product not registered.",
                        LogSeverity.Warning, Category.Notification, LoggingOriginator);
                    NotValidErrorMessage = ex.Message;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Both objects are disposed whether validation succeeded, returned invalid or
                // threw.
                control?.Dispose();
                userLicenseAccess?.Dispose();
            }
            return IsValid;
        }

        /// <summary>
        /// Each flag that is set adds one activated option with the given trial flag and expiry;
        /// the output follows the order of these checks, not bit order.
        /// </summary>
        private List<LicenseOption> ConvertOptions(BProtectedOptions legacyOptions, bool isTrial, DateTime expirationDate)
        {
            var newOptionsList = new List<LicenseOption>();
            if (legacyOptions.HasFlag(BProtectedOptions.BigSnapshot))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.BigSnapshot, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.XtOnline))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.XtOnline, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.LaOnline))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.LaOnline, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.TemOnline))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.TemOnline, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.ExternalImageImport))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.ExternalImageImport, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.StageCorrelation))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.StageCorrelation, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.ColorCorrelation))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.ColorCorrelation, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.Stitching))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.Stitching, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.ArrayTomography))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.ArrayTomography, true, isTrial, expirationDate));
            }
            if (legacyOptions.HasFlag(BProtectedOptions.Analytics))
            {
                newOptionsList.Add(new LicenseOption(LicenseOptionName.Analytics, true, isTrial, expirationDate));
            }
            return newOptionsList;
        }

        /// <summary>
        /// Waits at most 30 seconds for the Running state; WaitForStatus throws a timeout exception
        /// if the service has not started by then.
        /// </summary>
        private static void StartBprotectedService()
        {
            ServiceController controller = new ServiceController(BprotectedServiceName);
            TimeSpan timeout = TimeSpan.FromSeconds(30);
            controller.Start();
            controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }

        /// <summary>
        /// Only installs the trial with the service; it sets no state properties, so Validate must
        /// run again to reflect the new licence.
        /// </summary>
        public override void StartTrialLicense()
        {
            LicenceServiceControl control = null;
            try
            {
                Logger.Write("Activating Trial License...",
                    LogSeverity.Verbose, Category.Developer2, LoggingOriginator);

                control = new LicenceServiceControl();
                var administrator = control.CreateLicenceAdministrator(true);

                bool found = false;
                LicenceAdministrator.Product nextProduct;
                // Walks the administrator's product list, stopping at the first product whose ID
                // matches or when the list is exhausted.
                while (!found && administrator.GetNextProduct(out nextProduct))
                {
                    if (nextProduct.m_ProductID == ProductId)
                    {
                        found = true;
                    }
                }

                // A product already known to the service only gets its key replaced, while an
                // unknown one is registered together with the activation server and website.
                if (found)
                {
                    administrator.SetProductKey(ProductId, TrialProductKey);
                }
                else
                {
                    administrator.RegisterProduct(ProductId, ProductName, TrialProductKey, ActivationServer,
                        ActivationWebsite);
                }

                var activator = control.CreateLicenceActivator(ProductId);
                // Activation happens after the key is set or the product registered, because the
                // activator is created for the product ID.
                activator.Trial(TrialActivationCode);

                Logger.Write("Activation of Trial License Success.",
                    LogSeverity.Information, Category.Developer2, LoggingOriginator);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown unchanged to the caller.
                Logger.WriteException("Error while activating trial license", Category.InternalError,
                    LoggingOriginator, ex);
                throw;
            }
            finally
            {
                control?.Dispose();
            }
        }
    }
}
