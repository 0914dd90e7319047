// Stands in for Unibill's IBillingServiceCallback: what a billing service reports back to, as
// IBillingService.initialise (src/Unibill/Impl/BillingService.cs) takes it. No member is called.
namespace Unibill.Impl
{
    public interface IBillingServiceCallback
    {
    }
}
