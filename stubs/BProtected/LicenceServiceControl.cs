// Stand-in for the B'Protected licence service's control object, which can't be had here.
// Creating it succeeds, as when the service runs; what it creates refuses every licence.
using System;

namespace LicenceManagement.BProtected.Service
{
    public class LicenceServiceControl : IDisposable
    {
        public ApplicationAccess CreateApplicationAccess(string productId, string userId)
        {
            return new ApplicationAccess();
        }

        public LicenceAdministrator CreateLicenceAdministrator(bool asAdministrator)
        {
            return new LicenceAdministrator();
        }

        public LicenceActivator CreateLicenceActivator(string productId)
        {
            return new LicenceActivator();
        }

        public void Dispose()
        {
        }
    }
}
