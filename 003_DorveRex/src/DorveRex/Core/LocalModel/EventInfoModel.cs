/*
 * Holds one event occurrence in the local SQLite store and converts it to and from the two server
 * contract shapes. Each time value exists twice: an ignored in-memory property and a stored ...DB
 * property that hands SQLite the same ticks marked Utc and, on load, marks them Unspecified again.
 * FillFromContract is the shared step behind both static FromContract overloads. ToContract builds
 * the profile contract back and attaches task contracts only when tasks are passed in.
 */
using JaltaLin.Contracts;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core.LocalModel
{
    public class EventInfoModel : ISynchronizable
    {
        public EventInfoModel()
        {
            this.Id = Guid.NewGuid();
        }

        public bool Modified { get; set; }

        [Indexed]
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid EventInfoId { get; set; }

        [Indexed(Unique=false)]
        public Guid EventScheduleId { get; set; }

        public Guid ProfileId { get; set; }
        
        [Indexed(Unique = false)]
        public DateTime EventTimeDB
        {
            get
            {
                // Only the Kind label changes, never the ticks: an EventTime of 10:00 Unspecified
                // is written as 10:00 Utc and read back as 10:00 Unspecified, so no offset is
                // applied either way.
                return new DateTime(this.EventTime.Ticks, DateTimeKind.Utc);
            }
            set
            {
                this.EventTime = new DateTime(value.Ticks, DateTimeKind.Unspecified);
            }
        }

        [Ignore]
        public DateTime EventTime { get; set; }

        public DateTime? ConfirmedAtDB
        {
            // Null stays null; otherwise this is the same tick-preserving relabel as EventTimeDB.
            get { return ConfirmedAt.HasValue ? new DateTime(this.ConfirmedAt.Value.Ticks, DateTimeKind.Utc) : (DateTime?)null; }
            set { this.ConfirmedAt = value.HasValue ? new DateTime(value.Value.Ticks, DateTimeKind.Unspecified) : (DateTime?)null; }
        }
        
        [Ignore]
        public DateTime? ConfirmedAt { get; set; }

        public DateTime? CancelledAtDB
        {
            get { return CancelledAt.HasValue ? new DateTime(this.CancelledAt.Value.Ticks, DateTimeKind.Utc) : (DateTime?)null; }
            set { this.CancelledAt = value.HasValue ? new DateTime(value.Value.Ticks, DateTimeKind.Unspecified) : (DateTime?)null; }
        }
        
        [Ignore]
        public DateTime? CancelledAt { get; set; }
        
        /// <summary>
        /// Not stored in this table; it is filled from the contract and handed back out by
        /// ToContract.
        /// </summary>
        [Ignore]
        public List<Guid> Users { get; set; }

        public string Remarks { get; set; }

        public string ConfirmedBy { get; set; }

        public string CancelledBy { get; set; }

        [Ignore]
        public CalendarJournalBaseContract CalendarJournalEntry { get; set; }

        [Ignore]
        public bool HasNoTasksOrAllDone { get; set; }

        [Ignore]
        public bool JournalEntryRequiredOnDone { get; set; }

        public static EventInfoModel FromContract(EventInfoContract contract)
        {
            var localEventInfo = new EventInfoModel();

            localEventInfo.FillFromContract(contract);

            return localEventInfo;
        }
        
        public void FillFromContract(EventInfoContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);

            // The server record's Id goes into EventInfoId, keeping the local primary key Id
            // separate from it.
            this.EventInfoId = contract.Id;
            
            // An EventInfoContract carries no profile, so ProfileId is reset to Guid.Empty and
            // Users becomes an empty list rather than null.
            this.ProfileId = Guid.Empty;

            this.EventTime = contract.EventDate;

            this.Users = new List<Guid>();
        }

        public static EventInfoModel FromContract(ProfileEventInfoContract contract)
        {
            var localEventInfo = new EventInfoModel();

            localEventInfo.FillFromContract(contract);

            return localEventInfo;
        }
        
        public void FillFromContract(ProfileEventInfoContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);

            this.EventTime = contract.EventDate;

            this.Users = contract.Users;
            
            // True when there are no tasks or each task is Done or Checked. With three tasks, two
            // Done and one Checked, the count 3 equals 3 and the result is true; one task with
            // neither flag makes it 2 of 3 and false.
            this.HasNoTasksOrAllDone = contract.EventInfoTasks == null || !contract.EventInfoTasks.Any() ||
                contract.EventInfoTasks.Where(e => e.Done || e.Checked).Count() == contract.EventInfoTasks.Count();
        }

        public ProfileEventInfoContract ToContract(IEnumerable<EventInfoTaskModel> tasks = null)
        {
            var contract = new ProfileEventInfoContract();

            ModelHelper.CopySimpleProperties(this, contract);

            contract.Users = this.Users;
            contract.EventInfoId = this.EventInfoId;
            contract.EventDate = this.EventTime;

            // With no tasks passed, EventInfoTasks stays null; otherwise Select is lazy, so each
            // enumeration of the result calls EventInfoTaskModel.ToContract again.
            contract.EventInfoTasks = tasks?.Select(t => t.ToContract());
            
            return contract;
        }
    }
}
