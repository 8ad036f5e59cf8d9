/*
 * Code-behind page whose layout is declared in its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MessagesListPageCompact : NotifyContentPage
    {
        public MessagesListPageCompact()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
