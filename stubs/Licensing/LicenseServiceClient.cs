// Stand-in for the internal licence server's client, which can't be had here.
// It reaches no server, so no product is ever licensed.
namespace Rendario.Applications.Licensing
{
    public static class LicenseServiceClient
    {
        public static bool IsLicensed(string productId, string productName)
        {
            return false;
        }
    }
}
