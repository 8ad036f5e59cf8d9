/*
 * Builds the page from its XAML and exposes the page's built-in appearing and disappearing events
 * through the INotifyPageStateChanged interface.
 */
using System;
using DorveRex.XForms;
using Xamarin.Forms;

namespace DorveRex {

    public partial class SetPINPage : ContentPage, DorveRex.Core.INotifyPageStateChanged {

        public SetPINPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Adds and removes handlers directly on the base ContentPage event, so anything subscribed
        /// through the interface runs when the page appears.
        /// </summary>
        event EventHandler DorveRex.Core.INotifyPageStateChanged.Appearing {
            add { base.Appearing += value; }
            remove { base.Appearing -= value; }
        }

        /// <summary>
        /// Forwards the same way to the base Disappearing event.
        /// </summary>
        event EventHandler DorveRex.Core.INotifyPageStateChanged.Disappearing {
            add { base.Disappearing += value; }
            remove { base.Disappearing -= value; }
        }

        public event EventHandler Closing;
    }
}
