// Stands in for Unibill's RawGooglePlayInterface, the bridge to Google Play billing. There is no
// Google Play on this platform: billing is reported not supported, every purchase fails (unpaid) and
// a restore finds nothing.
namespace Unibill.Impl
{
    public class RawGooglePlayInterface : IRawGooglePlayInterface
    {
        private GooglePlayBillingService callback;

        public void initialise(GooglePlayBillingService callback, string publicKey)
        {
            this.callback = callback;
            callback.onBillingNotSupported();
        }

        public void purchase(string product)
        {
            callback.onPurchaseFailed(product);
        }

        public void restoreTransactions()
        {
            callback.onTransactionsRestored("false");
        }
    }
}
