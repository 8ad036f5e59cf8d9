using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core.HelperModels
{
    /// <summary>
    /// One profile of a profile filter, with the locations the profile belongs to.
    /// </summary>
    public class ProfileInfoVM
    {
        public Guid ProfileId { get; }
        public string Name { get; }
        public IEnumerable<Guid> LocationIds { get; }

        /// <summary>
        /// A null location list is kept as an empty one.
        /// </summary>
        public ProfileInfoVM(Guid profileId, string name, IEnumerable<Guid> locationIds)
        {
            ProfileId = profileId;
            Name = name;
            LocationIds = locationIds ?? Enumerable.Empty<Guid>();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
