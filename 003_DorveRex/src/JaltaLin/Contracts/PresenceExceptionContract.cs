/*
 * One exception period with a start and end, linked to its presence by PresenceId.
 */
using System;

namespace JaltaLin.Contracts
{
    public class PresenceExceptionContract
    {
        public int Id { get; set; }
        public Guid PresenceId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
