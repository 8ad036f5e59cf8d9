/*
 * Exposes a bindable FontNormalizedSize on this list item and copies each positive value set on it
 * to FilterLabel's own FontNormalizedSize.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace DorveRex.XForms
{
    public partial class CommunicationLogFilterListItem
    {
        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        public CommunicationLogFilterListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to 0, which the change callback ignores, so the label keeps its own size until
        /// a positive value arrives.
        /// </summary>
        public static readonly BindableProperty FontNormalizedSizeProperty = BindableProperty.Create("FontNormalizedSize", typeof(float), typeof(CommunicationLogFilterListItem), (float)0, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnFontNormalizedSizeChanged(bindable, (float)oldValue, (float)newValue));

        private static void OnFontNormalizedSizeChanged(BindableObject bindable, float oldValue, float newValue)
        {
            var control = bindable as CommunicationLogFilterListItem;

            // Zero or negative values are skipped: setting 0 after 14 leaves the label at 14.
            if (control != null && newValue > 0)
            {
                control.FilterLabel.FontNormalizedSize = newValue;
            }
        }
    }
}
