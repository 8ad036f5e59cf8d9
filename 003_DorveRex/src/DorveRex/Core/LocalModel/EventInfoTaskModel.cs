/*
 * Stores the done and checked state of one task within an event occurrence and maps it to and from
 * EventInfoTaskContract. The integer key is assigned by SQLite on insert and never travels to or
 * from the contract.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class EventInfoTaskModel : ISynchronizable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool Done { get; set; }

        public bool Checked { get; set; }
        
        [Indexed(Unique = false)]
        public Guid EventInfoId { get; set; }
        
        public Guid EventScheduleTaskId { get; set; }
        
        /// <summary>
        /// Not stored; FromContract leaves it null, yet ToContract sends it, so callers fill it
        /// before converting back.
        /// </summary>
        [Ignore]
        public string Title { get; set; }

        public bool Modified { get; set; }


        internal static EventInfoTaskModel FromContract(EventInfoTaskContract contract)
        {
            return new EventInfoTaskModel()
            {
                EventInfoId = contract.EventInfoId,
                EventScheduleTaskId = contract.EventScheduleTaskId,
                Checked = contract.Checked,
                Done = contract.Done
            };
        }

        internal EventInfoTaskContract ToContract()
        {
            return new EventInfoTaskContract()
            {
                EventInfoId = this.EventInfoId,
                EventScheduleTaskId = this.EventScheduleTaskId,
                Checked = this.Checked,
                Done = this.Done,
                Title = this.Title
            };
        }
    }
}
