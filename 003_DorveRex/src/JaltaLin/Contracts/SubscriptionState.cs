/*
 * Nine subscription states numbered 0 to 8. Active is zero and the default.
 */
namespace JaltaLin.Contracts
{
    public enum SubscriptionState
    {
        Active,
        OnHoldPendingPayment,
        Cancelled,
        InGracePeriod,
        OnHold,
        Paused,
        Expired,
        Revoked,
        ToBeAcknowledged
    }
}
