/*
 * Asynchronously maps a Profile to a SingleProfile, or runs an action with a Profile chosen from a
 * given one.
 */
using System;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IInteractiveProfileSelector
    {
        Task<SingleProfile> SelectProfile(DorveRex.Core.Profile profile);

        void RunOnSelectedProfile(Profile profile, Action<Profile> action);
    }
}
