/*
 * Turns incoming-call requests into Android UI. When the app is active, the video activity is
 * started directly; otherwise a max-priority, ongoing, insistent call notification with a
 * full-screen intent and Decline and Answer actions is posted. Notification ids come from
 * IncomingCyvimexConnection.GetNotificationId, which is also the function RequestEndCall and
 * UpdateCallStatus pass their ids through when they cancel. Answer reopens MainActivity with the
 * serialized signal contract. Decline sends the notification id to a broadcast receiver. Outgoing
 * calls are allowed at once by raising CallingOutAllowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Text;
using Android.Text.Style;
using AndroidX.Core.App;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using Cyvimex.Common.Video.Interfaces;

using JaltaLin.Contracts;

using Newtonsoft.Json;

namespace DorveRex.Droid.PushNotificatons
{
	public class FullScreenIntentVOIPProvider : IVOIPProvider
	{
		readonly Context context;
		/// <summary>
		/// Separate request codes keep the full-screen, answer and reject pending intents apart.
		/// With CancelCurrent, each new call replaces the previous pending intent of the same kind.
		/// </summary>
		private const int incomingCallIntentRequestCode = 1;
		private const int callAcceptedIntentRequestCode = 2;
		private const int callRejectedIntentRequestCode = 3;

		public event Action<string> CallEndRequested;
		public event Action<string, Guid> CallAnswered;
		public event Action<string, Guid> CallRejected;
        public event Action<string> CallingOutAllowed;

        /// <summary>
        /// Statuses on which UpdateCallStatus cancels the call's ringing notification.
        /// </summary>
        private static readonly IEnumerable<OutgoingCallStatus> finishingCallStatuses = new [] { OutgoingCallStatus.Ended, OutgoingCallStatus.AnsweredElsewere };

		public FullScreenIntentVOIPProvider(Context context)
		{
			this.context = context;
		}

		public void RequestEndCall(string conferenceId)
		{
            IncomingCyvimexConnection.CancelNotification(context, IncomingCyvimexConnection.GetNotificationId(conferenceId));
		}

        public void RequestIncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams, bool callOngoing = false)
		{
            System.Diagnostics.Trace.WriteLine("FullScreenIntentVOIPProvider: RequestIncomingCall");

            var signalContract = incomingCallParams.ToVideoSignalContract();

            var signalContractString = JsonConvert.SerializeObject(signalContract);
			var intent = VideoIntentParser.CreateVideoIntent(signalContractString);

			// A null GlobalInstance counts as inactive. Starting the activity is enough when the
			// app is active, so no notification is posted.
			if (Dependentor.Platform.GlobalInstance?.IsAppActive ?? false)
			{
				context.StartActivity(intent);
				return;
			}

			// The id is derived from the call id, so the cancel paths can reach this notification
			// through the same GetNotificationId function.
			var notificationId = IncomingCyvimexConnection.GetNotificationId(incomingCallParams.InternalCallId);
			var answerPendingIntent = CreateIncomingCallAcceptedPendingIntent(signalContractString);
			var rejectPendingIntent = CreateIncomingCallRejectedPendingIntent(notificationId);
			// OneShot lets the intent fire only once, and Immutable stops its extras from being
			// changed by whoever sends it.
			var fullScreenPendingIntent = PendingIntent.GetActivity(context, incomingCallIntentRequestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);

			var notification = new NotificationCompat.Builder(context, "Video")
				.SetSmallIcon(Resource.Drawable.icon)
				.SetLargeIcon(NativeAndroidNotification.GetLargeIcon(context, signalContract.FromProfileId))
				.SetContentTitle(signalContract.FromUserName + " " + AppResourcesDisplay.isCalling)
				.SetPriority(NotificationCompat.PriorityMax)
				.SetCategory(NotificationCompat.CategoryCall)
				.SetColorized(true)
				.SetColor(context.Resources.GetColor(Resource.Color.colorPrimary, context.Theme).ToArgb())
				.SetOngoing(true)
				.SetContentIntent(fullScreenPendingIntent)
				.SetFullScreenIntent(fullScreenPendingIntent, true)
				.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Ringtone))
				.AddAction(Resource.Drawable.ic_call_end, GetIncomingCallDecisionDescription(AppResourcesDisplay.Decline, Color.DarkRed), rejectPendingIntent)
				.AddAction(Resource.Drawable.ic_call_24, GetIncomingCallDecisionDescription(AppResourcesDisplay.Answer, Color.DarkGreen), answerPendingIntent)
				.Build();

			// Insistent makes the ringtone repeat until the notification is cancelled or the
			// notification shade is opened.
			notification.Flags = notification.Flags | NotificationFlags.Insistent;
			NotificationManagerCompat.From(context).Notify("VideoAccount", notificationId, notification);
		}

        public void RequestStartCall(IDBVideoSignallingService dbService, string receipientId, string callId)
		{
			CallingOutAllowed?.Invoke(callId);
		}

		/// <summary>
		/// Ended or AnsweredElsewere cancel the notification. Error goes to
		/// ShowCallErrorNotification only while the app is not active. Other statuses change
		/// nothing here.
		/// </summary>
		public void UpdateCallStatus(string callId, OutgoingCallStatus status)
		{
			if (finishingCallStatuses.Contains(status))
			{
				IncomingCyvimexConnection.CancelNotification(context, IncomingCyvimexConnection.GetNotificationId(callId));
			}

			if (!Dependentor.Platform.GlobalInstance.IsAppActive)
			{
				if (status == OutgoingCallStatus.Error)
				{
					ShowCallErrorNotification();
				}
			}
		}

		void ShowCallErrorNotification()
		{
		}

		/// <summary>
		/// The span covers the whole label, 0 to Length(); for "Decline", that is characters [0,7).
		/// </summary>
		SpannableString GetIncomingCallDecisionDescription(string text, Color color)
		{
			var description = new SpannableString(text);
			description.SetSpan(new ForegroundColorSpan(color), 0, description.Length(), 0);
			return description;
		}


		/// <summary>
		/// Extras carry the serialized contract and an accepted marker. NewTask is set because a
		/// notification action starts it from outside any activity.
		/// </summary>
		Intent CreateIncomingCallAcceptedIntent(string serializedSignalContract)
		{
			var intent = new Intent(context, typeof(MainActivity));
			intent.PutExtra("video", "signal");
			intent.PutExtra("signal", serializedSignalContract);
			intent.PutExtra("accepted", "true");
			intent.SetFlags(ActivityFlags.NewTask);
			return intent;
		}

		PendingIntent CreateIncomingCallAcceptedPendingIntent(string serializedSignalContract)
		{
			var intent = CreateIncomingCallAcceptedIntent(serializedSignalContract);
			return PendingIntent.GetActivity(context, callAcceptedIntentRequestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
		}

		/// <summary>
		/// Rejection goes to a broadcast receiver rather than an activity, so declining does not
		/// open the app. The receiver gets the notification id in the "notificationId" extra.
		/// </summary>
		PendingIntent CreateIncomingCallRejectedPendingIntent(int notificationId)
		{
			var intent = new Intent(context, typeof(IncomingCallRejectionBroadcastReceiver));
			intent.PutExtra("notificationId", notificationId);
			return PendingIntent.GetBroadcast(context, callRejectedIntentRequestCode, intent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
		}
	}
}
