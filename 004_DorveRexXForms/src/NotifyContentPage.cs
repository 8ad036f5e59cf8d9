using System;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Content page that tells its controller when it appears, disappears and is closed; closed
    /// means taken off the navigation stack, when its parent is cleared.
    /// </summary>
    public class NotifyContentPage : ContentPage, INotifyPageStateChanged, ILogoutableScreen
    {
        public event EventHandler Closing;

        public Action LogoutAction { protected get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                Closing?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
