using System;

namespace DorveRex.Core.LocalModel
{
    /// <summary>
    /// A schedule row read together with the id of its link to one profile. Query result only,
    /// not a table.
    /// </summary>
    public class EventScheduleModelEx : EventScheduleModel
    {
        public Guid ProfileEventScheduleId { get; set; }
    }
}
