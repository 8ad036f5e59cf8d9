using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingEventItem : ViewCell
    {
        /// <summary>
        /// Defaults to Future, so the callback runs only once a different status is set; a new cell
        /// shows no status image until then.
        /// </summary>
        public static readonly BindableProperty DoneProperty = BindableProperty.Create(nameof(Done), typeof(EventDoneStatus), typeof(UpcomingEventItem), EventDoneStatus.Future, BindingMode.OneWay, null, (bindable, oldValue, newValue) => OnDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue), null, null, null);

        public EventDoneStatus Done
        {
            get { return (EventDoneStatus)GetValue(DoneProperty); }
            set { SetValue(DoneProperty, value); }
        }

        public UpcomingEventItem()
        {
            InitializeComponent();
        }

        private static void OnDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            // Returns quietly if the property is set on anything other than this cell type.
            var b = bindable as UpcomingEventItem;
            if (b == null)
                return;

            // NotDone and NotDoneWithConfirmation share the not-done icon; Future and any other value clear the
            // image, so a cell reused for another row never keeps a stale icon.
            switch (newvalue)
            {
                case EventDoneStatus.Done:
                    b.StatusImage.Source = ImageSource.FromResource($"DorveRex.XForms.Images.eventDone.png");
                    break;
                case EventDoneStatus.NotDone:
                case EventDoneStatus.NotDoneWithConfirmation:
                    b.StatusImage.Source = ImageSource.FromResource($"DorveRex.XForms.Images.eventNotDone.png");
                    break;
                case EventDoneStatus.Cancelled:
                    b.StatusImage.Source = ImageSource.FromResource($"DorveRex.XForms.Images.eventCancelled.png");
                    break;
                default:
                    b.StatusImage.Source = null;
                    break;
            }
        }
    }
}
