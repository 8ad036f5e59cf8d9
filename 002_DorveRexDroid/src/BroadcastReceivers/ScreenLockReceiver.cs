using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.BroadcastReceivers
{
	/// <summary>
	/// Registered for screen-off while the display is locked to the app: brings the app back to
	/// the front, so that it is what shows when the screen comes on again.
	/// </summary>
	public class ScreenLockReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action == Intent.ActionScreenOff && (Dependentor.ScreenControl.GlobalInstanceIfExists as ScreenControl_Android)?.IsScreenLocked == true)
			{
				context.StartActivity(new Intent(context, typeof(MainActivity)).SetFlags(ActivityFlags.NewTask));
			}
		}
	}
}
