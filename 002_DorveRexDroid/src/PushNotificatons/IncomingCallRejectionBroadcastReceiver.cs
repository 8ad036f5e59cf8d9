using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.PushNotificatons
{
	/// <summary>
	/// The Decline action of the incoming-call notification: removes the notification and rejects
	/// the call.
	/// </summary>
	public class IncomingCallRejectionBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			IncomingCyvimexConnection.CancelNotification(context, intent.GetIntExtra("notificationId", 0));
			Dependentor.VideoService.GlobalInstanceIfExists?.RejectCall();
		}
	}
}
