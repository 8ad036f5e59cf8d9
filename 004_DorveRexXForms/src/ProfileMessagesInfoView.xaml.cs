/*
 * A StackLayout whose children come from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;



namespace DorveRex.XForms
{
	public partial class ProfileMessagesInfoView : StackLayout
	{
        public ProfileMessagesInfoView()
        {
            // Must run first, before named children are touched.
            InitializeComponent();
        }   
    
    }
}
