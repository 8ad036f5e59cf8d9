/*
 * Extends the schedule model with series id, start and end, filled from a segment contract.
 */
using JaltaLin.Contracts;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core.LocalModel
{
    public class EventScheduleSegment : EventScheduleModel
    {
        public Guid SeriesId { get; set; }

        public DateTime SeriesStart { get; set; }

        public DateTime? SeriesValidTo { get; set; }

        /// <summary>
        /// Hides the base overload so that a segment contract yields an EventScheduleSegment. The
        /// call below binds to the overload declared in this class, because C# prefers an
        /// applicable method of the derived type.
        /// </summary>
        public static new EventScheduleSegment FromContract(EventScheduleSegmentContract contract)
        {
            var localSchedule = new EventScheduleSegment();

            localSchedule.FillFromContract(contract);

            return localSchedule;
        }

        public void FillFromContract(EventScheduleSegmentContract contract, List<string> propertiesToUpdate = null)
        {
            ModelHelper.CopySimpleProperties(contract, this, propertiesToUpdate);

            this.EventScheduleMasterId = contract.SeriesId;
            // Unlike the base fill, Exceptions and Tasks here ignore propertiesToUpdate. A missing
            // exception list becomes empty rather than null, and deleted profile schedules are not
            // filtered out.
            this.Exceptions = contract.Exceptions ?? new List<DateTime>();
            this.Tasks = contract.Tasks?.Select(c => EventScheduleTaskModel.FromContract(c)).ToList();
            this.ProfileEventSchedules = contract.ProfileEventSchedules?.Select(c =>
            {
                var eventScheduleProfile = ProfileEventScheduleModel.FromContract(c);
                eventScheduleProfile.EventScheduleId = contract.Id;
                return eventScheduleProfile;
            }).ToList();
        }
    }
}
