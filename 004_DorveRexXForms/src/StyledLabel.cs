/*
 * Extends Label with a FontNamedSize that is converted to a concrete FontSize, two normalized
 * font-size values that are only stored, and dimming to 35% opacity while disabled.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledLabel : Label
    {
        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledLabel), (float)0);

        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        /// <summary>
        /// Registered under its own property name, so change notifications carry that name.
        /// </summary>
        public static readonly BindableProperty AutoSizeMinimuFontFormalizedSizeProperty =
            BindableProperty.Create(nameof(AutoSizeMinimuFontFormalizedSize), typeof(float), typeof(StyledLabel), (float)0);

        public float AutoSizeMinimuFontFormalizedSize
        {
            get => (float)GetValue(AutoSizeMinimuFontFormalizedSizeProperty);
            set => SetValue(AutoSizeMinimuFontFormalizedSizeProperty, value);
        }

        /// <summary>
        /// Because propertyChanged fires only on a real change, the default NamedSize.Default is
        /// never pushed into FontSize; FontSize is recomputed only after a different size is
        /// assigned.
        /// </summary>
        public static readonly BindableProperty FontNamedSizeProperty =
            BindableProperty.Create(nameof(FontNamedSize), typeof(NamedSize), typeof(StyledLabel), NamedSize.Default, propertyChanged: OnFontNamedSizeChanged);

        public NamedSize FontNamedSize
        {
            get => (NamedSize)GetValue(FontNamedSizeProperty);
            set => SetValue(FontNamedSizeProperty, value);
        }

        private static void OnFontNamedSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = (StyledLabel)bindable;
            label.OnFontNamedSizeChangedImpl((NamedSize)oldValue, (NamedSize)newValue);
        }

        /// <summary>
        /// Virtual so subclasses can replace the mapping; this version ignores both arguments and
        /// reads the current FontNamedSize, which already equals newValue, resolving it with Label
        /// as the target type.
        /// </summary>
        protected virtual void OnFontNamedSizeChangedImpl(NamedSize oldValue, NamedSize newValue)
        {
            FontSize = Device.GetNamedSize(FontNamedSize, typeof(Label));
        }

        protected override void OnPropertyChanged(string property)
        {
            // Calling the base first raises PropertyChanged for IsEnabled before the Opacity
            // change it triggers.
            base.OnPropertyChanged(property);

            if (property == IsEnabledProperty.PropertyName)
            {
                Opacity = IsEnabled ? 1 : 0.35;
            }
        }
    }
}
