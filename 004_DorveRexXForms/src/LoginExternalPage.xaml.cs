/*
 * A XAML-compiled page, derived from NotifyContentPage, whose constructor only loads its markup.
 */
using Cyvimex.Common.VideoRendererCustom;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LoginExternalPage : NotifyContentPage
  {
    public LoginExternalPage()
    {
      // Builds the controls declared in the XAML; skipping it leaves the page empty.
      InitializeComponent();
    }
  }
}
