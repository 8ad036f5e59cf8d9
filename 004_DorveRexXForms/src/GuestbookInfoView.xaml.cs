/*
 * Code-behind for a stack layout whose XAML is compiled at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuestbookInfoView : StackLayout
    {
        public GuestbookInfoView()
        {
            // Loads the children declared in the paired XAML; without it the layout stays empty.
            this.InitializeComponent();
        }
    }
}
