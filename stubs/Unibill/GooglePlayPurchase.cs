// Stands in for Unibill's GooglePlayPurchase: a purchase as GooglePlayBillingService reads it from a
// Google Play answer and hands it to SocialStats.
namespace Unibill.Impl
{
    public class GooglePlayPurchase
    {
        public string orderID;
        public string productID;
        public string packageName;

        /// <summary>
        /// 0 is purchased.
        /// </summary>
        public int purchaseState;

        public string receipt;
    }
}
