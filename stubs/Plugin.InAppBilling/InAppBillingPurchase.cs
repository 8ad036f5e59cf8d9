// Stand-in for Plugin.InAppBilling InAppBillingPurchase: a purchase as the store reports it.
namespace Plugin.InAppBilling
{
    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string Signature { get; set; }

        public string OriginalJson { get; set; }
    }
}
