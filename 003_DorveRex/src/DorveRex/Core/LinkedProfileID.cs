/*
 * Represents a profile identity that spans several linked profile Guids, exposing a main Id, a
 * group Id and the whole list through the ProfileID overrides.
 */
using System;
using System.Collections.Generic;

namespace DorveRex.Core
{
    class LinkedProfileID : ProfileID
    {
        protected List<Guid> ids;
        private readonly Guid mainId;
        private readonly Guid groupId;

        public LinkedProfileID(List<Guid> ids, Guid mainId, Guid groupId)
        {
            // The list is kept by reference, so later changes the caller makes to it show through
            // Ids.
            this.ids = ids;
            this.groupId = groupId;
            this.mainId = mainId;
        }

        public override Guid SingleId => mainId;

        public override Guid GroupId => groupId;

        public override List<Guid> Ids => ids;

        public override bool Equals(object obj)
        {
            // Only GroupId is compared: two instances with the same group but different main Ids
            // or lists are equal, and an object of any other type never is.
            return obj is LinkedProfileID && GroupId == ((LinkedProfileID)obj).GroupId;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
