/*
 * Page that, each time it appears, asks its binding context to refresh its model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileHistoryPageCompact : ContentPage
    {
        public ProfileHistoryPageCompact()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null binding context, or one that isn't an IModelRefresher, is skipped without
            // error.
            if (BindingContext is IModelRefresher vm)
                vm.RefreshModel();
        }
    }
}
