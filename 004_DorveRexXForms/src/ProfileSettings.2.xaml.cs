using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class ProfileSettings
	{
		/// <summary>
		/// Defaults to true, so the weather section shows until a binding sets false; TwoWay pushes
		/// changes back to the source.
		/// </summary>
		public static readonly BindableProperty ShowWeatherProperty = BindableProperty.Create(
			nameof(ShowWeather), typeof(bool), typeof(ProfileSettings), defaultValue: true, defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => OnShowWeatherPropertyChanged(bindable, (bool)oldValue, (bool)newValue)
		);
	}
}
