/*
 * Exception types for in-app purchase failures, one of them for a missing connection, each built
 * from a message.
 */
using System;

namespace DorveRex.Core
{
    public class InAppPurchaseEception : System.Exception
    {
        public InAppPurchaseEception(string message)
            : base(message)
        {

        }

        /// <summary>
        /// The constructor does not set this; assign it separately.
        /// </summary>
        public string ErrorCode { get; set; }
    }

    public class InAppPurchaseNotConnectedEception : System.Exception
    {
        public InAppPurchaseNotConnectedEception(string message)
            : base(message)
        {

        }
    }
}
