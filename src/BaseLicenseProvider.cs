/*
 * Holds the license state shared by every provider and runs a check in a fixed order. Validate
 * first resets everything through Invalidate, then calls the subclass's DoValidation and logs
 * whether it reported success. Subclasses fill the protected-set properties and LicensedOptions
 * inside DoValidation. An exception escaping DoValidation is logged and turned into IsValid false,
 * with its message kept in NotValidErrorMessage.
 */
using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Licensing.Logging;
using Maps.Plugins.Interfaces.Services.LicenseService;

namespace Rendario.Applications.Perseus.Licensing
{
    public abstract class BaseLicenseProvider : ILicenseProvider
    {
        protected abstract bool DoValidation();
        public abstract void StartTrialLicense();

        #region properties
        protected ILogger Logger { get; }
        protected string LoggingOriginator { get; }
        protected string UserFriendlyName { get; }

        public bool IsInternal { get; protected set; }
        public bool IsRegistered { get; protected set; }
        public bool IsValid { get; protected set; }
        public string NotValidErrorMessage { get; protected set; }
        public bool IsTrialLicense { get; protected set; }
        public bool IsExpired { get; protected set; }
        public DateTime ExpiryDate { get; protected set; }
        public bool CanCreateProjects { get; protected set; }
        /// <summary>
        /// Hands out the provider's own list instance, so callers see it change when a later
        /// Invalidate or Validate clears and refills it.
        /// </summary>
        public IEnumerable<LicenseOption> GetLicensedOptions()
        {
            return LicensedOptions;
        }

        protected List<LicenseOption> LicensedOptions { get; }
        public string LicenseInfoDescription { get; protected set; }

        protected BaseLicenseProvider(ILogger logger, string userFriendlyName)
        {
            UserFriendlyName = userFriendlyName;
            Logger = logger;
            // Log entries are attributed to the concrete subclass name, for example
            // BProtectedLicenseProvider.
            LoggingOriginator = GetType().Name;

            LicensedOptions = new List<LicenseOption>();
            // LicensedOptions must be created on the line above, because Invalidate clears it to
            // set the defaults.
            Invalidate();
        }
        #endregion

        public void Validate()
        {
            // Resetting first keeps options and flags from a previous check from carrying over
            // into this one.
            Invalidate();

            Logger.Write($"Checking {UserFriendlyName}...", LogSeverity.Verbose, Category.Developer2,
                LoggingOriginator);
            try
            {
                if (DoValidation())
                {
                    Logger.Write($"Licensing check for {UserFriendlyName} Ok", LogSeverity.Verbose,
                        Category.Developer2,
                        LoggingOriginator);
                }
                else
                {
                    Logger.Write($"Licensing check for {UserFriendlyName} failed.", LogSeverity.Verbose,
                        Category.Developer2,
                        LoggingOriginator);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException($"Error while validating {UserFriendlyName}.", Category.InternalError,
                    LoggingOriginator, ex);
                // Exceptions from DoValidation do not leave Validate; the provider is marked
                // invalid with the exception message.
                IsValid = false;
                NotValidErrorMessage = ex.Message;
            }
        }

        public void Invalidate()
        {
            IsValid = false;
            IsRegistered = false;
            CanCreateProjects = false;
            IsTrialLicense = false;
            LicenseInfoDescription = string.Empty;
            // MaxValue stands for "no expiry" until a provider sets a real date.
            ExpiryDate = DateTime.MaxValue;
            IsExpired = false;
            NotValidErrorMessage = string.Empty;
            LicensedOptions.Clear();
        }


        /// <summary>
        /// Invalidate leaves this property untouched, so it keeps whatever value a provider last
        /// set, or false if none ever did.
        /// </summary>
        public bool CanStartTrialLicense { get; protected set; }
    }
}
