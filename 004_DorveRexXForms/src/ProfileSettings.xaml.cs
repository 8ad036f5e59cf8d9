using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class ProfileSettings : ContentView
    {
        /// <summary>
        /// Defaults to true, so the weather section shows until a binding sets false; TwoWay pushes
        /// changes back to the source. Xamarin.Forms calls the callback only when the value changes.
        /// </summary>
        public static readonly BindableProperty ShowWeatherProperty = BindableProperty.Create(
            nameof(ShowWeather), typeof(bool), typeof(ProfileSettings), defaultValue: true, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => OnShowWeatherPropertyChanged(bindable, (bool)oldValue, (bool)newValue)
        );

        public ProfileSettings()
        {
            InitializeComponent();
        }

        public bool ShowWeather
        {
            get => (bool) GetValue(ShowWeatherProperty);
            set => SetValue(ShowWeatherProperty, value);
        }

        static void OnShowWeatherPropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var profileSettings = bindable as ProfileSettings;
            // Only a change to false acts: the section is taken out of the scrolling layout's
            // children.
            if (profileSettings != null && !newValue)
            {
                profileSettings.ScrollViewContentLayout.Children.Remove(profileSettings.WeatherSection);
            }
        }
    }
}
