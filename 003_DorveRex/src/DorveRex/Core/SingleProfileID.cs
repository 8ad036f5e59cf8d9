using System;
using System.Collections.Generic;

namespace DorveRex.Core
{
    /// <summary>
    /// One profile: its id is the single id, the group id and the only id.
    /// </summary>
    public class SingleProfileID : ProfileID
    {
        private readonly Guid id;

        public SingleProfileID(Guid id)
        {
            this.id = id;
        }

        public override Guid SingleId => id;

        public override Guid GroupId => id;

        public override List<Guid> Ids => new List<Guid> { id };

        public override bool Equals(object obj)
        {
            return obj is SingleProfileID && id == ((SingleProfileID)obj).id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
