// Stand-in for Plugin.InAppBilling InAppBillingProduct: a product as the store describes it.
namespace Plugin.InAppBilling
{
    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string OriginalPrice { get; set; }

        public string LocalizedPrice { get; set; }
    }
}
