#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute ("DorveRex.Droid.Resource", IsApplication=true)]

namespace DorveRex.Droid {
	
	
	/// <summary>
	///  This appears to be a generated file, please don't modify it.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

	}

}
#pragma warning restore 1591
