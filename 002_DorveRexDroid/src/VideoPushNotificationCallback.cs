using System;
using System.Diagnostics;
using Android.Content;
using DorveRex.Core;
using DorveRex.Droid.PushNotificatons;
using JaltaLin.Contracts;
using Newtonsoft.Json;

namespace DorveRex.Droid
{
	/// <summary>
	/// A video signal pushed to the device. A call: the user it is for takes the call when logged in
	/// here; otherwise the app is opened with the signal, as a tap on the call notification does.
	/// The other side's answer, rejection or hang-up and authentication go to the video service.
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
			var videoService = Dependentor.VideoService.GlobalInstance;
			switch (signal?.Type)
			{
				case VideoSignalContract.SignalType.VideoAnswered:
					Trace.WriteLine($"VideoPushNotificationCallback: VideoAnswered {signal.ConferenceId}, taken: {videoService.VideoAnswered(signal.ConferenceId, signal.Authenticating ?? false, signal.VideoProviders)}");
					return;
				case VideoSignalContract.SignalType.VideoRejected:
					Trace.WriteLine($"VideoPushNotificationCallback: VideoRejected {signal.ConferenceId} ({signal.RejectReason}), taken: {videoService.EndCall(signal.ConferenceId, signal.RejectReason)}");
					return;
				case VideoSignalContract.SignalType.RemoteAuthenticated:
					videoService.RemoteAuthenticated();
					return;
				case VideoSignalContract.SignalType.FallbackAuthRequested:
					videoService.FallbackAuthRequested();
					return;
				case VideoSignalContract.SignalType.VideoCall:
					break;
				default:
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
