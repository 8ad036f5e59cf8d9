using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using DorveRex.Core;

namespace DorveRex.Droid.PushNotificatons
{
	/// <summary>
	/// Notifications shown by the app itself.
	/// </summary>
	public static class NativeAndroidNotification
	{
		static int lastNotificationId;

		/// <summary>
		/// The picture of the profile, round, from the data of the user logged in; null when there
		/// is none.
		/// </summary>
		public static Bitmap GetLargeIcon(Context context, Guid? profileId)
		{
			var dbService = profileId == null ? null : ApplicationController.Instance.DBService;
			if (dbService == null)
			{
				return null;
			}
			try
			{
				using (var image = dbService.SelectProfile(profileId.Value).GetProfileImageDataAsync().Result)
				using (var bitmap = image == null ? null : BitmapFactory.DecodeStream(image, null, null))
				{
					return ImageUtils.GetRoundedBitmap(bitmap);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Posts a notification on the app's channel that opens the app with the intent when
		/// tapped.
		/// </summary>
		public static void Show(Context context, string title, string text, Intent intent)
		{
			var id = Interlocked.Increment(ref lastNotificationId);
			var pendingIntent = PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
			var notification = new NotificationCompat.Builder(context, NotificationCategory.Call.ToString())
				.SetSmallIcon(Resource.Drawable.icon)
				.SetContentTitle(string.IsNullOrEmpty(title) ? text : title + ": " + text)
				.SetContentIntent(pendingIntent)
				.Build();
			NotificationManagerCompat.From(context).Notify("notify", id, notification);
		}
	}
}
