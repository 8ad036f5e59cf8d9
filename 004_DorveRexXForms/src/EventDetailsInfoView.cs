/*
 * Builds a vertical panel of a centred, translated title, the wrapped help text bound to InfoText
 * and a Back button bound to CancelCommand, all resolved against the inherited binding context.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Help text of the event details screen (InfoText) with a Back button running CancelCommand.
    /// </summary>
    public class EventDetailsInfoView : StackLayout
    {
        public EventDetailsInfoView()
        {
            Padding = new Thickness(6, 15, 6, 6);
            Spacing = 15;
            // The title string is looked up once, when the view is built, so it keeps that text
            // until the view is built again.
            var title = new Label { Text = (string)new UsingResxLocalization.TranslateExtension { Text = "EventDetails" }.ProvideValue(null), FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), HorizontalOptions = LayoutOptions.Center };
            var text = new Label { LineBreakMode = LineBreakMode.WordWrap, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), WidthRequest = 500, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.FillAndExpand };
            text.SetBinding(Label.TextProperty, "InfoText");
            var back = new Button { WidthRequest = 100, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            // The button sets no text here; its look comes from the BackButtonStyle resource,
            // tracked dynamically.
            back.SetDynamicResource(StyleProperty, "BackButtonStyle");
            back.SetBinding(Button.CommandProperty, "CancelCommand");
            Children.Add(title);
            Children.Add(text);
            Children.Add(back);
        }
    }
}
