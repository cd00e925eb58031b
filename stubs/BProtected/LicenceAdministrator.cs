// Stand-in for the B'Protected licence service's administrator, which can't be had here.
// It lists no products and keeps no registration or key that it is given.
namespace LicenceManagement.BProtected.Service
{
    public class LicenceAdministrator
    {
        public struct Product
        {
            public string m_ProductID;
        }

        public bool GetNextProduct(out Product product)
        {
            product = default(Product);
            return false;
        }

        public void SetProductKey(string productId, string productKey)
        {
        }

        public void RegisterProduct(string productId, string productName, string productKey, string activationServer,
            string activationWebsite)
        {
        }
    }
}
