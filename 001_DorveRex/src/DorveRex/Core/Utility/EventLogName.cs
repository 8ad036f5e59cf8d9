namespace DorveRex.Core.Utility
{
    public enum EventLogName
    {
        /// <summary>
        /// Category a sub-logger can be created for.
        /// </summary>
        Generic, VideoCall, InAppPurchase
    }
}
