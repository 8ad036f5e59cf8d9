/*
 * Event data identifying a carer within a given profile.
 */
using System;

namespace DorveRex.Core
{
    public class EditCarerEventArgs
    {
        public Guid ProfileId { get; set; }
        public Guid CarerId { get; set; }
    }
}
