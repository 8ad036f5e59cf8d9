/*
 * Extends the Forms button with bindable values that the class itself only stores. These are a
 * float font size defaulting to 0 and four View references, one for each direction (up, right,
 * down, left). Each property pairs a static BindableProperty with a wrapper that reads and writes
 * through GetValue and SetValue. That way, values from XAML, styles, bindings or code all land in
 * the same store and raise the usual change notifications.
 */
using Xamarin.Forms;

namespace DorveRex.XForms {
    public class StyledButton : Button {
        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledButton), 0.0f);

        public float FontNormalizedSize {
            get { return (float)GetValue(FontNormalizedSizeProperty); }
            set { SetValue(FontNormalizedSizeProperty, value); }
        }

        /// <summary>
        /// No default is given, so each of the four focus targets reads as null until it is set.
        /// </summary>
        public static readonly BindableProperty NextFocusUpViewProperty =
            BindableProperty.Create(nameof(NextFocusUpView), typeof(View), typeof(StyledButton));

        public View NextFocusUpView {
            get { return (View)GetValue(NextFocusUpViewProperty); }
            set { SetValue(NextFocusUpViewProperty, value); }
        }

        public static readonly BindableProperty NextFocusRightViewProperty =
            BindableProperty.Create(nameof(NextFocusRightView), typeof(View), typeof(StyledButton));

        public View NextFocusRightView {
            get { return (View)GetValue(NextFocusRightViewProperty); }
            set { SetValue(NextFocusRightViewProperty, value); }
        }

        public static readonly BindableProperty NextFocusDownViewProperty =
            BindableProperty.Create(nameof(NextFocusDownView), typeof(View), typeof(StyledButton));

        public View NextFocusDownView {
            get { return (View)GetValue(NextFocusDownViewProperty); }
            set { SetValue(NextFocusDownViewProperty, value); }
        }

        public static readonly BindableProperty NextFocusLeftViewProperty =
            BindableProperty.Create(nameof(NextFocusLeftView), typeof(View), typeof(StyledButton));

        public View NextFocusLeftView {
            get { return (View)GetValue(NextFocusLeftViewProperty); }
            set { SetValue(NextFocusLeftViewProperty, value); }
        }
    }
}
