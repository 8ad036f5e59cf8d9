using System;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	/// <summary>
	/// Static readonly fields are set in the order they appear, so a field that copies another,
	/// such as AppPrimaryButtonColor copying AppAccentColor, must come after it. Moved above its
	/// source, it would pick up a default colour instead.
	/// </summary>
	public static class FormsParams
	{
		#region Style Params

		/// <summary>
		/// Eight hex digits read as alpha first, then red, green and blue. Here 0x7F is 127 of 255,
		/// so the grey is about half transparent.
		/// </summary>
		public static readonly Color HorizSeparatorColor = Color.FromHex("#7F888888");

		public static readonly double HorizSeparatorHeight = 1;

		public static readonly LayoutOptions HorizSeparatorOptions = LayoutOptions.FillAndExpand;

		/// <summary>
		/// An alpha of 0x80 (128 of 255) keeps the selection about half see-through, so the row
		/// content stays visible under it.
		/// </summary>
		public static readonly Color ListViewItemSelectionColor = Color.FromHex("#80BBBBBB");

		//Main app color.
		public static readonly Color AppAccentColor = Color.FromHex("#00a69a");

		//Secondary app color.
		public static readonly Color AppAccentLightColor = Color.FromHex("#57d2ca");

		//Main application button color.
		public static readonly Color AppPrimaryButtonColor = AppAccentColor;

		//Main application disabled button color.
		public static readonly Color AppPrimaryButtonColorDisabled = Color.FromHex("#8000a69a");

		//Primary text color - use for subheadings, comments, etc.
		public static readonly Color AppPrimaryTextColor = Color.FromHex("#888888");

		//Primary input text color - use in input fields, buttons, etc.
		public static readonly Color AppPrimaryInputTextColor = Color.FromHex("#000000");

		//Primary input placeholder color - use in input fields.
		public static readonly Color AppPrimaryPlaceholderColor = Color.FromHex("#80888888");

		//Primary separator color.
		public static readonly Color AppPrimaryListSeparatorColor = Color.FromHex("#8000a69a");

		//Secondary app color - use for maximum attracting attention.
		public static readonly Color AppSecondaryColor = Color.FromHex("#f4b301");

		//Very light version of the secondary color - use for background highlight and optional elements.
		public static readonly Color AppSecondaryColorLight = Color.FromHex("#80f4b301");

		//Settings section header background color.
		public static readonly Color SettingsSectionHeaderColor = Color.FromHex("#49c3bb");

		//Settings subsection header background color.
		public static readonly Color SettingsSubsectionHeaderColor = Color.FromHex("#c3c3c3");

		//Settings section header text color.
		public static readonly Color SettingsSectionHeaderTextColor = Color.White;

		//Button border color.
		public static readonly Color ButtonBorderColor = Color.FromHex("#00c1b3");

		//Application button text color when button has focus
		public static readonly Color ButtonEnabledTextColor = Color.FromHex("#FFFFFF");

		//Application button text color when button lost focus
		public static readonly Color ButtonDisabledTextColor = Color.FromHex("#000000");

		//Error color.
		public static readonly Color ErrorRedColor = Color.FromHex("#e60000");
		
		//Warning color.
		public static readonly Color WarningColor = Color.FromHex("#FEB301");

		//Main application background color.
		public static readonly Color AppDefaultBackgroundColor = Color.White;

		//Default app navigation bar text color.
		public static readonly Color AppDefaultNavBarFontColor = Color.White;

		//Default app tab bar text color.
		public static readonly Color AppDefaultTabBarFontColor = Color.White;

		//Default height of the fields, buttons, etc.
		public static readonly int ButtonHeight = 40;

		//Radius of the button corners.
		public static readonly int ButtonRadius = 6;

		//Button inside padding
		public static readonly int ButtonPadding = 6;

		//Dafault switch height
		public static readonly int SwitchHeight = 25;

		//Settings cell item side padding value.
		public static readonly Thickness SettingsItemPadding = new Thickness(16, 5, 5, 5);

		//Settings contents cell side padding value.
		public static readonly Thickness SettingsCellPadding = new Thickness(6, 4, 0, 4);

		//Settings contents cell side padding value.
		public static readonly Thickness SettingsCellPaddingSmall = new Thickness(6, 2, 0, 2);

		//Settings contents sub-cell side padding value.
		public static readonly Thickness SettingsSubCellPadding = new Thickness(16, 4, 0, 4);

		//Side margin for info fields (label and value), on profile pages.
		public static readonly Thickness ProfileInfofieldMargin = new Thickness(8, 0, 0, 0);

		//Spacing between columns in profile pages.
		public static readonly Double ProfileInfofieldSpacing = 2;

		//Color of the field value
		public static readonly Color FieldValueTextColor = AppPrimaryInputTextColor;

		//Color of the special event card background
		public static readonly Color SpecialEventBackgroundColor = Color.FromHex("#FADA5E");

		/// <summary>
		/// This is an int read-only field, so it is fixed once the class is first used and cannot
		/// change at run time.
		/// </summary>
		public static readonly int MaxMessageLength = 40;

		//Primary text color on profile pages.
		public static readonly Color ProfileScreenPrimaryTextColor = Color.FromHex("#000000");

		//Secondary text color on profile pages.
		public static readonly Color ProfileScreenSecondaryTextColor = Color.FromHex("#000000");

		//Subevents separator list color on profile pages.
		public static readonly Color ProfileScreenSubEventsSeparatorListColor = Color.FromHex("#A0000000");

		//Primary background color on profile pages.
		public static readonly Color ProfileScreenPrimaryBackgroundColor = Color.FromHex("#8EBEEC");

		//Secondary background color on profile pages.
		public static readonly Color ProfileScreenSecondaryBackgroundColor = Color.White;

		//Button background on profile pages.
		public static readonly Color ProfileScreenButtonBackgroundtColor = Color.FromHex("#e3dcdc");

		//Background color for modules buttons bar.
		public static readonly Color ProfileScreenModulesBarBackgroundColor = Color.White;

		//Default event color on profile pages.
		public static readonly Color ProfileScreenEventDefaultColor = Color.FromHex("#C0C0C0");

		//Background color for modules buttons bar on pressed state.
		public static readonly Color ProfileScreenModulesButtonPressedBackgroundColor = ProfileScreenPrimaryBackgroundColor;

		//Color for the selected week day on profile pages.
		public static readonly Color ProfileScreenWeekDaySelection = Color.FromHex("#30e930");

		//Background color for the current day.
		public static readonly Color ProfileScreenWeatherTodayBackgroundColor = Color.FromHex("#e5e5e5");

		//Text color for wizard pages.
		public static readonly Color WizardPrimaryTextColor = AppPrimaryTextColor;
		/// <summary>
		/// Both wizard text colours point at AppPrimaryTextColor, so changing that one value also
		/// changes wizard text. Give this field its own value if the two should differ.
		/// </summary>
		public static readonly Color WizardInfoTextColor = AppPrimaryTextColor;

		//Tooltip default text color.
		public static readonly Color ToolTipTextColor = Color.FromHex("#00534d");
		//Tooltip default background color.
		public static readonly Color ToolTipBackgroundColor = Color.FromHex("#d3efed");


		//Default text color for the profile setup wizard.
		public static readonly Color DisplayProfileSetupWizardTextColor = Color.White;

		
		

		/// <summary>
		/// The face frame uses yellow before a decision, green when the face is accepted and red
		/// when it is rejected. Keep the three colours distinct so the states stay easy to tell
		/// apart.
		/// </summary>
		public static readonly Color DefaultFaceRectangleColor = Color.Yellow;
		public static readonly Color AcceptedFaceRectangleColor = Color.Green;
		public static readonly Color RejectedFaceRectangleColor = Color.Red;
		/// <summary>
		/// The stroke width is a whole number of layout units and is shared by all three face frame
		/// states.
		/// </summary>
		public static readonly int FaceRectangleStrokeWidth = 4;
		
		
		//Banner parameters
		public static readonly Color BannerBackgroundColor = AppSecondaryColor;
		/// <summary>
		/// The banner background copies AppSecondaryColor, a strong yellow, so black text keeps
		/// enough contrast. Check this text colour again if the secondary colour changes.
		/// </summary>
		public static readonly Color BannerTextColor = Color.Black;

		//Width for the page root layout supported by the app
		public static readonly int SinglePageRootLayoutWidth = 600;

        //Color of the button in the colour picker
        public static readonly Color ColourPickerButtonTextColor = Color.White;
		
		#endregion

	}
}
