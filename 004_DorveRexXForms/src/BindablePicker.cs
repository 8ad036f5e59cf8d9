/*
 * Extends the Xamarin.Forms Picker with four extra bindable properties and dims the control while
 * it is disabled. Each property is stored and read only through GetValue and SetValue; this class
 * itself reads none of them.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class BindablePicker : Picker
    {
        public BindablePicker()
        {

        }

        /// <summary>
        /// The default is written as 0f so the unboxing cast to float in the getter succeeds before
        /// any value is set; an int 0 would throw InvalidCastException.
        /// </summary>
        public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create("FontNormalizedSize", typeof(float), typeof(BindablePicker), 0f);
        public static readonly BindableProperty IsInBackgroundColorProperty = BindableProperty.Create("IsInBackgroundColor", typeof(bool), typeof(BindablePicker), false);
        public static readonly BindableProperty ToggleFocusProperty = BindableProperty.Create("ToggleFocus", typeof(bool), typeof(BindablePicker), false);
        /// <summary>
        /// With a null default, the getter returns null until a placeholder is assigned.
        /// </summary>
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder", typeof(string), typeof(BindablePicker), null);

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        public bool ToggleFocus
        {
            get { return (bool)GetValue(ToggleFocusProperty); }
            set { SetValue(ToggleFocusProperty, value); }
        }

        public bool IsInBackgroundColor
        {
            get { return (bool)GetValue(IsInBackgroundColorProperty); }
            set { SetValue(IsInBackgroundColorProperty, value); }
        }

        public float FontNormalizedSize
        {
            get { return (float)GetValue(FontNormalizedSizeProperty); }
            set { SetValue(FontNormalizedSizeProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Every IsEnabled change rewrites Opacity (false gives 0.5, true gives 1.0), replacing
            // any opacity set elsewhere.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Opacity = IsEnabled ? 1.0 : 0.5;
            }
        }
    }
}
