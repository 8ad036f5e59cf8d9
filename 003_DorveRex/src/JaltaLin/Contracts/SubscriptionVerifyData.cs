/*
 * Holds a GatewayTypes value directly, with data, signature, transaction id and package name
 * strings.
 */
using System;

namespace JaltaLin.Contracts
{
    public class SubscriptionVerifyData
    {
        public GatewayTypes Type { get; set; }

        public string Data { get; set; }

        public String Signature { get; set; }

        public string TransactionId { get; set; }

        public string AppPackageName { get; set; }
    }
}
