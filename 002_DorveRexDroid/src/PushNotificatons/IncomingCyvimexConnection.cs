using Android.App;
using Android.Content;

namespace DorveRex.Droid.PushNotificatons
{
	/// <summary>
	/// The incoming-call notification of one call: its id comes from the call's id, so whoever
	/// knows the call can remove it.
	/// </summary>
	public static class IncomingCyvimexConnection
	{
		public const string NotificationTag = "VideoAccount";

		/// <summary>
		/// The same id for the same call id, in every process.
		/// </summary>
		public static int GetNotificationId(string callId)
		{
			unchecked
			{
				int hash = 17;
				foreach (var c in callId ?? string.Empty)
				{
					hash = hash * 31 + c;
				}
				return hash;
			}
		}

		public static void CancelNotification(Context context, int notificationId)
		{
			var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager.Cancel(NotificationTag, notificationId);
		}
	}
}
