using System;

namespace DorveRex.Core
{
    /// <summary>
    /// An item together with the id of the profile it was read for.
    /// </summary>
    public class WithProfileId<T>
    {
        public Guid ForProfileId { get; set; }

        public T Item { get; set; }
    }

    public static class WithProfileId
    {
        public static WithProfileId<T> New<T>(Guid profileId, T item)
        {
            return new WithProfileId<T> { ForProfileId = profileId, Item = item };
        }
    }
}
