/*
 * Shows an event's details in an AbsoluteLayout and shows or hides its action controls according
 * to what their bound commands report. Whenever EventDone or the binding context changes,
 * SetEventStatus calls each command's CanExecute with the current BindingContext and sets the
 * matching control's visibility from the result. Text changes on the description and assist labels
 * toggle their separators, while IncludeLocation hides both separators and moves the location
 * label. Once a parent is set, changes to the parent's IsVisible set the buttons' WillShow flags
 * on iOS, and on TV devices they also set up focus navigation and raise OnVisibilityChanged.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEventDetails : AbsoluteLayout
    {
        //### Public
        public EventHandler<bool> OnVisibilityChanged;

        //### Bindable Properties

        public static BindableProperty EventDoneProperty = BindableProperty.Create(
            "EventDone",
            typeof(EventDoneStatus),
            typeof(ProfileEventDetails),
            EventDoneStatus.NotDone,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Bindable property callbacks are static, so the instance is recovered inside
                // OnEventDoneChanged.
                OnEventDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue);
            });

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

        public static BindableProperty IncludeLocationProperty = BindableProperty.Create(
            "IncludeLocation",
            typeof(bool),
            typeof(ProfileEventDetails),
            false,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnIncludeLocationChanged(bindable, (bool)oldValue, (bool)newValue);
            });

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




        //### construction

        public ProfileEventDetails()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it uses the named XAML elements, which are
            // not created before that call.
            InitVies();
        }

        private void InitVies()
        {
            DescriptionLabel.PropertyChanged += DescriptionLabel_PropertyChanged;
            AssistLabel.PropertyChanged += AssistLabel_PropertyChanged;

            // Position and width are proportional while the height stays an absolute 2 units, so
            // each separator is a thin line spanning 96% of the width, centred horizontally at
            // vertical proportion 0.565.
            AbsoluteLayout.SetLayoutFlags(DescriptionSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(DescriptionSeparator, new Rectangle(0.5, 0.565f, 0.96f, 2));
            AbsoluteLayout.SetLayoutFlags(AssistSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			// Same shape as the description separator but lower down, at vertical proportion
			// 0.775.
			AbsoluteLayout.SetLayoutBounds(AssistSeparator, new Rectangle(0.5, 0.775f, 0.96f, 2));

            // IncludeLocation still holds its default of false here, so this call changes nothing
            // until the property is set to true.
            SetupLocationLabel();

            DoneImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.EventInfoDone.png");

            InfoCardButton.Source = ImageSource.FromResource("DorveRex.XForms.Images.InfoCard.png");

            // No commands are bound during construction, so a null Command makes its control
            // hidden until the binding context arrives.
            SetEventStatus();
        }

        void SetupLocationLabel()
        {
            if (IncludeLocation)
            {
                // Inside this branch IncludeLocation is true, so both comparisons yield false and
                // both separators are hidden.
                DescriptionSeparator.IsVisible = IncludeLocation == false;
				AssistSeparator.IsVisible = IncludeLocation == false;

				AbsoluteLayout.SetLayoutBounds(LocationLabel,
					new Rectangle(0.25, 0.71, 0.95, 0.2));
			}
        }

        private void ParentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                // The pattern match skips parents that are not visual elements, which have no
                // IsVisible to read.
                if (Parent is VisualElement parentElement)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CloseBtn.WillShow = parentElement.IsVisible;
                        SignBtn.WillShow = parentElement.IsVisible;
                        EditBtn.WillShow = parentElement.IsVisible;
                        DoneButton.WillShow = parentElement.IsVisible;
                        CancelEvBtn.WillShow = parentElement.IsVisible;
                        ActivateEvBtn.WillShow = parentElement.IsVisible;
                    }

                    // Focus wiring and the visibility event are needed only when running on a TV
                    // device.
                    if(Core.Configuration.Current.RunsOnTVDevice)
                    {
                        if (parentElement.IsVisible)
                        {
                            // Wired only when becoming visible, because SetFocusNavigation ends by
                            // moving focus to CloseBtn.
                            SetFocusNavigation();
                        }

                        // Raised for both showing and hiding, with the parent's current visibility
                        // as the argument.
                        OnVisibilityChanged?.Invoke(this, parentElement.IsVisible);
                    }
                }
            }
        }

        protected override void OnParentSet()
        {
            // The handler attached after this call is what lets the parent's visibility drive
            // ParentPropertyChanged.
            base.OnParentSet();

            ((BindableObject)Parent).PropertyChanged += ParentPropertyChanged;
        }

        void SetFocusNavigation()
        {
            // Up from a bottom button leads to UndoLink when it is shown and to DoneButton
            // otherwise. Pointing a direction at the view itself keeps focus where it is.
            EditBtn.NextFocusUpView = UndoLink.IsVisible == false ? (View)DoneButton : UndoLink;
            EditBtn.NextFocusDownView = EditBtn;
            EditBtn.NextFocusLeftView = EditBtn;

            CloseBtn.NextFocusUpView = UndoLink.IsVisible == false ? (View)DoneButton : UndoLink;
            CloseBtn.NextFocusRightView = CloseBtn;
            CloseBtn.NextFocusDownView = CloseBtn;

            SignBtn.NextFocusUpView = UndoLink.IsVisible == false ? (View)DoneButton : UndoLink;
            SignBtn.NextFocusDownView = SignBtn;

            // DoneButton and UndoLink keep focus in every direction except down, which goes to
            // CloseBtn.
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

        private void AssistLabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                // Whitespace-only text counts as empty, so the separator stays hidden.
                if (!string.IsNullOrWhiteSpace(AssistLabel.Text))
                {
                    AssistSeparator.IsVisible = true;
                }
                else
                {
                    AssistSeparator.IsVisible = false;
                }
                // Makes all of the scroll view's bounds proportional.
                AbsoluteLayout.SetLayoutFlags(DescriptionScrollView, AbsoluteLayoutFlags.All);
            }
        }

        private void DescriptionLabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                // Uses the same rule as the assist separator: the separator is shown only for
                // non-blank text.
                DescriptionSeparator.IsVisible = !string.IsNullOrWhiteSpace(DescriptionLabel.Text);
            }
        }

        private static void OnEventDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            // The "as" cast with a null check ignores any other bindable object the callback might
            // receive.
            ProfileEventDetails item = bindable as ProfileEventDetails;
            if (item != null)
            {
                item.SetEventStatus();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // CanExecute results depend on the BindingContext, so visibility is recomputed
            // whenever it changes.
            SetEventStatus();
        }

        private void SetEventStatus()
        {
            // A null command counts as not executable. For example, if Done can execute and Undo
            // cannot, DoneButton is shown and DoneImage and UndoLink are hidden.
            var doneCanExecute = DoneButton.Command != null && DoneButton.Command.CanExecute(BindingContext);
            var notDoneCanExecute = UndoLink.TappedCommand != null && UndoLink.TappedCommand.CanExecute(BindingContext);
            var cancelEvCanExecute = CancelEvBtn.Command != null && CancelEvBtn.Command.CanExecute(BindingContext);
            var activateEvCanExecute = ActivateEvBtn.Command != null && ActivateEvBtn.Command.CanExecute(BindingContext);

            DoneButton.IsVisible = doneCanExecute == true;
            // The done image follows the undo command, not the done command, so it appears
            // together with the undo link.
            DoneImage.IsVisible = notDoneCanExecute == true;
            UndoLink.IsVisible = notDoneCanExecute == true;
            CancelEvBtn.IsVisible = cancelEvCanExecute == true;
            ActivateEvBtn.IsVisible = activateEvCanExecute == true;
        }


        private static void OnIncludeLocationChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            ProfileEventDetails item = bindable as ProfileEventDetails;
            if (item != null)
            {
                // Re-applies the location layout on the instance whose IncludeLocation property
                // changed.
                item.SetupLocationLabel();
            }
        }
    }
}
