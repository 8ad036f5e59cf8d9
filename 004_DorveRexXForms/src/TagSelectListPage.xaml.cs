/*
 * Code-behind for a compiled XAML content page; the constructor only loads its markup-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagSelectListPage : ContentPage
    {
        public TagSelectListPage()
        {
            InitializeComponent();
        }
    }
}
