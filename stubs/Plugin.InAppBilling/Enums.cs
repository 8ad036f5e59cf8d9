// Stand-in for Plugin.InAppBilling's enums: item types, proration modes and purchase errors DorveRex names.
namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum SubscriptionProrationMode
    {
        ImmediateAndChargeProratedPrice,
        Deferred
    }

    public enum PurchaseError
    {
        PaymentNotAllowed,
        ServiceUnavailable,
        ServiceDisconnected,
        ServiceTimeout
    }
}
