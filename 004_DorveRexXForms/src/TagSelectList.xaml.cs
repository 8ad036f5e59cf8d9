/*
 * A StackLayout whose child views and layout come from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class TagSelectList : StackLayout
    {
        public TagSelectList()
        {
            InitializeComponent();
        }
    }
}
