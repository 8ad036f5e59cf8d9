using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid
{
	/// <summary>
	/// Opens the app's page in the Play Store app, or in the browser where there is no store app.
	/// </summary>
	public class GooglePlayStore : IAppStore
	{
		Context context;

		public void Initialize(Context context)
		{
			this.context = context;
		}

		public void DirectToAppStore()
		{
			try
			{
				context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + context.PackageName)).SetFlags(ActivityFlags.NewTask));
			}
			catch (ActivityNotFoundException)
			{
				context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + context.PackageName)).SetFlags(ActivityFlags.NewTask));
			}
		}
	}
}
