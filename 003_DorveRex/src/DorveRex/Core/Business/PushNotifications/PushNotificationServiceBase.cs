/*
 * Keeps the server's push-notification registrations in step with the device's push token for
 * signed-in users. Both public update paths clear the server's existing registrations for the
 * token at most once, then register the token per user through UpdateTokenForUserInternal. That
 * method stores the returned registration id in the configuration, using a separate slot for VoIP
 * pushes. Subclasses supply sign-in, sign-out and the platform name.
 */
using DorveRex.Core.DBWrappper;
using DorveRex.Core.Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core.Business.PushNotifications
{
    public abstract class PushNotificationServiceBase : IPushNotificationService
    {
        public abstract void SignIn(IDBUserService dbService);
        public abstract Task SignOut(IDBUserService dbService, bool removeProviderHandle = true);

        public abstract string GetPushPlatform();

        /// <summary>
        /// Registrations are cleared only through the first user whose Web API authentication
        /// succeeds; users that fail to authenticate are skipped, and unauthorized errors from
        /// either call do not stop the loop.
        /// </summary>
        public virtual async Task UpdateTokenForAllUsers(string token, string platform, bool voip = false)
        {
            var registrationsCleared = false;
            var userIds = Configuration.Current.GetUserLogins()?.Select(u => u.UserId);
            foreach (var userId in userIds ?? Enumerable.Empty<Guid>())
            {
                var service = WebAPIService.AuthenticateWebAPIUser(userId);
                if (service == null)
                    continue;

                if (!registrationsCleared)
                {
                    await service.PNClearRegistrations(token, platform).IgnoreUnauthorizedException();
                    registrationsCleared = true;
                }

                await UpdateTokenForUserInternal(service, token, platform, voip).IgnoreUnauthorizedException();
            }
        }

        public async Task UpdateTokenForUser(IDBUserService dbService, string token, string platform, bool voip = false)
        {
            // Clearing is skipped when another user is logged in, so their registrations for this
            // token are kept.
            var otherUsersLoggedIn = Configuration.Current.GetUserLogins().Any(l => l.UserId != dbService.UserId);
            if (!otherUsersLoggedIn)
            {
                await dbService.PNClearRegistrations(token, platform).LogExceptions();
            }

            await UpdateTokenForUserInternal(dbService, token, platform, voip);
        }

        private async Task UpdateTokenForUserInternal(IDBUserService dbService, string token, string platform, bool voip = false)
        {
            // The previously stored id for the chosen kind is passed in, and whatever comes back,
            // including null, overwrites it.
            var registrationId = await dbService.PNGetRegistration(
                token,
                platform,
                voip ? Configuration.Current.VOIPPNRegistration : Configuration.Current.PNRegistration).LogExceptions();
            if (voip)
            {
                Configuration.Current.VOIPPNRegistration = registrationId;
            }
            else
            {
                Configuration.Current.PNRegistration = registrationId;
            }

            Trace.WriteLine($"### {(voip ? "VOIP" : "")}PNRegistration: {(voip ? Configuration.Current.VOIPPNRegistration : Configuration.Current.PNRegistration) ?? "null"}");
        }
    }
}
