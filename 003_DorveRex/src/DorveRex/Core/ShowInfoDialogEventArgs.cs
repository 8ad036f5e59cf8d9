/*
 * Carries a dialog's title, message, button texts and the action to run on OK.
 */
using System;

namespace DorveRex.Core
{
    public class ShowInfoDialogEventArgs : EventArgs
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkBtnText { get; set; }

        public string CancelText { get; set; }

        public Action OkAction { get; set; }
    }
}
