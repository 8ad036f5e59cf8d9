/*
 * Reports, for each video account, whether it is online, as a list of nested entries.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class UserStatusContract
    {
        public IEnumerable<UserStatus> users { get; set; }

        public class UserStatus
        {
            public string VideoAccount { get; set; }
            public bool Online { get; set; }
        }
    }
}
