/*
 * Code-behind for a XAML-defined StackLayout; its constructor loads that markup.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ProfileHistory : Xamarin.Forms.StackLayout
    {
        public ProfileHistory()
        {
            InitializeComponent();
        }
    }
}
