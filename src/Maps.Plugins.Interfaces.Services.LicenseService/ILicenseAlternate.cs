using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services.LicenseService
{
    /// <summary>
    /// An alternate licence source, handed in by the library's caller.
    /// </summary>
    public interface ILicenseAlternate
    {
        Guid Guid { get; }
        IEnumerable<LicenseOptionName> Options { get; }
    }
}
