/*
 * Joins one event schedule to one tag per table row, keyed by a database-assigned integer.
 */
using System;
using SQLite;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class EventScheduleTagModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public Guid EventScheduleId { get; set; }

        public Guid TagId { get; set; }
    }
}
