/*
 * A StackLayout view whose layout comes entirely from its XAML, compiled at build time.
 */
using UsingResxLocalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;




namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailsInfoView : StackLayout
    {
        #region Constructor

        public MessageDetailsInfoView()
        {
            // Builds the children declared in the XAML; the layout stays empty until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
