using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DorveRex.XForms
{
    /// <summary>
    /// Checked, DefaultText and the change event are inherited members.
    /// </summary>
    public class CheckBoxView :
            BasePresentationalContentView<bool>, ITextContent
    {
    }
}
