/*
 * Wraps a presence contract in a local subtype by copying its values into the inherited properties
 * one by one.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    public class InOutOccurence : InOutOccurenceContract
    {
        /// <summary>
        /// Copies twenty properties by hand, so any contract property not listed here stays at its
        /// default in the new instance. Every line reads from contract, so a null contract throws
        /// before anything is set.
        /// </summary>
        public InOutOccurence(InOutOccurenceContract contract)
        {
            this.Id = contract.Id;
            this.Arrival = contract.Arrival;
            this.Leaving = contract.Leaving;
            this.Date = contract.Date;
            this.PlannedArrival = contract.PlannedArrival;
            this.PlannedLeaving = contract.PlannedLeaving;
            this.NotComingCommLogId = contract.NotComingCommLogId;
            this.NotComingPresenceId = contract.NotComingPresenceId;
            this.NotComingTimestamp = contract.NotComingTimestamp;
            this.ProfileId = contract.ProfileId;
            this.LocationId = contract.LocationId;
            this.ProfileShortName = contract.ProfileShortName;
            this.ProgramName = contract.ProgramName;
            this.PresenceId = contract.PresenceId;
            this.HasImage = contract.HasImage;
            this.JournalAccess = contract.JournalAccess;
            this.JournalModified = contract.JournalModified;
            this.Remarks = contract.Remarks;
            this.LastSeen = contract.LastSeen;
            this.LastSeenBy = contract.LastSeenBy;
        }
    }
}
