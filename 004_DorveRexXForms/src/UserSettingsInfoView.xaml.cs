/*
 * A StackLayout whose children come from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization;

namespace DorveRex.XForms
{
    public partial class UserSettingsInfoView : StackLayout
    {
        public UserSettingsInfoView()
        {
            // Loads that markup; named elements stay unset until it runs.
            InitializeComponent();
        }
    }
}
