/*
 * Shows a phone number with its country code in a single label. Two-way bindable string properties
 * hold the two parts. Each property's change callback rebuilds LinkPhoneLabel's text from its own
 * new value and the other property's current value, so the label shows both parts whichever one
 * changes last.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileInfoPhoneView : Grid
	{
		/// <summary>
		/// Two-way mode lets changes made on this view flow back to the bound source, and the
		/// callback passes the old and new values on as strings.
		/// </summary>
		public static BindableProperty PhoneCountryCodeProperty = BindableProperty.Create(                              // bindable
			nameof(PhoneCountryCode), typeof(string), typeof(ProfileInfoPhoneView), default(string), BindingMode.TwoWay,       // string properties
			propertyChanged: (bindable, oldValue, newValue) => { PhoneCountryCodeChanged(bindable, (string)oldValue, (string)newValue); });

		public static BindableProperty PhoneNumberProperty = BindableProperty.Create(                              // bindable
			nameof(PhoneNumber), typeof(string), typeof(ProfileInfoPhoneView), default(string), BindingMode.TwoWay,       // string properties
			propertyChanged: (bindable, oldValue, newValue) => { PhoneNumberChanged(bindable, (string)oldValue, (string)newValue); });

		public string PhoneCountryCode                                                             // string properties
		{
			get { return (string)GetValue(PhoneCountryCodeProperty); }
			set { SetValue(PhoneCountryCodeProperty, value); }
		}

		public string PhoneNumber
		{
			get { return (string)GetValue(PhoneNumberProperty); }
			set { SetValue(PhoneNumberProperty, value); }
		}

		public ProfileInfoPhoneView()
		{
			InitializeComponent();
		}

		private static void PhoneCountryCodeChanged(BindableObject bindable, string oldValue, string newValue)
		{
			// The as-cast gives null for any other bindable type, and then the label is left
			// unchanged.
			var control = bindable as ProfileInfoPhoneView;
			if (control != null)
			{
				// C# concatenates a null part as empty, so a code of "+1" with no number yet gives
				// "+1  ".
				control.LinkPhoneLabel.Text = newValue + "  " + control.PhoneNumber;
			}
		}

		private static void PhoneNumberChanged(BindableObject bindable, string oldValue, string newValue)
		{
			var control = bindable as ProfileInfoPhoneView;
			if (control != null)
			{
				// This mirrors the country-code callback, with the country code read from the
				// property and the number taken from the new value.
				control.LinkPhoneLabel.Text = control.PhoneCountryCode + "  " + newValue;
			}
		}
	}
}
