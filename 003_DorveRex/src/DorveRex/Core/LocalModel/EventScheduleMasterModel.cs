/*
 * Stores the start and optional end of a schedule series and converts it to and from
 * EventScheduleSeriesContract field by field.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class EventScheduleMasterModel : ISynchronizable
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public DateTime SeriesStartDate { get; set; }

        public DateTime? SeriesEndDate { get; set; }

        public bool Modified { get; set; }

        /// <summary>
        /// The contract's Id must have a value, since .Value on an empty nullable throws; Modified
        /// is left false on import.
        /// </summary>
        public static EventScheduleMasterModel FromContract(EventScheduleSeriesContract contract)
        {
            return new EventScheduleMasterModel()
            {
                Id = contract.Id.Value,
                SeriesStartDate = contract.SeriesStart,
                SeriesEndDate = contract.SeriesValidTo
            };
        }

        internal EventScheduleSeriesContract ToContract()
        {
            return new EventScheduleSeriesContract
            {
                Id = this.Id,
                SeriesStart = this.SeriesStartDate,
                SeriesValidTo = this.SeriesEndDate
            };
        }
    }
}
