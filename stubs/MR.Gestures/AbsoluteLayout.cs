// Stand-in for MR.Gestures.AbsoluteLayout: Xamarin.Forms.AbsoluteLayout with touch and tap events; a host or test
// delivers gestures with OnDown, OnUp and OnTapped.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
    {
        public static readonly BindableProperty TappedCommandProperty = Gesture.CommandProperty(nameof(TappedCommand), typeof(AbsoluteLayout));

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public event EventHandler<DownUpEventArgs> Down;
        public event EventHandler<DownUpEventArgs> Up;
        public event EventHandler<TapEventArgs> Tapped;

        /// <summary>
        /// Down and Up run no command in this stub, while MR.Gestures also offers DownCommand and
        /// UpCommand for them.
        /// </summary>
        public void OnDown(DownUpEventArgs e) => Gesture.Raise(this, nameof(Down), Down, null, e);
        public void OnUp(DownUpEventArgs e) => Gesture.Raise(this, nameof(Up), Up, null, e);
        public void OnTapped(TapEventArgs e) => Gesture.Raise(this, nameof(Tapped), Tapped, TappedCommand, e);
    }
}
