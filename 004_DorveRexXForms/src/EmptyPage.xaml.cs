 /*
  * Decides what the hardware back button does on this Xamarin.Forms page. If a logout action is
  * set, the user is asked to confirm logout. Otherwise a CancelCommand property found by
  * reflection on the binding context is run, and failing both the default back handling applies.
  * When HandleOnAppearing is true, appearing also asks an IModelRefresher binding context to
  * reload.
  */
 using DorveRex.Core;
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyPage : ContentPage, ILogoutableScreen
    {
        public static readonly BindableProperty HandleOnAppearingProperty = BindableProperty.Create(nameof(HandleOnAppearing),
          typeof(bool),
          typeof(EmptyPage),
           false,
          BindingMode.TwoWay);

        public bool HandleOnAppearing
        {
            get { return (bool)GetValue(HandleOnAppearingProperty); }
            set { SetValue(HandleOnAppearingProperty, value); }
        }
        public EmptyPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                Resources = Xamarin.Forms.Application.Current.Resources;
            }
        }

        public Action LogoutAction
        {
            // Write-only from outside the class; the back handler reads it.
            private get; set;
        }

        protected override bool OnBackButtonPressed()
        {
            if (LogoutAction != null)
            {
                // The alert's message is empty when online and warns about the missing connection
                // when offline; the action runs only if the user picks Logout.
                DisplayAlert(AppResources.DoYouWantToLogOut, Dependentor.NetworkControl.GlobalInstance.Connected() ? string.Empty : AppResources.LogOutNoInternetConnection, AppResources.Logout, AppResources.Cancel).ContinueWith((t) => { if (t.Result) LogoutAction.Invoke(); });
                // Returning true consumes the back press, so the page stays while the alert is
                // shown.
                return true;
            }
            else if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                PropertyInfo propertyInfo = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var command = (ICommand)propertyInfo.GetValue(BindingContext);
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
                // The press is consumed even when the command is null or cannot execute.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        protected override void OnAppearing()
        {
            // When false, base.OnAppearing is skipped too, not just the refresh.
            if (HandleOnAppearing)
            {
                base.OnAppearing();
                if (BindingContext is IModelRefresher modelRefresher)
                {
                    modelRefresher.RefreshModel();
                }
            }
        }
    }
}
