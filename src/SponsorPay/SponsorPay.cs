/*
 * Declares callback signatures for request outcomes. Brand engage and interstitial requests report
 * an error as text or report offer availability as a bool. Close, status and result handlers
 * receive strings. The coin handler delivers a delta together with a transaction id, and
 * ErrorHandler takes a RequestError.
 */
using UnityEngine;

namespace SponsorPay
{
    public delegate void BrandEngageRequestErrorReceivedHandler(string message);

    public delegate void BrandEngageRequestResponseReceivedHandler(bool offersAvailable);

    public delegate void BrandEngageResultHandler(string message);

    public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, string transactionId);

    public delegate void ErrorHandler(RequestError error);

    public delegate void InterstitialRequestErrorReceivedHandler(string message);

    public delegate void InterstitialRequestResponseReceivedHandler(bool offersAvailable);

    public delegate void InterstitialStatusCloseHandler(string closeReason);

    public delegate void InterstitialStatusErrorHandler(string message);

    public delegate void NativeExceptionHandler(string message);

    public delegate void OfferWallResultHandler(string message);
}
