/*
 * Describes an answered call by its conference, partner and accepting user, and declares the
 * callback shapes for required local and remote authentication. AuthLevelToString prints a null
 * level as the worksite default.
 */
using System;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public delegate void AuthenticationRequiredAction(string conferenceId, string callWith
        , VideoAuthenticationLevels? authLevel, string extLoginData);
    public delegate void AuthenticateRemoteRequiredAction(VideoAuthenticationLevels? authenticationLevel);

    public interface ICallDescriptor
    {
        string ConferenceId { get; }
        string CallWith { get; }
        Guid AcceptingUserId { get; }
        string FromUserName { get; }
        bool IsRemoteAuthenticating { get; }
    }
}
