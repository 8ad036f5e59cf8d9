/*
 * XAML code-behind for a page whose constructor only loads its declared interface.
 */
namespace DorveRex.XForms
{

    public partial class IOSAppPurchaseTest : NotifyContentPage
    {
        public IOSAppPurchaseTest()
        {
            InitializeComponent();
        }

    }
}
