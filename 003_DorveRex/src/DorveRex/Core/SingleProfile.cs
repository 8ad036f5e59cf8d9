/*
 * Represents one person's profile whose ID wraps its own id. It is its own default single profile,
 * and Select returns it only when the id matches. RefreshProfile reloads the model through the
 * service. When no model is found, it returns null and leaves this object unchanged.
 */
using System;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    /// <summary>
    /// One profile (one person), possibly a member of a group.
    /// </summary>
    public class SingleProfile : Profile
    {
        public SingleProfile(ProfileModel model)
            : base(model)
        {
            ID = new SingleProfileID(model.Id);
        }

        public override SingleProfile DefaultSingleProfile => this;

        public override SingleProfile Select(Guid profileId)
        {
            return profileId == Id ? this : null;
        }

        public override async Task<Profile> RefreshProfile(IDBUserService db)
        {
            var model = await db.GetProfileAsync(Id);
            if (model == null)
                return null;
            ApplyProfileModel(model);
            return this;
        }
    }
}
