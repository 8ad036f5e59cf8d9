/*
 * Stores one task of an event schedule under its own Guid key and maps it to and from
 * EventScheduleTaskContract through ModelHelper's property copy.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class EventScheduleTaskModel
    {
        public EventScheduleTaskModel()
        {
            this.Id = Guid.NewGuid();
        }

        [Indexed,PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// EventScheduleModel.FillFromContract sets this to the owning schedule's Id, and the
        /// non-unique index groups all tasks of one schedule.
        /// </summary>
        [Indexed(Unique = false)]
        public Guid EventScheduleId { get; set; }

        public string Title { get; set; }

        public Guid? InfoCardId { get; set; }

        public int SortOrder { get; set; }
        
        public static EventScheduleTaskModel FromContract(EventScheduleTaskContract contract)
        {
            var scheduleTask = new EventScheduleTaskModel();

            scheduleTask.FillFromContract(contract);

            return scheduleTask;
        }

        public void FillFromContract(EventScheduleTaskContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
        }

        public EventScheduleTaskContract ToContract()
        {
            var contract = new EventScheduleTaskContract();

            ModelHelper.CopySimpleProperties(this, contract);

            return contract;
        }
    }
}
