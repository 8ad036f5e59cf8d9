/*
 * Code-behind whose constructor loads the view's XAML-declared content into this AbsoluteLayout.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class FeedbackView : AbsoluteLayout
    {
        public FeedbackView()
        {

            this.InitializeComponent();

        }
    }
}
