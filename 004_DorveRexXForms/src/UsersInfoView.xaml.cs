/*
 * Scrollable view whose content is loaded from its XAML markup when constructed.
 */
using UsingResxLocalization;
using Xamarin.Forms;
using DorveRex.XForms;


namespace DorveRex.XForms
{
    public partial class UsersInfoView : ScrollView
    {

        public UsersInfoView()
        {
            // Child elements declared in the markup exist only after this call returns.
            InitializeComponent();
        }
    }
}
