/*
 * Shows a profile list whose taps are forwarded to the binding context's ProfileSelectedCommand,
 * found by reflection. Back presses and the logout button both lead to a logout confirmation when
 * a LogoutAction is set. On TV devices the list takes focus once it has items.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;
using UsingResxLocalization;
using static DorveRex.Core.Dependentor;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppModeProfileSelectionPage : ContentPage, DorveRex.Core.ILogoutableScreen
    {
        public AppModeProfileSelectionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // The handler is attached only on TV devices.
            if (Configuration.Current.RunsOnTVDevice)
                this.ProfList.PropertyChanged += ProfList_PropertyChanged;
        }

        private void ProfList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName &&
                ProfList.ItemsSource != null)
            {
                ProfList.Focus();
            }
        }

        public void OnProfileTapped(object sender, ItemTappedEventArgs e)
        {
            var VM = BindingContext;
            if (VM != null)
            {
                // The command is looked up by name at runtime; if the property is absent, the tap
                // only clears the selection.
                var xCommand = VM.GetType().GetRuntimeProperty("ProfileSelectedCommand");
                if (xCommand != null)
                {
                    var Command = (System.Windows.Input.ICommand)xCommand.GetValue(VM);
                    if (Command.CanExecute(e.Item))
                    {
                        Command.Execute(e.Item);
                    }
                }
            }

            // Runs after every tap, handled or not, so no row stays selected.
            ProfList.SelectedItem = null;
        }

        public Action LogoutAction { private get; set; }

        protected override bool OnBackButtonPressed()
        {
            if (LogoutAction != null)
            {
                // The message is empty when connected and warns of no connection otherwise;
                // LogoutAction runs only if the user confirms.
                DisplayAlert(AppResources.DoYouWantToLogOut,
                                 NetworkControl.GlobalInstance.Connected() ? string.Empty : AppResources.LogOutNoInternetConnection,
                                 AppResources.Log_out, AppResources.Cancel).ContinueWith(t => { if (t.Result) LogoutAction.Invoke(); });

                // Returning true consumes the back press while the dialog is open.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        private void LogoutButton_Clicked(object sender, EventArgs e)
        {
            // Without a LogoutAction this falls through to the default back behaviour.
            OnBackButtonPressed();
        }
    }
}
