/*
 * Describes an event sound by id and name, with an optional ProfileId and a Deleted flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class EventSoundContract
    {

        public Guid Id { get; set; }

        public string Name { get; set; }
        public bool Deleted { get; set; }
        public Guid? ProfileId { get; set; }
    }
}
