using Xamarin.Forms;

namespace DorveRex.XForms {
    /// <summary>
    /// Styled button with a Selected state; the platform renderer draws its background from it.
    /// </summary>
    public class ToggleStyledButton : StyledButton {
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(nameof(Selected), typeof(bool), typeof(ToggleStyledButton), false);

        public bool Selected {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
    }
}
