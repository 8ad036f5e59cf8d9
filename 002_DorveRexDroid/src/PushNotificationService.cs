using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.Business.PushNotifications;
using DorveRex.Core.Utility;
using Firebase.Messaging;

namespace DorveRex.Droid
{
	/// <summary>
	/// Registers the device's Firebase token for the users who sign in, and drops the
	/// registration when they sign out.
	/// </summary>
	public class PushNotificationService : PushNotificationServiceBase
	{
		public const string GOOGLE_FCM_PLATFORM_ID = "fcm";

		public override string GetPushPlatform()
		{
			return GOOGLE_FCM_PLATFORM_ID;
		}

		/// <summary>
		/// Without a token (none delivered yet) there is nothing to register; the new token is
		/// registered when it comes.
		/// </summary>
		public override void SignIn(IDBUserService dbService)
		{
			FirebaseMessaging.Instance.GetToken().ContinueWith(t =>
			{
				if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
				{
					UpdateTokenForUser(dbService, t.Result, GOOGLE_FCM_PLATFORM_ID);
				}
			});
		}

		public override async Task SignOut(IDBUserService dbService, bool removeProviderHandle = true)
		{
			var registrationId = Configuration.Current.PNRegistration;
			if (registrationId == null)
			{
				return;
			}
			await dbService.PNUnregistration(registrationId, GOOGLE_FCM_PLATFORM_ID).LogExceptions();
			if (removeProviderHandle)
			{
				Configuration.Current.PNRegistration = null;
			}
		}
	}
}
