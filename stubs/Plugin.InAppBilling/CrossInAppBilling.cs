// Stand-in for Plugin.InAppBilling CrossInAppBilling: hands out the one local billing service.
using System;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        static readonly Lazy<IInAppBilling> current = new Lazy<IInAppBilling>(() => new InAppBillingImplementation());

        public static bool IsSupported => true;

        public static IInAppBilling Current => current.Value;
    }
}
