/*
 * Event data carrying a user name and profile name, plus a callback that receives an updated
 * string.
 */
using System;


namespace DorveRex.Core
{
    public class EditUserEventArgs
    {
        public string UserName { get; set; }
        public string ProfileName { get; set; }
        public Action<string> UpdateAction { get; set; }
    }
}
