using System;
using System.Collections.Generic;

namespace DorveRex.Core
{
    /// <summary>
    /// Identifies the profile or group of profiles a service or view works on.
    /// </summary>
    public abstract class ProfileID
    {
        /// <summary>
        /// The id to use wherever one single profile is wanted.
        /// </summary>
        public abstract Guid SingleId { get; }

        public abstract Guid GroupId { get; }

        /// <summary>
        /// Every profile id covered, the single id alone for a single profile.
        /// </summary>
        public abstract List<Guid> Ids { get; }
    }
}
