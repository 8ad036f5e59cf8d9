/*
 * Declares appearing, disappearing and closing events, each using plain EventArgs.
 */
using System;

namespace DorveRex.Core
{
    public interface INotifyPageStateChanged
    {
        event EventHandler Appearing;
        event EventHandler Disappearing;
        event EventHandler Closing;
    }
}
