/*
 * Hosts the gallery photo edit page without a navigation bar and routes the hardware back button
 * to the bound view model's cancel command when one exists.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditGalleryPhotoPage : ContentPage
    {
        public ProfileEditGalleryPhotoPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Looked up by name through reflection, so any binding context with a CancelCommand
            // property works without a shared interface.
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                var cancelCommandProperty = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var cancelCommand = (ICommand)cancelCommandProperty.GetValue(BindingContext);
                if (cancelCommand.CanExecute(null))
                {
                    cancelCommand.Execute(null);
                }
                // Returning true consumes the back press even when CanExecute refused, so the page
                // stays open.
                return true;
            }
            else
            {
                // Without a CancelCommand the default back navigation applies.
                return base.OnBackButtonPressed();
            }
        }
    }
}
