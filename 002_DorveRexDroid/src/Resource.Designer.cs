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
		
		public partial class Animation {
			
			// aapt resource value: 0x7f010000
			public const int scale_down = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int scale_up = 2130771969;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f050000
			public const int colorPrimary = 2131034112;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int BackButtonSelector = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int BlankViewSelector = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int ButtonFocusEffect = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int ToggleSelectedEffect = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int ToggleUnSelectedEffect = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int background_style = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int button_dimensions = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int ic_call_24 = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int ic_call_end = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int icon = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int search_box = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int transplans_button = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int transplans_button_dark = 2131230732;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f120000
			public const int app_name = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int file_provider_authority = 2131886081;
			
			// aapt resource value: 0x7f120002
			public const int file_provider_authority_replica = 2131886082;
			
			// aapt resource value: 0x7f120003
			public const int firebase_database_url = 2131886083;
			
			// aapt resource value: 0x7f120004
			public const int gcm_defaultSenderId = 2131886084;
			
			// aapt resource value: 0x7f120005
			public const int google_api_key = 2131886085;
			
			// aapt resource value: 0x7f120006
			public const int google_app_id = 2131886086;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f140000
			public const int CustomThemeNoSplashNoBackground = 2132017152;
			
			// aapt resource value: 0x7f140001
			public const int MainTheme = 2132017153;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			// aapt resource value: 0x7f130000
			public const int fileprovider_paths = 2131951616;
			
			// aapt resource value: 0x7f130001
			public const int image_share_filepaths = 2131951617;
			
			// aapt resource value: 0x7f130002
			public const int standalone_badge = 2131951618;
			
			// aapt resource value: 0x7f130003
			public const int standalone_badge_gravity_bottom_end = 2131951619;
			
			// aapt resource value: 0x7f130004
			public const int standalone_badge_gravity_bottom_start = 2131951620;
			
			// aapt resource value: 0x7f130005
			public const int standalone_badge_gravity_top_start = 2131951621;
			
			// aapt resource value: 0x7f130006
			public const int standalone_badge_offset = 2131951622;
			
			// aapt resource value: 0x7f130007
			public const int xamarin_essentials_fileprovider_file_paths = 2131951623;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
