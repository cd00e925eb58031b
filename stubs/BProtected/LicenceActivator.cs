// Stand-in for the B'Protected licence service's activator, which can't be had here.
// It activates nothing: a trial is always refused.
using System.Runtime.InteropServices;

namespace LicenceManagement.BProtected.Service
{
    public class LicenceActivator
    {
        public void Trial(string activationCode)
        {
            throw new COMException("Trial activation refused: no licence service can be reached.");
        }
    }
}
