/*
 * Builds a popup overlay holding a visit-type list and a cancel button, sized for the current
 * screen and colored by whether desktop view is on. The cancel button binds to
 * CancelPlannedVisitPopupCommand on the inherited binding context. Tapping a list item looks up
 * PlannedVisitSelectedCommand on the binding context by reflection and runs it with the tapped
 * item.
 */
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using Xamarin.Essentials;
using System.Reflection;
namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommLogPlannedVisitPopup : AbsoluteLayout
	{
		public CommLogPlannedVisitPopup()
		{
			InitializeComponent();

			// Bounds are centered (0.5, 0.5) at 60% height, 40% width on large screens or 80%
			// otherwise; the flags set below make all four values proportional.
			if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
			{
				SetLayoutBounds(VisistTypePopupStackLayout, new Rectangle(0.5, 0.5, 0.4, 0.6));
			}
			else
			{
				SetLayoutBounds(VisistTypePopupStackLayout, new Rectangle(0.5, 0.5, 0.8, 0.6));
			}
			SetLayoutFlags(VisistTypePopupStackLayout, AbsoluteLayoutFlags.All);

            Button cancelButton = null;
            if(Configuration.Current.DesktopView)
            {
                object buttonStyle = null;
                // If the key is missing, buttonStyle stays null and the button gets no style.
                Application.Current.Resources.TryGetValue("ProfileScreen_Button", out buttonStyle);
                cancelButton = new ProfileScreenButton {
                    Style = (Style)buttonStyle,
                    FontNormalizedSize = 26,
                    HeightRequest = 60
                };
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
			cancelButton.SetBinding(Button.CommandProperty,
									new Binding("CancelPlannedVisitPopupCommand"));
			cancelButton.HorizontalOptions = LayoutOptions.Center;
			cancelButton.VerticalOptions = LayoutOptions.End;
			VisistTypePopupStackLayout.Children.Add(cancelButton);

			VisitTypeList.ItemTapped += OnTapped;
		}

		private void OnTapped(object sender, ItemTappedEventArgs e)
		{
			var bindingContext = this.BindingContext;
			if (bindingContext != null)
			{
				// Looking the command up by name lets any binding context work; without that
				// property, the tap runs nothing.
				PropertyInfo tappedProperty = bindingContext.GetType().GetRuntimeProperty("PlannedVisitSelectedCommand");

				if (tappedProperty != null)
				{
					var command = (ICommand)tappedProperty.GetValue(bindingContext);
					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}

			// Clears the selection after every tap, whether or not a command ran, so no item stays
			// highlighted.
			VisitTypeList.SelectedItem = null;
		}
	}
}
