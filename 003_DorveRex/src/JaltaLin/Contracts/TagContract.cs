/*
 * A named tag with optional colour and resource key; the organization, profile, journal and event
 * flags are independent booleans and nothing here makes them exclusive.
 */
using System;

namespace JaltaLin.Contracts
{
    public class TagContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int? Color { get; set; }
        public string ResourceKey { get; set; }
        public bool IsOrganizationTag { get; set; }
        public bool ProfileTag { get; set; }
        public bool JournalTag { get; set; }
        public bool EventTag { get; set; }
    }
}
