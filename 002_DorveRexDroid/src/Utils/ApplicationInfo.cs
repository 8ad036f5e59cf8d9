using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	/// <summary>
	/// Version facts of the installed package.
	/// </summary>
	public class ApplicationInfo : IApplicationInfo
	{
		readonly Context context;

		public ApplicationInfo(Context context)
		{
			this.context = context;
		}

		public string GetVersion()
		{
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
		}

		public string GetBuildVersion()
		{
			return AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(context.PackageManager.GetPackageInfo(context.PackageName, 0)).ToString();
		}

		public BuildConfig GetBuildConfig()
		{
#if DEBUG
			return BuildConfig.Debug;
#else
			return BuildConfig.Release;
#endif
		}

		public string GetPackageName()
		{
			return context.PackageName;
		}
	}
}
