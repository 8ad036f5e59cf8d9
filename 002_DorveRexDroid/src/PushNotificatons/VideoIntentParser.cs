using Android.App;
using Android.Content;

namespace DorveRex.Droid.PushNotificatons
{
	/// <summary>
	/// The intent that opens the app on a video signal (read back by MainActivity) and the
	/// notification channel that incoming calls are posted on.
	/// </summary>
	public static class VideoIntentParser
	{
		public const string VideoChannelId = "Video";

		public static NotificationChannel CreateVideoNotificationChannel()
		{
			return new NotificationChannel(VideoChannelId, VideoChannelId, NotificationImportance.High)
			{
				Description = "Cyvimex video calls"
			};
		}

		public static Intent CreateVideoIntent(string serializedSignalContract)
		{
			var intent = new Intent(Application.Context, typeof(MainActivity));
			intent.PutExtra("video", "signal");
			intent.PutExtra("signal", serializedSignalContract);
			intent.SetFlags(ActivityFlags.NewTask);
			return intent;
		}
	}
}
