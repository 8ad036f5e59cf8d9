/*
 * Wraps a single LinkLabel and exposes two bindable properties. Their change callbacks copy each
 * new value straight onto the label, which then shows the text and handles the tap.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Underlined "read more" link text; a tap runs TappedCommand.
    /// </summary>
    public class ReadMoreView : ContentView
    {
        /// <summary>
        /// Created along with the instance, so the property callbacks below always find it.
        /// </summary>
        private readonly LinkLabel link = new LinkLabel { IsUnderline = true, VerticalOptions = LayoutOptions.Center, TextColor = FormsParams.AppAccentColor };

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ReadMoreView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ReadMoreView)bindable).link.Text = (string)newValue);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ReadMoreView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ReadMoreView)bindable).link.TappedCommand = (ICommand)newValue);

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public ReadMoreView()
        {
            Content = link;
        }
    }
}
