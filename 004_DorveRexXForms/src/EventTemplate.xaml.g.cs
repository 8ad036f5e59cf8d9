namespace DorveRex.XForms {


    public partial class EventTemplate : global::Xamarin.Forms.ViewCell {

        public static readonly global::Xamarin.Forms.BindableProperty DoneProperty = global::Xamarin.Forms.BindableProperty.Create(
    "Done",
    typeof(global::DorveRex.Core.EventDoneStatus),
    typeof(global::DorveRex.XForms.EventTemplate),
    global::DorveRex.Core.EventDoneStatus.Future,
    defaultBindingMode: global::Xamarin.Forms.BindingMode.OneWay,
    propertyChanged: (bindable, oldValue, newValue) =>
        OnDoneChanged(bindable, (global::DorveRex.Core.EventDoneStatus)oldValue, (global::DorveRex.Core.EventDoneStatus)newValue));


        public global::DorveRex.Core.EventDoneStatus Done {
            get {
                return (global::DorveRex.Core.EventDoneStatus)base.GetValue(DoneProperty);
            }
            set {
                base.SetValue(DoneProperty, value);
            }
        }

        public EventTemplate() {
            InitializeComponent();
            StatusImage.Source = null;
        }

        static void OnDoneChanged(global::Xamarin.Forms.BindableObject bindable, global::DorveRex.Core.EventDoneStatus oldvalue, global::DorveRex.Core.EventDoneStatus newvalue)
        {
            var ev = bindable as EventTemplate;
            if (ev != null)
            {
                switch (newvalue)
                {
                    case global::DorveRex.Core.EventDoneStatus.Done:
                        ev.StatusImage.Source = global::Xamarin.Forms.ImageSource.FromResource("DorveRex.XForms.Images.eventDone.png");
                        break;
                    case global::DorveRex.Core.EventDoneStatus.NotDoneWithConfirmation:
                    case global::DorveRex.Core.EventDoneStatus.NotDone:
                        ev.StatusImage.Source = global::Xamarin.Forms.ImageSource.FromResource("DorveRex.XForms.Images.eventNotDone.png");
                        break;
                    case global::DorveRex.Core.EventDoneStatus.Cancelled:
                        ev.StatusImage.Source = global::Xamarin.Forms.ImageSource.FromResource("DorveRex.XForms.Images.eventCancelled.png");
                        break;
                    default:
                        ev.StatusImage.Source = null;
                        break;
                }
            }
        }
    }
}
