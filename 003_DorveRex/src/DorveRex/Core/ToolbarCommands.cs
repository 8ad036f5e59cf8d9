using System;
using System.Windows.Input;

namespace DorveRex.Core
{
    /// <summary>
    /// The toolbar commands that list screens share: info, back from the info screen, cancel and
    /// more. The view controller sets CancelCommand and CancelInfoScreenCommand.
    /// </summary>
    public class ToolbarCommands
    {
        /// <summary>
        /// Occurs when the user asks for the info screen of this page
        /// </summary>
        public event EventHandler InfoScreen;

        /// <summary>
        /// Occurs when the user opens the toolbar's more menu
        /// </summary>
        public event EventHandler ToolbarMoreSelected;

        public ICommand InfoCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand CancelInfoScreenCommand { get; set; }
        public ICommand MoreToolbarCommand { get; set; }

        public ToolbarCommands()
        {
            InfoCommand = new Cyvimex.Command(p => ShowInfoScreen());
            MoreToolbarCommand = new Cyvimex.Command(p => ToolbarMoreSelected?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Overrides set their page title first, then call this to raise InfoScreen.
        /// </summary>
        protected virtual void ShowInfoScreen()
        {
            InfoScreen?.Invoke(this, EventArgs.Empty);
        }
    }
}
