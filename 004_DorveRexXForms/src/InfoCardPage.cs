/*
 * A page titled by the binding context's Title whose whole content is an InfoCardView sharing that
 * binding context.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Page showing one info card.
    /// </summary>
    public class InfoCardPage : NotifyContentPage
    {
        public InfoCardPage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "Title");
            Content = new InfoCardView();
        }
    }
}
