/*
 * Adapts two delegates to ICommand: Execute calls the action, CanExecute calls the optional
 * predicate, and CanActionInvalid raises CanExecuteChanged so bound controls query CanExecute
 * again.
 */
namespace Cyvimex
{
    using System;
    using System.Windows.Input;

    public class Command: ICommand
    {
        public event EventHandler CanExecuteChanged;

        Action<object> action;

        Func<object, bool> canAction;

        public Command(Action<object> action)
        {
            this.action = action;
        }

        public Command(Action<object> action, Func<object, bool > canAction)
        {
            this.action = action;
            
            this.canAction = canAction;
        }        
        
        public bool CanExecute(object parameter)
        {
            // Without a predicate, the command can always execute.
            var r = canAction == null || canAction(parameter);

            return r;
        }

        public void CanActionInvalid()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            // The action runs without consulting CanExecute.
            action(parameter);
        }
    }
}
