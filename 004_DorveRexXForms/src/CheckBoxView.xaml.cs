/*
 * A check box with a text label beside it, whose checked state is a bool held by the base view.
 * The inner Box and the view's Checked value are kept in step both ways: setting Checked updates
 * Box through OnCheckedChanged, and a tap on Box writes back through OnBoxCheckedChanged. The
 * label's text, colour, size, weight and visibility are bound to the view's own properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckBoxView :
            BasePresentationalContentView<bool>, ITextContent
    {
        /// <summary>
        /// Each change is also copied straight onto the inner Box's Color.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CheckBoxView), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((CheckBoxView)bindable).Box.Color = (Color)newValue);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public CheckBoxView()
        {
            InitializeComponent();
            TextLabel.SetBinding(Label.TextProperty, new Binding(nameof(DefaultText), source: this));
            TextLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            TextLabel.SetBinding(StyledLabel.FontNormalizedSizeProperty, new Binding(nameof(FontNormalizedSize), source: this));
            TextLabel.SetBinding(Label.FontAttributesProperty, new Binding(nameof(IsBold), source: this, converter: new BoolToFontBoldConverter()));
            // The converter maps DefaultText to the label's visibility.
            TextLabel.SetBinding(IsVisibleProperty, new Binding(nameof(DefaultText), source: this, converter: new StringNullOrEmptyBoolConverter()));
        }

        protected override void OnCheckedChanged(bool value)
        {
            // Box is updated before the base call, so Box already shows the new state when the
            // base class handles the change.
            Box.IsChecked = value;
            base.OnCheckedChanged(value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // FontSize is copied only when it is positive, and not while TextLabel is still null,
            // as before InitializeComponent has run.
            if (propertyName == FontSizeProperty.PropertyName && FontSize > 0 && TextLabel != null)
                TextLabel.FontSize = FontSize;
        }

        private void OnBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // A change made on the inner box flows back into Checked, which in turn updates Box
            // again through OnCheckedChanged.
            Checked = e.Value;
        }
    }
}
