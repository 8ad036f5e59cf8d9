/*
 * A list cell whose XAML layout is extended with two bindable properties so item data can drive it
 * through bindings. RecurrenceImageSource runs a static change handler that swaps the source of
 * the cell's RecurenceImg element. IsActiveView has no handler and only stores its value. The
 * handler touches an element created by InitializeComponent, so it relies on the constructor
 * having run first.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageTemplate : ViewCell
    {
        /// <summary>
        /// Because the default is null, binding null to a new cell raises no change, so the image
        /// keeps whatever source the XAML gave it.
        /// </summary>
        public static readonly BindableProperty RecurrenceImageSourceProperty = BindableProperty.Create(propertyName: "RecurrenceImageSource",
                                                                           returnType: typeof(string),
                                                                           declaringType: typeof(MessageTemplate),
                                                                            defaultValue: default(string), propertyChanged: (bindable, oldValue, newValue) =>
                                                                            {
                                                                                RecurrenceImageSourceChanged(bindable, (string)oldValue, (string)newValue);
                                                                            }, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// With no change callback, setting this only updates the stored value that bindings read.
        /// </summary>
        public static readonly BindableProperty IsActiveViewProperty = BindableProperty.Create(propertyName: "IsActiveView",
                                                                                               returnType: typeof(bool),
                                                                                               declaringType: typeof(MessageTemplate),
                                                                                                defaultValue: default(bool), propertyChanged: null, defaultBindingMode: BindingMode.OneWay);

        public bool IsActiveView
        {
            get { return (bool)GetValue(IsActiveViewProperty); }
            set { SetValue(IsActiveViewProperty, value); }
        }

        public string RecurrenceImageSource
        {
            get { return (string)GetValue(RecurrenceImageSourceProperty); }
            set { SetValue(RecurrenceImageSourceProperty, value); }
        }

        public MessageTemplate()
        {
            // Creates the named XAML children, including RecurenceImg, which the change handler
            // later writes to.
            InitializeComponent();
        }

        static void RecurrenceImageSourceChanged(BindableObject bindable, string oldValue, string newValue)
        {
            // The cast with "as" makes the handler ignore any other bindable type instead of
            // throwing.
            var control = bindable as MessageTemplate;
            if (control != null)
            {
                // The value is a file name appended to "DorveRex.XForms.Images.", so the image must
                // be an embedded resource under that path; null or empty clears the icon instead
                // of loading a missing resource.
                control.RecurenceImg.Source = !string.IsNullOrEmpty(newValue) ? ImageSource.FromResource("DorveRex.XForms.Images." + newValue) : null;
            }
        }
    }
}
