/*
 * Event data for editing a calendar event, with its start time and a grouping flag.
 */
using System;
using Cyvimex.Core;

namespace DorveRex.Core
{
    public class EditEventEventArgs : EventArgs
    {
        public EventVM CalendarEvent { get; set; }
        public DateTime EventStartTime { get; set; }
        public bool GroupedEvent { get; set; }
    }
}
