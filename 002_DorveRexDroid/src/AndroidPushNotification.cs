using System;
using DorveRex.Core;
using Firebase.Messaging;

namespace DorveRex.Droid
{
	/// <summary>
	/// A Firebase message as the core reads it. Its data has the same pairs that an app start from
	/// the message gets as intent extras: "video"="signal" with the signal in "signal", or one pair
	/// whose key is the payload ("notify", "refresh", "command" ...) and whose value is the contents.
	/// </summary>
	public class AndroidPushNotification : IPushNotification
	{
		public AndroidPushNotification(RemoteMessage message)
		{
			Payload = PushNotificationPayload.unspecified;
			if (message.Data.TryGetValue("video", out var video) && video == "signal")
			{
				Payload = PushNotificationPayload.videoSignal;
				message.Data.TryGetValue("signal", out var signal);
				Contents = signal;
				return;
			}
			foreach (var pair in message.Data)
			{
				if (Enum.TryParse(pair.Key, true, out PushNotificationPayload payload))
				{
					Payload = payload;
					Contents = pair.Value;
					return;
				}
			}
		}

		public PushNotificationPayload Payload { get; }
		public string Contents { get; }
	}
}
