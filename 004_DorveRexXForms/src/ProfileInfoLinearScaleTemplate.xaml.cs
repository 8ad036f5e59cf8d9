/*
 * Code-behind for a DataTemplate whose XAML is compiled at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoLinearScaleTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoLinearScaleTemplate()
        {
            // Applies the compiled markup, giving the template its content.
            InitializeComponent();
        }
    }
}
