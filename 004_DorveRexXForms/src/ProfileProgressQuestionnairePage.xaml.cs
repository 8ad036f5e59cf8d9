/*
 * Shows a page without a navigation back button and sizes mainView by screen size. The hardware
 * back button is routed to a CancelCommand property found by reflection on the binding context.
 */
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileProgressQuestionnairePage : NotifyContentPage
    {
        public ProfileProgressQuestionnairePage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // Large screens get a 600-unit-wide, centred mainView. Other sizes let it fill the
            // width.
            if(Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.LargeScreen)
            {
                mainView.WidthRequest = 600;
                mainView.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                mainView.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            mainView.VerticalOptions = LayoutOptions.FillAndExpand;
        }


        protected override bool OnBackButtonPressed()
        {
            // The lookup goes by property name, so it works with any binding context type that
            // exposes CancelCommand.
            if(BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                var property = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                ICommand command = (ICommand)property.GetValue(BindingContext);

                if(command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }

                // Returning true consumes the back press whenever the property exists, even if the
                // command is null or cannot execute.
                return true;
            }

            // Without a CancelCommand, the default back handling applies.
            return base.OnBackButtonPressed();
        }
    }
}
