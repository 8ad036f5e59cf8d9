using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.XForms;
using DorveRex.Core;
using MR.Gestures;

namespace DorveRex.XForms
{
    /// <summary>
    /// Quick add action view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickAddActionView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Gets or sets a value indicating whether the add carer is visible.
        /// </summary>
        /// <value>The add carer visible.</value>
        public bool AddCarerVisible
        {
            get
            {
                // The cast assumes AddCarerVisibleProperty was registered with a bool default. A
                // null default would make this unboxing throw.
                return (bool)GetValue(AddCarerVisibleProperty);
            }
            set
            {
                // Setting the value through SetValue calls OnAddCarerVisiblePropertyChanged only
                // when the value actually changes. Setting the same value again leaves the view as
                // it is.
                SetValue(AddCarerVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add photo is visible.
        /// </summary>
        /// <value>The add photo visible.</value>
        public bool AddPhotoVisible
        {
            get
            {
                return (bool)GetValue(AddPhotoVisibleProperty);
            }
            set
            {
                SetValue(AddPhotoVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add event is visible.
        /// </summary>
        /// <value>The add event visible.</value>
        public bool AddEventVisible
        {
            get
            {
                return (bool)GetValue(AddEventVisibleProperty);

            }

            set
            {
                SetValue(AddEventVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add note is visible.
        /// </summary>
        /// <value>The add note visible.</value>
        public bool AddNoteVisible
        {
            get
            {
                return (bool)GetValue(AddNoteVisibleProperty);

            }

            set
            {
                SetValue(AddNoteVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add comm log is visible.
        /// </summary>
        /// <value>The add comm log visible.</value>
        public bool AddCommLogVisible
        {
            get
            {
                return (bool)GetValue(AddCommLogVisibleProperty);

            }

            set
            {
                SetValue(AddCommLogVisibleProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DorveRex.XForms.QuickAddActionView"/> class.
        /// </summary>
        public QuickAddActionView()
        {
            // The named image elements are assigned right after this call, so it must come first
            // or those fields would still be null.
            InitializeComponent();
            // The resource names are built from the assembly's default namespace and folder path.
            // If the namespace changes or an image is moved or renamed, that image stops loading.
            EventImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddEvent.png");
            CallEventImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCallEvent.png");
            NoteImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddNote.png");
            PhotoImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddPhoto.png");
            // The carer button uses the element named UserImage.
            UserImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCarer.png");
            CommLogImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCommLog.png");
        }

        /// <summary>
        /// Changes button background on touch down.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void TouchDown(object sender, DownUpEventArgs e)
        {
            // The highlight is applied only to a single-finger press that was not cancelled.
            // Multi-touch presses leave the background unchanged.
            if (sender is Xamarin.Forms.View && !e.Cancelled && e.NumberOfTouches == 1)
            {
                (sender as Xamarin.Forms.View).BackgroundColor = Color.LightGray;
            }
        }

        /// <summary>
        /// Changes button background on touch up.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void TouchUp(object sender, DownUpEventArgs e)
        {
            // Unlike TouchDown, this does not check Cancelled, so a cancelled touch still resets
            // the background. A single-touch release always restores the default colour, even if
            // TouchDown never highlighted the view.
            if (sender is Xamarin.Forms.View && e.NumberOfTouches == 1)
            {
                (sender as Xamarin.Forms.View).BackgroundColor = FormsParams.AppDefaultBackgroundColor;
            }
        }

        /// <summary>
        /// Called when AddEventVisible changes, including when a binding or setter assigns a value.
        /// It copies the value straight onto AddEventView.IsVisible. The old value is not used.
        /// </summary>
        static void OnAddEventVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            // The callback is static, so the instance comes through bindable. If it is not a
            // QuickAddActionView, the change is ignored rather than throwing.
            var quickAddView = bindable as QuickAddActionView;
            if (quickAddView != null)
            {
                quickAddView.AddEventView.IsVisible = newValue;
            }
        }

        /// <summary>
        /// This follows the same pattern as the event callback, copying the value onto
        /// AddNoteView.IsVisible.
        /// </summary>
        static void OnAddNoteVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var quickAddView = bindable as QuickAddActionView;
            if (quickAddView != null)
            {
                quickAddView.AddNoteView.IsVisible = newValue;
            }
        }

        static void OnAddPhotoVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var quickAddView = bindable as QuickAddActionView;
            if (quickAddView != null)
            {
                quickAddView.AddPhotoView.IsVisible = newValue;
            }
        }

        /// <summary>
        /// This callback copies the value onto AddCarerView.IsVisible.
        /// </summary>
        static void OnAddCarerVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var quickAddView = bindable as QuickAddActionView;
            if (quickAddView != null)
            {
                quickAddView.AddCarerView.IsVisible = newValue;
            }
        }

        static void OnAddCommLogVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var quickAddView = bindable as QuickAddActionView;
            if (quickAddView != null)
            {
                quickAddView.AddCommLogView.IsVisible = newValue;
            }
        }
    }
}
