/*
 * Declares the signalling operations a video client runs against the backend for one call:
 * starting it, answering it, and reporting each way it can end, be refused, or fail or pass
 * authentication. Every method except GetCallerNameAsync is keyed by a conference id plus the
 * remote party's video account, so a caller must carry both for the whole call. Caller names are
 * looked up separately by user id and video account.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaLin.Contracts;

namespace Cyvimex.Common.Video.Interfaces
{
    public interface IDBVideoSignallingService
    {
        Guid UserId { get; }
        /// <summary>
        /// Returns the start-call contract, which holds the conference id, join credentials,
        /// per-side authentication levels and possibly an Error; organizationUserId is optional and
        /// defaults to null.
        /// </summary>
        Task<VideoConferenceStartCallContract> VideoSignalStartCall(string videoAccount, string conferenceId,
            string supportedVideoProvider, Guid? organizationUserId = null);

        Task VideoSignalReject(string videoAccount, string conferenceId);

        Task VideoSignalUserHangUp(string videoAccount, string conferenceId);

        Task VideoSignalUserCancel(string videoAccount, string conferenceId);

        Task VideoSignalNoAnswer(string videoAccount, string conferenceId);
        Task VideoSignalUserReject(string videoAccount, string conferenceId);
        Task VideoSignalUserRejectPermission(string videoAccount, string conferenceId);

        Task VideoSignalAuthFailed(string callWith, string conferenceId);
        Task VideoSignalAuthFailedTimeout(string callWith, string conferenceId);

        Task VideoSignalLogAuthFailed(string toVideoAccount, string conferenceId,
            VideoAuthenticationLevels videoAuthenticationLevel);

        Task VideoSignalLogAuthSucceeded(string toVideoAccount, string conferenceId,
            VideoAuthenticationLevels videoAuthenticationLevel);

        Task VideoSignalFallBackVerification(string toVideoAccount, string conferenceId);

        Task VideoSignalProviderNotSupported(string callWith, string conferenceId, bool isVideoProviderDeprecated,
            IEnumerable<string> requestedVideoProviderNames);

        Task VideoSignalRequiredAuthImageMissing(string callWith, string conferenceId);

        Task VideoSignalRejectBusy(string videoAccount, string conferenceId);

        /// <summary>
        /// Takes the answering user's id and whether that user is authenticating, and returns the
        /// credentials needed to join. The provider name defaults to the literal "Vidyo", the same
        /// value as VideoSignalContract.VidyoProviderName, so an answer over another provider must
        /// pass its name explicitly.
        /// </summary>
        Task<VideoConferenceAuthConrtact> VideoSignalCallAnswered(Guid userId, string toVideoAccount,
            string conferenceId, bool authenticating, string acceptedVideoProviderName = "Vidyo");

        Task VideoSignalCallEnded(string toVideoAccount, string conferenceId);

        Task VideoSignalCallFailed(string toVideoAccount, string conferenceId);

        Task VideoSignalCallConnected(string toVideoAccount, string conferenceId);

        Task<string> GetCallerNameAsync(Guid userId, string videoAccount);
    }
}
