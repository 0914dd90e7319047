/*
 * Declares a Google Play purchase callback and two billing contracts, each with initialise,
 * purchase and restore operations.
 */
namespace Unibill.Impl
{
    using UnityEngine;

    public delegate void GooglePurchaseDelegate(GooglePlayPurchase data);
    
    public interface IBillingService
    {
        void initialise(IBillingServiceCallback biller);
        void purchase(string item);
        void restoreTransactions();
    }

    public interface IRawGooglePlayInterface
    {
        /// <summary>
        /// Unlike IBillingService, this contract's initialisation also takes a public key alongside
        /// the callback.
        /// </summary>
        void initialise(GooglePlayBillingService callback, string publicKey);
        void purchase(string product);
        void restoreTransactions();
    }
}
