/*
 * A layout whose bindable Bold flag sets bold or normal font weight on its two XAML-defined
 * labels, DateLabel and DayLabel, through a property-changed callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WeekDayLabel : AbsoluteLayout
	{
		public bool Bold
		{
			get { return (bool)GetValue(BoldProperty); }
			set { SetValue(BoldProperty, value); }
		}

		/// <summary>
		/// The callback runs only when Bold actually changes, so the default false leaves the
		/// labels' XAML font attributes as they are.
		/// </summary>
		public static BindableProperty BoldProperty = BindableProperty.Create(nameof(Bold),
			typeof(bool), typeof(WeekDayLabel),
			defaultValue: false,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				OnBoldChanged(bindable, (bool)oldValue, (bool)newValue);
			});

		public WeekDayLabel()
		{
			InitializeComponent();
		}

		static void OnBoldChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			var Label1 = bindable as WeekDayLabel;
			if (Label1 != null)
			{
				// Both labels always receive the same weight.
				Label1.DateLabel.FontAttributes = newvalue == true ? FontAttributes.Bold : FontAttributes.None;
				Label1.DayLabel.FontAttributes = newvalue == true ? FontAttributes.Bold : FontAttributes.None;

			}
		}
	}
}
