/*
 * Code-behind for a DataTemplate whose XAML markup is compiled at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoDateTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoDateTemplate()
        {
            // Without this call the template gets no markup content.
            InitializeComponent();
        }
    }
}
