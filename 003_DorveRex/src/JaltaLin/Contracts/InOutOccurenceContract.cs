/*
 * Describes one attendance day for a profile. It holds planned and actual arrival and leaving
 * times, not-coming records, program and location, journal and access flags, and last-modified
 * audit data. It also exposes two computed values.
 */
using System;

namespace JaltaLin.Contracts
{
    public class InOutOccurenceContract
    {
        public Guid Id { get; set; }

        public DateTime? Arrival { get; set; }
        public DateTime? Leaving { get; set; }

        public DateTime PlannedArrival { get; set; }
        public DateTime PlannedLeaving { get; set; }

        public DateTime Date { get; set; }

        public Guid? NotComingCommLogId { get; set; }
        public Guid? NotComingPresenceId { get; set; }
        public DateTime? NotComingTimestamp { get; set; }

        public Guid ProfileId { get; set; }
        public Guid? LocationId { get; set; }
        public string ProfileShortName { get; set; }
        public string ProfileSSN { get; set; }

        public string ProgramName { get; set; }
        public int? ProgramSINumber { get; set; }
        public bool HasImage { get; set; }

        public Guid PresenceId { get; set; }
        public bool JournalAccess { get; set; }
        public bool JournalModified { get; set; }

        public bool PresenceAccess {get;set;}
        public string Remarks { get; set; }

        public string LocationName { get; set; }
        public bool Billable { get; set; }

        public bool ProfileAccess { get; set; }
        public bool ReadOnly { get; set; }

        public DateTime? LastSeen { get; set; }
        public string LastSeenBy { get; set; }

        public Guid? ProgramId { get; set; }
        public bool PresenceBillable { get; set; }

        public DateTime? LastModifiedAt { get; set; }

        public Guid? LastModifiedById { get; set; }

        public string LastModifiedByName { get; set; }

        /// <summary>
        /// True only when a modification time exists and its calendar date is later than the
        /// planned leaving date. For example, with planned leaving on day 10 at 16:00, a change on
        /// day 11 at 09:00 gives true, but a change late on day 10 gives false, because only dates
        /// are compared.
        /// </summary>
        public bool ModifiedPastDueDate => LastModifiedAt.HasValue && LastModifiedAt.Value.Date > PlannedLeaving.Date;
        public DateTime MinimumDate
        {
            get
            {
                // Reads the local clock on each access, so the result moves over time. It returns
                // the later of PlannedArrival and the moment two months ago: a planned arrival
                // three months back returns now minus two months, and one a week back returns the
                // planned arrival.
                DateTime s = DateTime.Now.AddMonths(-2);
                return (PlannedArrival.CompareTo(s) > 0) ? PlannedArrival : s;
            }
        }
    }
}
