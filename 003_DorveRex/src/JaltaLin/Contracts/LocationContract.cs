/*
 * Describes a named location that may sit under a parent location, with a HomeLocation flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class LocationContract
    {
        public Guid Id { get; set; }
        public Guid? ParentLocationId { get; set; }
        public string Name { get; set; }
        public bool HomeLocation { get; set; }
    }
}
