/*
 * Exposes the contract's event type as an enum backed by the integer EventTypeValue.
 */
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class EventModel : EventContract
    {
        public new EventTypes EventType
        {
            get { return (EventTypes)EventTypeValue; }
            set { EventTypeValue = (int)value; }
        }
    }
}
