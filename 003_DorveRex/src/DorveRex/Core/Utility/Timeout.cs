/*
 * Holds the settings for a timed close: the wait, the action to run, an optional show-up time and
 * a PreventExpiration flag. All of them are fixed at construction.
 */
using System;

namespace DorveRex.Core.Utility
{
    public class Timeout
    {
        public TimeSpan CloseTimeout { get; private set; }
        public DateTime? ShowUpTime { get; private set; }
        public Action CloseAction { get; private set; }
        public bool PreventExpiration { get; private set; }

        public Timeout(TimeSpan closeTimeOut, Action closeAction, DateTime? showUpTime = null, bool forceTill = false)
        {
            this.CloseTimeout = closeTimeOut;
            this.CloseAction = closeAction;
            this.ShowUpTime = showUpTime;
            // The forceTill argument is stored as PreventExpiration.
            this.PreventExpiration = forceTill;
        }
    }
}
