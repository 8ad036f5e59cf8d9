/*
 * Backs a popup panel with the details of an upcoming event, with four two-way bindable properties
 * whose change callbacks push values into the XAML-defined labels and buttons. SetEventStatus sets
 * which buttons and links are visible, based on whether each control's command can execute against
 * the current BindingContext. SetEventStatus runs at construction, on every binding-context change
 * and whenever EventDone changes. Label font sizes depend on a tablet flag read once in the
 * constructor. Once attached to a parent, the panel watches the parent's IsVisible to update the
 * iOS buttons and, on TV devices, to set up focus navigation and raise OnVisibilityChanged.
 */
using System;
using DorveRex.Core;
using System.ComponentModel;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;
using static DorveRex.Core.Configuration;

namespace DorveRex.XForms
{
    public partial class UpcomingEventPopupDetails : AbsoluteLayout
    {
        /// <summary>
        /// Raised only on TV devices, carrying the parent's new IsVisible value, each time the
        /// parent's visibility property changes.
        /// </summary>
        public EventHandler<bool> OnVisibilityChanged;
        /// <summary>
        /// Captured once in the constructor; it picks the font sizes and decides whether size
        /// changes are watched at all.
        /// </summary>
        private readonly bool isTablet;

        #region BindableProperties

        #region EventDone

        /// <summary>
        /// Changing the status re-runs SetEventStatus, so the done, undo, cancel and activate
        /// controls follow their commands' current state.
        /// </summary>
        public static BindableProperty EventDoneProperty = BindableProperty.Create("EventDone", typeof(EventDoneStatus), typeof(UpcomingEventPopupDetails), EventDoneStatus.NotDone, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnEventDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue));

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

        #endregion

        #region IncludeLocation

        /// <summary>
        /// Its change callback re-applies the label font sizes and does not touch the location
        /// label's text.
        /// </summary>
        public static BindableProperty IncludeLocationProperty = BindableProperty.Create("IncludeLocation", typeof(bool), typeof(UpcomingEventPopupDetails), false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnIncludeLocationChanged(bindable, (bool)oldValue, (bool)newValue));

        public bool IncludeLocation
        {
            get
            {
                return (bool)GetValue(IncludeLocationProperty);
            }
            set
            {
                SetValue(IncludeLocationProperty, value);
            }
        }

        #endregion

        #region AssignedProfiles

        /// <summary>
        /// A non-blank value is shown after the localized residents caption; null or whitespace
        /// clears the label text.
        /// </summary>
        public static BindableProperty AssignedProfilesProperty = BindableProperty.Create("AssignedProfiles", typeof(string), typeof(UpcomingEventPopupDetails), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnAssignedProfilesChanged(bindable, (string)oldValue, (string)newValue));

        public string AssignedProfiles
        {
            get
            {
                return (string)GetValue(AssignedProfilesProperty);
            }
            set
            {
                SetValue(AssignedProfilesProperty, value);
            }
        }

        #endregion

        #region SpecialAssistanceProfiles

        /// <summary>
        /// Same rule as AssignedProfiles, but with the special-assistance caption and label.
        /// </summary>
        public static BindableProperty SpecialAssistanceProfilesProperty = BindableProperty.Create("SpecialAssistanceProfiles", typeof(string), typeof(UpcomingEventPopupDetails), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnSpecialAssistanceProfilesChanged(bindable, (string)oldValue, (string)newValue));

        public string SpecialAssistanceProfiles
        {
            get
            {
                return (string)GetValue(SpecialAssistanceProfilesProperty);
            }
            set
            {
                SetValue(SpecialAssistanceProfilesProperty, value);
            }
        }

        #endregion

        #endregion

        public UpcomingEventPopupDetails()
        {
            InitializeComponent();

            // Must be read before InitVies, which branches on it.
            isTablet = DeviceDisplay.GlobalInstance.isTablet();

            InitVies();
        }

        /// <summary>
        /// Subscribed on phones only; a zero width or height, as before the first layout, is
        /// ignored.
        /// </summary>
        private void UpcomingEventPopupDetails_SizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                LayoutLabels();
            }
        }

        void InitVies()
        {
            DescriptionLabel.PropertyChanged += DescriptionLabel_PropertyChanged;

            // Tablets skip the size listener, so their font sizes are set only by later property
            // callbacks.
            if (!isTablet)
            {
                SizeChanged += UpcomingEventPopupDetails_SizeChanged;

                LayoutLabels(); // set label font sizes
            }

            DoneImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.EventInfoDone.png");
            InfoCardButton.Source = ImageSource.FromResource("DorveRex.XForms.Images.InfoCard.png");

            // Sets the initial control visibility; any control whose command is still null stays
            // hidden.
            SetEventStatus();
        }

        /// <summary>
        /// Tablets get 20 and phones 26 for all four labels; the values do not depend on the
        /// current width or height.
        /// </summary>
        void LayoutLabels()
        {
            LocationLabel.FontNormalizedSize = isTablet ? 20 : 26;
            DescriptionLabel.FontNormalizedSize = isTablet ? 20 : 26;
            ProfilesLabel.FontNormalizedSize = isTablet ? 20 : 26;
            SpecialAssistanceProfilesLabel.FontNormalizedSize = isTablet ? 20 : 26;
        }
        
        /// <summary>
        /// Reacts only to IsVisible changes, and only when the parent is a VisualElement whose
        /// visibility can be read.
        /// </summary>
        private void ParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                if (Parent is VisualElement v)
                {
                    // On iOS the close and done buttons are told whether the popup is about to
                    // show.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CloseBtn.WillShow = v.IsVisible;
                        DoneButton.WillShow = v.IsVisible;
                    }
                    
                    if (Configuration.Current.RunsOnTVDevice)
                    {
                        // Focus is set up only on showing, so CloseBtn takes focus each time the
                        // popup appears.
                        if (v.IsVisible)
                        {
                            SetFocusNavigation();
                        }

                        OnVisibilityChanged?.Invoke(this, v.IsVisible);
                    }
                }
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Subscribes to the new parent's changes; a null parent adds no handler.
            if (Parent != null)
                Parent.PropertyChanged += ParentPropertyChanged;
        }

        /// <summary>
        /// Keeps focus inside the popup: the other controls point their sideways directions at
        /// themselves and down at CloseBtn. Example: with UndoLink visible, pressing up from
        /// CloseBtn goes to UndoLink; otherwise it goes to DoneButton.
        /// </summary>
        void SetFocusNavigation() 
        {
            CloseBtn.NextFocusUpView = UndoLink.IsVisible ? UndoLink : (View)DoneButton;

            CloseBtn.NextFocusRightView = CloseBtn;
            CloseBtn.NextFocusDownView = CloseBtn;

            DoneButton.NextFocusUpView = DoneButton;
            DoneButton.NextFocusDownView = CloseBtn;
            DoneButton.NextFocusLeftView = DoneButton;
            DoneButton.NextFocusRightView = DoneButton;

            UndoLink.NextFocusUpView = UndoLink;
            UndoLink.NextFocusDownView = CloseBtn;
            UndoLink.NextFocusLeftView = UndoLink;
            UndoLink.NextFocusRightView = UndoLink;

            CloseBtn.Focus();
        }

        void AssistLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
            }
        }

        void DescriptionLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
            }
        }

        /// <summary>
        /// Shared static callback for EventDone; it recomputes visibility on the changed instance
        /// and ignores both status values.
        /// </summary>
        static void OnEventDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            if (bindable is UpcomingEventPopupDetails layout)
            {
                layout.SetEventStatus();
            }
        }

        /// <summary>
        /// Commands evaluate CanExecute against the BindingContext, so a new context can change
        /// which controls show.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            SetEventStatus();
        }

        /// <summary>
        /// Each control shows only when its command exists and CanExecute returns true for the
        /// BindingContext; a null command hides it.
        /// </summary>
        void SetEventStatus()
        {
            var doneEnabled = DoneButton.Command != null && DoneButton.Command.CanExecute(BindingContext);
            var undoEnabled = UndoLink.TappedCommand != null && UndoLink.TappedCommand.CanExecute(BindingContext);
            var cancelEnabled = CancelEvBtn.Command != null && CancelEvBtn.Command.CanExecute(BindingContext);
            var activateEnabled = ActivateEvBtn.Command != null && ActivateEvBtn.Command.CanExecute(BindingContext);

            DoneButton.IsVisible = doneEnabled; 
            // The done image uses the undo command's state, so it shows exactly when UndoLink
            // does.
            DoneImage.IsVisible = undoEnabled;
            UndoLink.IsVisible = undoEnabled;

            CancelEvBtn.IsVisible = cancelEnabled;
            ActivateEvBtn.IsVisible = activateEnabled;
        }

        static void OnIncludeLocationChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is UpcomingEventPopupDetails layout)
            {
                layout.LayoutLabels();
            }
        }

        static void OnAssignedProfilesChanged(BindableObject bindable, string oldValue, string newValue)
        {
            if (bindable is UpcomingEventPopupDetails layout)
            {
                // Example: "A, B" becomes the residents caption, then ": ", then "A, B".
                layout.ProfilesLabel.Text = !string.IsNullOrWhiteSpace(newValue) ? AppResources.Residents + ": " + newValue : null;
            }
        }

        static void OnSpecialAssistanceProfilesChanged(BindableObject bindable, string oldValue, string newValue)
        {
            if (bindable is UpcomingEventPopupDetails layout)
            {
                layout.SpecialAssistanceProfilesLabel.Text = !string.IsNullOrWhiteSpace(newValue) ? AppResources.SpecialAssistanceNeededFor + ": " + newValue : null;
            }
        }
    }
}
