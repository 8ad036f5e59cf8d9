using System;
using Android.Content;
using DorveRex.Core;
using DorveRex.Droid.PushNotificatons;
using JaltaLin.Contracts;
using Newtonsoft.Json;

namespace DorveRex.Droid
{
	/// <summary>
	/// Shows a "notify" push as a notification; tapping it opens the app with the push, which
	/// MainActivity turns into the ShowNotification action.
	/// </summary>
	public class ShowNativeNotificationPushNotificationCallback : IPushNotificationCallback
	{
		readonly Context context;

		public ShowNativeNotificationPushNotificationCallback(Context context)
		{
			this.context = context;
		}

		public PushNotificationPayload Payload => PushNotificationPayload.notify;

		public Action<IPushNotification> Callback => (push) =>
		{
			var notification = JsonConvert.DeserializeObject<NotificationContract>(push.Contents);
			var intent = new Intent(context, typeof(MainActivity));
			intent.PutExtra("notify", push.Contents);
			intent.SetFlags(ActivityFlags.NewTask);
			NativeAndroidNotification.Show(context, notification.Title, notification.Text, intent);
		};
	}
}
