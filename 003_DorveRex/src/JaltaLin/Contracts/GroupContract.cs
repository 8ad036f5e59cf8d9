/*
 * Holds a group's id, name and resource key; the class carries the Obsolete attribute.
 */
using System;

namespace JaltaLin.Contracts
{
    [Obsolete]
    public class GroupContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ResourceKey { get; set; }
    }
}
