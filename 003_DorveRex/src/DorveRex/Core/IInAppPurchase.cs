using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IInAppPurchase
    {
        /// <summary>
        /// Checks if user is allowed to make payments
        /// </summary>
        /// <returns>TRUE - User can make payments; FALSE - Payment must be made using the Store iself</returns>
        bool AllowedToMakePayments();

        /// <summary>
        /// Gets current payment identity as a string that we send to our backend
        /// </summary>
        /// <returns>Received user identity as a serialized string</returns>
        Task<string> GetPaymentIdentityObject();

        /// <summary>
        /// purchase subscription/licence (purchase step repeated until receipt validation success)
        /// </summary>
        /// <param name="appStoreProductId">product id</param>
        /// <param name="userName">email, weld username, ...</param>
        /// <returns>store purchase token</returns>
        Task<string> PurchaseProduct(IDBUserService dbService, Guid profileId, string appStoreProductId, string userName = null);

        /// <summary>
        /// upgrades subscription/licence (purchase step repeated until receipt validation success)
        /// </summary>
        /// <returns>store purchase token</returns>
        Task<string> UpgradeProduct(IDBUserService dbService, Guid profileId, string currentStorePurchaseToken, string storeProductIdToUpgrade, bool upgradeToMoreExpensiveTier);

        /// <summary>
        /// get purchase token for all stores (purchase step repeated until receipt validation success)
        /// </summary>
        /// <returns>purchase token</returns>
        Task<string> GetProductPurchaseToken(IDBUserService dbService, Guid profileId);

        /// <summary>
        /// Each inner sequence is one group of product ids to ask the store about.
        /// </summary>
        Task<IEnumerable<InAppProduct>> RequestAvailableProducts(IEnumerable<IEnumerable<string>> products);

        /// <summary>
        /// Releases the billing client; call it when purchasing is finished.
        /// </summary>
        void Uninit();

    }
}
