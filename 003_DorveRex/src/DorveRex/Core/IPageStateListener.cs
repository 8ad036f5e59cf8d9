/*
 * Both methods match the EventHandler signature, so they can be attached directly to page events.
 */
using System;
namespace DorveRex.Core
{
    public interface IPageStateListener
    {
        void PageAppearing(object sender, EventArgs e);
        void PageDisappearing(object sender, EventArgs e);
    }
}
