/*
 * Ties an event schedule id to an optional profile, with a version number and deleted flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileEventScheduleContract
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool Deleted { get; set; }
        public Guid? ProfileId { get; set; }
    }
}
