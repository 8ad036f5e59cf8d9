// Stand-in for MR.Gestures: what the gesture-aware views share (command property, raising).
using System;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    static class Gesture
    {
        internal static BindableProperty CommandProperty(string name, Type owner) =>
            BindableProperty.Create(name, typeof(ICommand), owner, null);

        // Raises the event, then runs the command with the event arguments unless a handler
        // marked them handled.
        internal static void Raise<T>(View view, string name, EventHandler<T> handler, ICommand command, T e) where T : BaseGestureEventArgs
        {
            Trace.WriteLine($"{view.GetType().Name} {name} ({e.NumberOfTouches} touches)");
            handler?.Invoke(view, e);
            if (!e.Handled && command != null && command.CanExecute(e))
                command.Execute(e);
        }
    }
}
