/*
 * Shows a popup for choosing a visit type, sized and styled by screen size and view mode. The
 * constructor places the stack layout as a centered proportional box, colors the title, and
 * appends a cancel button bound to a command on the binding context. A tapped list item is passed
 * to a command found by name on the binding context, and the selection is then cleared.
 */
using System.Linq;
using System.Reflection;
using DorveRex.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommLogVisitTypePopup : AbsoluteLayout
    {
        public CommLogVisitTypePopup()
        {
            InitializeComponent();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                // Proportional bounds: centered at 0.5,0.5, 60% tall, and 40% wide on large
                // screens or 80% otherwise.
                AbsoluteLayout.SetLayoutBounds(VisistTypePopupStackLayout, new Rectangle(0.5, 0.5, 0.4, 0.6));
            }
            else
                AbsoluteLayout.SetLayoutBounds(VisistTypePopupStackLayout, new Rectangle(0.5, 0.5, 0.8, 0.6));

            // Without these flags the rectangle values would be read as device units, not
            // fractions.
            AbsoluteLayout.SetLayoutFlags(VisistTypePopupStackLayout, Xamarin.Forms.AbsoluteLayoutFlags.All);

            Button cancelButton = null;
            if (Configuration.Current.DesktopView)
            {
                object resource = null;
                Application.Current.Resources.TryGetValue("ProfileScreen_Button", out resource);
                cancelButton = new ProfileScreenButton { Style = (Style)resource, FontNormalizedSize = 26, HeightRequest = 60 };
                TitleLabel.TextColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
                TitleSeparator.Color = FormsParams.ProfileScreenPrimaryBackgroundColor;
            }
            else
            {
                cancelButton = new StyledButton();
                TitleLabel.TextColor = FormsParams.AppAccentColor;
                TitleSeparator.Color = FormsParams.AppAccentColor;
            }
            cancelButton.Text = AppResources.Cancel;
            // The path resolves against the popup's binding context, so that object supplies the
            // cancel command.
            cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelVisistsPopupCommand"));
            cancelButton.HorizontalOptions = LayoutOptions.Center;
            cancelButton.VerticalOptions = LayoutOptions.End;
            // Added after the XAML-defined children, so the button comes last in the stack.
            VisistTypePopupStackLayout.Children.Add(cancelButton);

            VisitTypeList.ItemTapped += OnTapped;
        }

        void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var pageContext = BindingContext;
            if (pageContext != null)
            {
                // The command is looked up by name at runtime. If the context lacks the property,
                // the tap only clears the selection.
                var prop = pageContext.GetType().GetRuntimeProperty("VisitTypeSelectedCommand");
                if (prop != null)
                {
                    var command = (System.Windows.Input.ICommand)prop.GetValue(pageContext);
                    if (command.CanExecute(e.Item))
                        command.Execute(e.Item);
                }
            }

            // Clearing the selection removes the highlight from the tapped row.
            VisitTypeList.SelectedItem = null;
        }
    }
}
