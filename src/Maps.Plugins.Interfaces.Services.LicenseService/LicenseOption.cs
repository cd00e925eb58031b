/*
 * Immutable state of one licence option: whether it is activated, whether it is a trial, and an
 * optional expiry.
 */
using System;

namespace Maps.Plugins.Interfaces.Services.LicenseService
{
    public class LicenseOption
    {
        /// <summary>
        /// An activated option, not a trial, with no expiry.
        /// </summary>
        public LicenseOption(LicenseOptionName licenseName) : this(licenseName, true, false, null)
        {
        }

        /// <summary>
        /// No checks are made, so any combination of flags is kept exactly as given.
        /// </summary>
        public LicenseOption(LicenseOptionName licenseName, bool isActivated, bool isTrial, DateTime? expirationDate)
        {
            LicenseName = licenseName;
            IsActivated = isActivated;
            IsTrial = isTrial;
            ExpirationDate = expirationDate;
        }

        public LicenseOptionName LicenseName { get; }
        public bool IsActivated { get; }
        public bool IsTrial { get; }
        public DateTime? ExpirationDate { get; }
        /// <summary>
        /// The enum member's name, so LicenseOptionName.SAR displays as "SAR".
        /// </summary>
        public string LicenseDisplayName => LicenseName.ToString();
    }
}
