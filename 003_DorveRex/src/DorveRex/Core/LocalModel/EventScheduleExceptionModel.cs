/*
 * Stores one excluded date of an event schedule per row, keyed by an auto-increment integer.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class EventScheduleExceptionModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        public Guid EventScheduleId { get; set; }
        
        [Ignore]
        public DateTime? DateTime { get; set; }

        public DateTime? DateTimeDB
        {
            // Null stays null; otherwise the ticks are kept and only the Kind switches between Utc
            // for storage and Unspecified in memory.
            get { return DateTime.HasValue ?new DateTime(this.DateTime.Value.Ticks, DateTimeKind.Utc) : (DateTime?)null; }
            set { this.DateTime = value.HasValue ? new DateTime(value.Value.Ticks, DateTimeKind.Unspecified) : (DateTime?)null; }
        }
    }
}
