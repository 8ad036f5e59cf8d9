// Stand-in for Plugin.InAppBilling's billing service: no store on this machine, so nothing is owned and every
// purchase fails as not allowed. Products and owned purchases exist only when a test adds them itself
// (AddProduct, AddPurchase).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Keeps products and purchases in locked in-memory lists that only AddProduct and AddPurchase
    /// fill; connecting and disconnecting just set a flag, and lookups filter those lists by item
    /// type and product id.
    /// </summary>
    public class InAppBillingImplementation : IInAppBilling
    {
        readonly List<KeyValuePair<ItemType, InAppBillingProduct>> products = new List<KeyValuePair<ItemType, InAppBillingProduct>>();
        readonly List<KeyValuePair<ItemType, InAppBillingPurchase>> purchases = new List<KeyValuePair<ItemType, InAppBillingPurchase>>();

        public bool IsConnected { get; private set; }

        public string ReceiptData => null;

        public void AddProduct(ItemType itemType, InAppBillingProduct product)
        {
            lock (products)
                products.Add(new KeyValuePair<ItemType, InAppBillingProduct>(itemType, product));
        }

        public void AddPurchase(ItemType itemType, InAppBillingPurchase purchase)
        {
            lock (purchases)
                purchases.Add(new KeyValuePair<ItemType, InAppBillingPurchase>(itemType, purchase));
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            IsConnected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            lock (products)
                return Task.FromResult<IEnumerable<InAppBillingProduct>>(products
                    .Where(p => p.Key == itemType && productIds.Contains(p.Value.ProductId))
                    .Select(p => p.Value)
                    .ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (purchases)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.Where(p => p.Key == itemType).Select(p => p.Value).ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            // Fails every time with PaymentNotAllowed, where the real plugin opens the store's
            // purchase flow.
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed, "No payment is possible on this machine: " + productId));
        }

        public Task<InAppBillingPurchase> UpgradePurchasedSubscriptionAsync(string newProductId, string purchaseTokenOfOriginalSubscription, SubscriptionProrationMode prorationMode)
        {
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed, "No payment is possible on this machine: " + newProductId));
        }

        public void Dispose()
        {
            IsConnected = false;
        }
    }
}
