/*
 * Adds one concrete occurrence time to a screen message's full definition.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ScreenMessageOccurrenceContract : ScreenMessageContract
    {
        public DateTime OccurrenceTime { get; set; }
    }
}
