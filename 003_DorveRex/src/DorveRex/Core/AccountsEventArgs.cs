/*
 * Event data that hands a list of account strings to handlers.
 */
using System;
using System.Collections.Generic;

namespace DorveRex.Core {
    public class AccountsEventArgs : EventArgs {
        public IList<string> Accounts { get; set; }

    }
}
