// Stand-in for the B'Protected licence service's licence states, which can't be had here.
namespace LicenceManagement.BProtected.Service
{
    public enum enmLicenceState
    {
        LICENCE_STATE_VALID,
        LICENCE_STATE_TRIAL
    }
}
