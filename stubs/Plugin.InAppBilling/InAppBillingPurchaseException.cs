// Stand-in for Plugin.InAppBilling InAppBillingPurchaseException: a store failure with its reason.
using System;

namespace Plugin.InAppBilling
{
    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message)
            : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
