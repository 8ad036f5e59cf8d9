/*
 * A stack layout that shows or hides an event's action controls according to whether each
 * control's command can execute against the current binding context. One routine recomputes
 * visibility after the XAML loads, whenever the binding context changes, and from a static handler
 * for done-status changes.
 */
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class EventSummaryView : StackLayout
    {
        public EventDoneStatus EventDone
        {
            get
            {
                return (EventDoneStatus)GetValue(EventDoneProperty);
            }
            set
            {
                SetValue(EventDoneProperty, value);
            }
        }
        public EventSummaryView()
        {
            InitializeComponent();
            // This must follow InitializeComponent because it reads the named controls; any
            // command not yet bound counts as unavailable, so its control starts hidden.
            SetEventStatus();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetEventStatus();
        }

        private void SetEventStatus()
        {
            var canDone = DoneButton.Command != null && DoneButton.Command.CanExecute(BindingContext);
            var canUndo = UndoLink.Command != null && UndoLink.Command.CanExecute(BindingContext);
            var canCancel = CancelEvBtn.Command != null && CancelEvBtn.Command.CanExecute(BindingContext);
            var canActivate = ActivateEvBtn.Command != null && ActivateEvBtn.Command.CanExecute(BindingContext);
            DoneButton.IsVisible = canDone;
            // The done image uses the undo condition, so it appears only when the event can be
            // undone.
            DoneImage.IsVisible = canUndo;
            UndoLink.IsVisible = canUndo;
            CancelEvBtn.IsVisible = canCancel;
            ActivateEvBtn.IsVisible = canActivate;
            // The whole status row is hidden when none of the four actions can execute.
            StatusLabelLayout.IsVisible = canDone || canUndo || canCancel || canActivate;
        }

        private static void OnEventDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            var self = bindable as EventSummaryView;
            if (self != null)
            {
                self.SetEventStatus();
            }
        }
    }
}
