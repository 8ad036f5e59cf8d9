using Xamarin.Forms;

namespace DorveRex.XForms {
    /// <summary>
    /// Profile screen button with a Selected state; the platform renderer draws its background
    /// from it.
    /// </summary>
    public class ToggleProfileScreenButton : ProfileScreenButton {
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(nameof(Selected), typeof(bool), typeof(ToggleProfileScreenButton), false);

        public bool Selected {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
    }
}
