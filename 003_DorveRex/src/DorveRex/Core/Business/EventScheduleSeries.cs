/*
 * Holds one recurring event series (master id, date range, schedule segments and event infos) and
 * maps it to an EventScheduleSeriesContract by passing each segment and event info through its own
 * ToContract.
 */
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core.Business
{
    public class EventScheduleSeries : ISynchronizable
    {
        public Guid? EventScheduleMasterId { get; set; }

        public DateTime SeriesStartDate { get; set; }

        public DateTime? SeriesEndDate { get; set; }

        public List<EventScheduleModel> Segments { get; set; }

        public List<EventInfoModel> EventInfos { get; set; }

        public bool Modified { get; set; }

        public EventScheduleSeriesContract ToContract()
        {
            // Select is deferred, so segments and infos are converted only when the contract's
            // sequences are enumerated, and they reflect the lists at that moment; both lists must
            // be non-null here.
            var editEvent = new EventScheduleSeriesContract()
            {
                Id = EventScheduleMasterId,
                SeriesStart = SeriesStartDate,
                SeriesValidTo = SeriesEndDate,
                Segments = Segments.Select(s => s.ToContract()),
                EventInfos = EventInfos.Select(ei => ei.ToContract())
            };

            return editEvent;
        }
    }
}
