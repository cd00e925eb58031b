// Stand-in for the B'Protected licence service's application access, which can't be had here.
// No product is registered with it, so reading or checking out the licence is refused.
using System;
using System.Runtime.InteropServices;

namespace LicenceManagement.BProtected.Service
{
    public class ApplicationAccess : IDisposable
    {
        private const int ProductNotRegistered = -2147214454;

        public struct LicenceProperties
        {
            public enmLicenceState m_LicenceState;
            public bool m_Expired;
            public DateTime m_ExpiryDate;
            public int m_Flags;
        }

        public bool LicenceCheckedOut { get; private set; }

        public LicenceProperties GetLicenceProperties()
        {
            throw new COMException("The product is not registered with the licence service.", ProductNotRegistered);
        }

        public void CheckOutLicence()
        {
            throw new COMException("The product is not registered with the licence service.", ProductNotRegistered);
        }

        public void CheckInLicence()
        {
            LicenceCheckedOut = false;
        }

        public void Dispose()
        {
        }
    }
}
