/*
 * Wraps the cross-platform in-app billing plugin so the app can list store subscriptions, buy or
 * upgrade them and have each purchase verified by the server. The constructor fixes a store type
 * from the device platform. That type later decides which receipt data is sent for verification
 * and whether existing purchases are queried. Each store operation first opens a connection
 * through IsConnected and closes it again in a finally block. RequestAvailableProducts fills the
 * cached store product list, and PurchaseProduct and UpgradeProduct need that list before they
 * will run. Plugin purchase errors are rethrown as InAppPurchaseEception, with the plugin's
 * PurchaseError name copied into ErrorCode.
 */
namespace DorveRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using JaltaLin.Contracts;

    using Plugin.InAppBilling;

    using Xamarin.Essentials;

    /// <summary>
    /// Implements In-App billing using the cross-platform provider 'Plugin.InAppBilling'.
    /// All exceptions are wrapped into the exception 'InAppPurchaseEception' with a meaningful error message.
    /// </summary>
    public class InAppBilling : IInAppPurchase
    {
        /// <summary>
        /// Store products fetched by the last RequestAvailableProducts call. It stays null until
        /// that call is made, and PurchaseProduct and UpgradeProduct reject any request while it is
        /// null.
        /// </summary>
        private List<InAppBillingProduct> appStoreProducts;

        /// <summary>
        /// Store type fixed at construction. ValidatePurchase uses it to pick the receipt payload,
        /// and RequestAvailableProducts uses it to skip the purchase query on Apple.
        /// </summary>
        private readonly GatewayTypes platformGatewayType;

        /// <summary>
        /// Initializes a new instance of the <see cref="InAppBilling"/> class.
        /// </summary>
        public InAppBilling()
        {
            // Android maps to GooglePlay and iOS to Apple. Any other platform gets the enum's zero
            // value, which matches neither store check used later in this class.
            this.platformGatewayType = Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android ? GatewayTypes.GooglePlay :
                                             Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS ? GatewayTypes.Apple :
                                             (GatewayTypes)0;
        }

        /// <summary>
        /// Generates an app store subscription link, pointing to app store settings, where user can manage its own subscriptions.
        /// </summary>
        /// <param name="appStoreType">Selects the platform independent link. If not provided, the current platform is assumend and a platform specific link is returned.</param>
        /// <param name="productId">Selects the product id for which the link we point the user to is specific for. This value is only matter for GooglePlay.</param>
        /// <returns>The subscription management link</returns>
        public static string GenerateAppStoreSubscriptionLink(
            GatewayTypes? appStoreType,
            string productId)
        {
            // An explicit store type takes precedence over the running platform. The cast is
            // needed because the null-coalescing expression yields the enum itself rather than the
            // nullable type.
            var type = (GatewayTypes)(appStoreType ??
                            (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android ? GatewayTypes.GooglePlay :
                                                                     Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS ? GatewayTypes.Apple :
                                                                     (GatewayTypes)0));
            // Apple gets the fixed subscriptions link. For GooglePlay, a non-empty productId adds
            // sku and package query parameters, so "gold" yields
            // "...subscriptions?sku=gold&package=<app package name>".
            switch (type)
            {
                case GatewayTypes.Apple:
                    return @"itms://apps.apple.com/account/subscriptions";
                case GatewayTypes.GooglePlay:
                    return !string.IsNullOrEmpty(productId) ? $"https://play.google.com/store/account/subscriptions?sku={productId}&package={AppInfo.PackageName}" : "https://play.google.com/store/account/subscriptions";
                default:
                    break;
            }

            // Any other store type has no management page, so callers get an empty string rather
            // than null.
            return string.Empty;
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public static void Dispose()
        {
            // Disposes the shared plugin instance. Every instance method of this class works
            // through that same shared instance.
            CrossInAppBilling.Current.Dispose();
        }

        /// <inheritdoc />
        public bool AllowedToMakePayments()
        {
            // Payments are refused on UWP even when the plugin reports that it is supported.
            return DevicePlatform.UWP != Xamarin.Essentials.DeviceInfo.Platform && CrossInAppBilling.IsSupported;
        }

        /// <inheritdoc />
        public async Task<string> GetPaymentIdentityObject()
        {
            // On Apple the receipt can be missing until purchases have been loaded once. The
            // reload below runs only in that case.
            var data = CrossInAppBilling.Current.ReceiptData;
            if (data == null && this.platformGatewayType == GatewayTypes.Apple)
            {
                // IsConnected runs outside the try block. A connection failure therefore
                // propagates as InAppPurchaseNotConnectedEception, and no disconnect is attempted.
                await this.IsConnected();
                try
                {
                    // reload recipts
                    await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
                    // Reads the receipt again after the subscription query, because that query may
                    // have refreshed it.
                    data = CrossInAppBilling.Current.ReceiptData;
                }
                catch(InAppBillingPurchaseException purchaseEx)
                {
                    throw new InAppPurchaseEception(purchaseEx.Message) { ErrorCode = purchaseEx.PurchaseError.ToString() };
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }

            // A receipt that is still missing becomes an empty string, so callers never receive
            // null from this method.
            return data ?? string.Empty;
        }

        /// <inheritdoc />
        public async Task<string> GetProductPurchaseToken(
            IDBUserService dbService,
            Guid profileId)
        {
            // iOS has no purchase token to return, so null is returned without touching the store.
            if (DevicePlatform.iOS == Xamarin.Essentials.DeviceInfo.Platform)
            {
                return null;
            }

            await this.IsConnected();

            var billing = CrossInAppBilling.Current;
            try
            {
                // The token is read from the server through dbService, not from the store. The
                // store connection is still opened beforehand and closed in the finally block.
                return await dbService.GetCurrentPurchaseId(profileId);
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                throw new InAppPurchaseEception(purchaseEx.Message) { ErrorCode = purchaseEx.PurchaseError.ToString() };
            }
            catch (Exception ex)
            {
                throw new InAppPurchaseEception(ex.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <inheritdoc />
        public async Task<string> PurchaseProduct(
            IDBUserService dbService,
            Guid profileId,
            string appStoreProductId,
            string userName = null)
        {
            // RequestAvailableProducts must have completed first, because purchases are allowed
            // only for products the store has already returned.
            if (this.appStoreProducts == null)
            {
                throw new InAppPurchaseEception("No app store products available");
            }

            var product = this.appStoreProducts.FirstOrDefault(p => p.ProductId == appStoreProductId);
            if (product == null)
            {
                throw new InAppPurchaseEception("Could not find product to upgrade: " + appStoreProductId);
            }

            // An empty profile ID is rejected before any store connection is opened.
            if (profileId == Guid.Empty)
            {
                throw new InAppPurchaseEception(string.Format("Wrong profile ID specified: {0}", profileId));
            }

            await this.IsConnected();

            var billing = CrossInAppBilling.Current;
            try
            {
                // Try to purchase
                var purchaseResult = await billing.PurchaseAsync(appStoreProductId, ItemType.Subscription, null, null);

                // The purchase is sent to the server for verification before its product ID is
                // returned. A failure during verification is caught below and rethrown as
                // InAppPurchaseEception.
                var verifyResult = this.ValidatePurchase(dbService, billing, profileId, purchaseResult);
                await verifyResult;
                if (verifyResult.Status != TaskStatus.RanToCompletion)
                {
                    throw new InAppPurchaseEception("Failed to verify purchase for product: " + appStoreProductId + ", msg: " + verifyResult.Exception?.Message);
                }

                return purchaseResult.ProductId;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                throw new InAppPurchaseEception(purchaseEx.Message) { ErrorCode = purchaseEx.PurchaseError.ToString() };
            }
            catch (Exception ex)
            {
                throw new InAppPurchaseEception(ex.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<InAppProduct>> RequestAvailableProducts(IEnumerable<IEnumerable<string>> products)
        {
            // The connection is closed in finally, so every call opens a fresh one here.
            await this.IsConnected();

            var billing = CrossInAppBilling.Current;
            var serverProductsFlat = products.SelectMany(p => p);
            // The cache is replaced before fetching. If the fetch fails partway, the cache keeps
            // whatever products were added before the failure.
            this.appStoreProducts = new List<InAppBillingProduct>();
            try
            {
                // Make sure to loop it for 'RequestProductsAsync' doesn't allow arrays with more than 20
                for (int p = 0; p < serverProductsFlat.Count(); p += 20)
                {
                    // The flattened list is fetched in batches of 20. For 45 SKUs, the loop runs
                    // at p = 0, 20 and 40, fetching 20, 20 and then 5 SKUs.
                    string[] productSKUs = serverProductsFlat.Skip(p).Take(20).ToArray();
                    var productsResponse = await billing.GetProductInfoAsync(ItemType.Subscription, productSKUs);
                    this.appStoreProducts.AddRange(productsResponse);
                }

                IEnumerable<InAppBillingPurchase> purchases;
                // Existing purchases are queried only outside Apple. On Apple the list stays
                // empty, so no product is filtered out as already owned.
                if (this.platformGatewayType != GatewayTypes.Apple)
                {
                    purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                }
                else
                {
                    purchases = new List<InAppBillingPurchase>();
                }

                // Each inner group yields its first ID that is not yet purchased and is known to
                // the store. For the group ["basic", "plus"] with "basic" already owned, "plus" is
                // offered. A group with no match yields null, and null matches no store product.
                var availableServerProducts = products.Select(b => b.FirstOrDefault(id => !purchases.Any(pr => pr.ProductId == id) && this.appStoreProducts.Any(pr => pr.ProductId == id)));
                // Store products are then kept only if their ID was chosen from some group, and
                // they are mapped into the app's product contract.
                return this.appStoreProducts.Where(c => availableServerProducts.Contains(c.ProductId))
                    .Select(d => new InAppProduct()
                    {
                        LocalizedTitle = d.Name,
                        LocalizedDescription = d.Description,
                        ProductIdentifier = d.ProductId,
                        Price = d.OriginalPrice,
                        PriceLocale = d.LocalizedPrice
                    })
                    .ToList();
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                throw new InAppPurchaseEception(purchaseEx.Message) { ErrorCode = purchaseEx.PurchaseError.ToString() };
            }
            catch (Exception ex)
            {
                throw new InAppPurchaseEception(ex.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <inheritdoc />
        public void Uninit()
        {
            var billing = CrossInAppBilling.Current;
            if (billing.IsConnected)
            {
                // The empty continuation lets Uninit return without waiting. It also ensures a
                // failed disconnect is observed rather than left unobserved.
                billing.DisconnectAsync().ContinueWith(t => { });
            }
        }

        /// <inheritdoc />
        public async Task<string> UpgradeProduct(
            IDBUserService dbService,
            Guid profileId,
            string currentStorePurchaseToken,
            string storeProductIdToUpgrade,
            bool upgradeToMoreExpensiveTier)
        {
            if (this.appStoreProducts == null)
            {
                throw new InAppPurchaseEception("No app store products available");
            }

            // Same preconditions as PurchaseProduct: the product cache must be loaded and must
            // contain the target product.
            var product = this.appStoreProducts.FirstOrDefault(p => p.ProductId == storeProductIdToUpgrade);
            if (product == null)
            {
                throw new InAppPurchaseEception("Could not find product to upgrade: " + storeProductIdToUpgrade);
            }

            if (profileId == Guid.Empty)
            {
                throw new InAppPurchaseEception(string.Format("Wrong profile ID specified: {0}", profileId));
            }

            await this.IsConnected();

            var billing = CrossInAppBilling.Current;
            try
            {
                // Try to purchase
                var purchaseResult = await billing.UpgradePurchasedSubscriptionAsync(
                    storeProductIdToUpgrade,
                    currentStorePurchaseToken,
                    upgradeToMoreExpensiveTier ? SubscriptionProrationMode.ImmediateAndChargeProratedPrice : SubscriptionProrationMode.Deferred);

                var verifyResult = this.ValidatePurchase(dbService, billing, profileId, purchaseResult);
                await verifyResult;
                if (verifyResult.Status != TaskStatus.RanToCompletion)
                {
                    throw new InAppPurchaseEception("Failed to verify purchase for product: " + storeProductIdToUpgrade + ", msg: " + verifyResult.Exception?.Message);
                }

                return purchaseResult.ProductId;
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                throw new InAppPurchaseEception(purchaseEx.Message) { ErrorCode = purchaseEx.PurchaseError.ToString() };
            }
            catch (Exception ex)
            {
                throw new InAppPurchaseEception(ex.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Connects only when the plugin is not already connected. A false result and plugin
        /// purchase errors are both turned into InAppPurchaseNotConnectedEception.
        /// </summary>
        private async Task IsConnected()
        {
            var billing = CrossInAppBilling.Current;
            if (!billing.IsConnected)
            {
                try
                {
                    var res = await billing.ConnectAsync(true);
                    if (!res)
                    {
                        throw new InAppPurchaseNotConnectedEception("Could not connect to appstore");
                    }
                }
                catch(InAppBillingPurchaseException purchaseEx)
                {
                    var message = string.Empty;
                    // Unavailable, disconnected and timed-out services get a retry-later message.
                    // Every other purchase error gets the generic connection message.
                    switch (purchaseEx.PurchaseError)
                    {
                        case PurchaseError.ServiceUnavailable:
                        case PurchaseError.ServiceDisconnected:
                        case PurchaseError.ServiceTimeout:
                            message = "Currently the app store seems to be unavailble. Try again later.";
                            break;
                        default:
                            message = "Could not connect to appstore";
                            break;
                    }

                    throw new InAppPurchaseNotConnectedEception(message);
                }
            }
        }

        /// <summary>
        /// Builds the verification payload from the purchase and stores it on the server for the
        /// given profile.
        /// </summary>
        private async Task ValidatePurchase(
            IDBUserService dbService,
            IInAppBilling billing,
            Guid? profileId,
            InAppBillingPurchase purchase)
        {
            // Validate the purchase on the server
            var data = new SubscriptionVerifyData
            {
                Signature = purchase.Signature,
                Type = this.platformGatewayType,
                TransactionId = purchase.Id,
                AppPackageName = AppInfo.PackageName
            };

            // Apple sends the plugin's receipt data, and GooglePlay sends the purchase's original
            // JSON. Any other store type leaves Data unset.
            if (this.platformGatewayType == GatewayTypes.Apple)
            {
                data.Data = billing.ReceiptData;
            }
            else if (this.platformGatewayType == GatewayTypes.GooglePlay)
            {
                data.Data = purchase.OriginalJson;
            }

            await dbService.PutSubscription(profileId, data, true);
        }
    }
}
