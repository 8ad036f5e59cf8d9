/*
 * Moves the app's Android task to the background, or brings MainActivity back to the front,
 * through the activity given at construction.
 */
using Android.App;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid
{
    public class ApplicationStateController : IApplicationState
    {
        MainActivity context;

        private ApplicationStateController()
        {

        }

        public ApplicationStateController(MainActivity context)
        {
            this.context = context;
        }

        public void SendAppToBackground()
        {
            // Passing true moves the whole task back even when this activity is not the task root.
            context.MoveTaskToBack(true);
        }

        public void SendAppToFront()
        {
            Intent notificationIntent = new Intent(this.context, typeof(MainActivity));
            notificationIntent.SetAction(Intent.ActionMain);
            notificationIntent.SetFlags(ActivityFlags.NewTask);

            // Sending this PendingIntent relaunches MainActivity; CancelCurrent discards any
            // earlier matching one with request code 0.
            PendingIntent intent = PendingIntent.GetActivity(this.context, 0, notificationIntent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            intent.Send();
            return;
        }
    }
}
