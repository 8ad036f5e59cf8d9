// Stand-in for Plugin.InAppBilling IInAppBilling: the billing calls DorveRex makes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Declares the billing calls: connecting, looking up products and owned purchases, buying and
    /// upgrading a subscription.
    /// </summary>
    public interface IInAppBilling : IDisposable
    {
        bool IsConnected { get; }

        string ReceiptData { get; }

        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);

        Task<InAppBillingPurchase> UpgradePurchasedSubscriptionAsync(string newProductId, string purchaseTokenOfOriginalSubscription, SubscriptionProrationMode prorationMode);
    }
}
