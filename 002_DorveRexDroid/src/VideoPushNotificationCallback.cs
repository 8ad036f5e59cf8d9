using System;
using Android.Content;
using DorveRex.Core;
using DorveRex.Droid.PushNotificatons;
using JaltaLin.Contracts;
using Newtonsoft.Json;

namespace DorveRex.Droid
{
	/// <summary>
	/// A video call pushed to the device: the user it is for takes the call when logged in here;
	/// otherwise the app is opened with the signal, as a tap on the call notification does.
	/// </summary>
	public class VideoPushNotificationCallback : IPushNotificationCallback
	{
		readonly Context context;

		public VideoPushNotificationCallback(Context context)
		{
			this.context = context;
		}

		public PushNotificationPayload Payload => PushNotificationPayload.videoSignal;

		public Action<IPushNotification> Callback => (push) =>
		{
			var signal = JsonConvert.DeserializeObject<VideoSignalContract>(push.Contents);
			if (signal?.Type != VideoSignalContract.SignalType.VideoCall)
			{
				return;
			}

			var dbService = ApplicationController.Instance.GetDBServiceForUser(signal.ToUserId);
			if (dbService == null)
			{
				context.StartActivity(VideoIntentParser.CreateVideoIntent(push.Contents));
				return;
			}
			var wasAppActive = Dependentor.Platform.GlobalInstance.IsAppActive;
			VideoController.ReceiveCallFrom(dbService, IncomingCallParams.FromVideoSignalContract(signal, true, wasAppActive));
		};
	}
}
