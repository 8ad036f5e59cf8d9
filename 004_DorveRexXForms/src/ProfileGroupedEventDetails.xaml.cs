using DorveRex.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileGroupedEventDetails : AbsoluteLayout
    {
        #region BINDABLE PROPERTIES

        public static BindableProperty EventDoneProperty =
             BindableProperty.Create("EventDone", typeof(EventDoneStatus), typeof(ProfileGroupedEventDetails), EventDoneStatus.Future, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
             {
                 OnEventDoneChanged(bindable, (EventDoneStatus)oldValue, (EventDoneStatus)newValue);
             });
        public EventDoneStatus EventDone { get { return (EventDoneStatus)GetValue(EventDoneProperty); } set { SetValue(EventDoneProperty, value); } }

        public static BindableProperty GroupedEventsProperty =
                BindableProperty.Create("GroupedEvents", typeof(IEnumerable<object>), typeof(ProfileGroupedEventDetails), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    OnGroupedEventsChanged(bindable, (IEnumerable<object>)oldValue, (IEnumerable<object>)newValue);
                });
        public IEnumerable<object> GroupedEvents { get { return (IEnumerable<object>)GetValue(GroupedEventsProperty); } set { SetValue(GroupedEventsProperty, value); } }

        #endregion

        public EventHandler<bool> OnVisibilityChanged;

        public ProfileGroupedEventDetails()
        {
            InitializeComponent();
            InitVies();
        }

        private void InitVies()
        {
            DescriptionLabel.PropertyChanged += DescriptionLabel_PropertyChanged;
            AbsoluteLayout.SetLayoutFlags(DescriptionSeparator, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
            // The separator is centered, 97% of the width and 2 units tall, at the top of its
            // container.
            AbsoluteLayout.SetLayoutBounds(DescriptionSeparator, new Rectangle(0.5, 0, 0.97, 2));

            DoneImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.EventInfoDone.png");
            InfoCardButton.Source = ImageSource.FromResource("DorveRex.XForms.Images.InfoCard.png");
            // Starts in the not-yet-decided state. With no items yet, Done is hidden and the
            // no-sub-events text shows.
            SetEventStatus(EventDoneStatus.Future);

            GroupedList.SizeChanged += List_SizeChanged;
            // A new binding context can change the items, so the hint is rechecked with the
            // current row height.
            GroupedList.BindingContextChanged += (sender, e) => { SetScrollHintLabelVisiblity(GroupedList.RowHeight); };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent != null)
            {
                // Visibility changes of the parent, not of this card, drive the focus setup and
                // the visibility event.
                Parent.PropertyChanged += ParentPropertyChanged;
            }
        }

        private void ParentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                // set WillShow of profilescreen buttons to false when hiding elements, so that the buttons do not drive focus away from us
                if (Parent is VisualElement parent)
                {
                    // Only on iOS, the WillShow flags follow the parent's visibility.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CloseBtn.WillShow = parent.IsVisible;
                        EditBtn.WillShow = parent.IsVisible;
                        DoneButton.WillShow = parent.IsVisible;
                    }
                    // Check if we should run on a TV device
                    if (Configuration.Current.RunsOnTVDevice)
                    {
                        if (parent.IsVisible)
                        {
                            // set focus navigation of buttons
                            SetFocusNavigation();
                        }

                        // Listeners hear about visibility changes only on TV devices.
                        OnVisibilityChanged?.Invoke(this, parent.IsVisible);
                    }
                }
            }
        }

        private void SetFocusNavigation()
        {
            // Focus links that point back to the same control keep the remote from moving off the
            // card that way. Pressing down from Done or Undo always leads to Close.
            EditBtn.NextFocusDownView = EditBtn;
            EditBtn.NextFocusLeftView = EditBtn;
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
            // Close starts with focus so that it can always be reached from the other buttons.
            CloseBtn.Focus();
        }

        /// <summary>
        /// Fills in a row height only when none is set, at 23% of the list height. A 400-high list
        /// gets rows of (int)92, and later size changes keep that first value.
        /// </summary>
        private void List_SizeChanged(object sender, EventArgs e)
        {
            // Adjust list row height if it was not set previously
            GroupedList.RowHeight = (int)((GroupedList.RowHeight <= 0) ? GroupedList.Height * 0.23 : GroupedList.RowHeight);
            SetScrollHintLabelVisiblity(GroupedList.RowHeight);
        }

        /// <summary>
        /// Shows the hint only when rows don't all fit. Example: Height 400 and rowHeight 92 give
        /// rowsCount 4.35. Six events differ by 2, so the hint shows. Five events differ by 1, and
        /// 4.35 % 4 = 0.35 is at most 0.45, so the hint also shows. The hint stays hidden if the
        /// row height is 0 or less, if ItemsSource is not an IEnumerable&lt;object&gt;, or if the
        /// list is empty. With one event and rowsCount below 1, the modulo is by 0, gives NaN and
        /// compares false, so the hint stays hidden.
        /// </summary>
        private void SetScrollHintLabelVisiblity(double rowHeight)
        {
            bool showScrollHintLabel = false;
            if (rowHeight > 0)
            {
                if (GroupedList.ItemsSource is IEnumerable<object> itemsSource)
                {
                    int eventsCount = itemsSource.Count();
                    if (eventsCount > 0)
                    {
                        // Calculate how many full rows can be displayed for the list without scrolling
                        double rowsCount = GroupedList.Height / rowHeight;

                        // Calculate if all the cards at least are at some point displayed in the list
                        // If rowsCount and eventsCount difference is more than 1, it means that the some cards will not be displayed unless the user scrolls
                        // If rowsCount and eventsCount difference is 1, then check that how much the last rows get cut-off and if it happens more than 45% (tested values), than not all cards would be displayed
                        if (((eventsCount - (int)rowsCount > 1) || ((eventsCount - (int)rowsCount == 1) && ((rowsCount % (eventsCount - 1)) <= 0.45))))
                        {
                            showScrollHintLabel = true;
                        }
                    }
                }
            }
            ScrollHintLabel.IsVisible = showScrollHintLabel;
        }

        private void DescriptionLabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                // Show or hide description separator depending on whether there is a description for the event
                DescriptionSeparator.IsVisible = !String.IsNullOrWhiteSpace(DescriptionLabel.Text);
            }

            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                // Check if we should run on a TV device
                if (Configuration.Current.RunsOnTVDevice)
                {
                    if (IsVisible)
                    {
                        // set focus navigation of buttons
                        SetFocusNavigation();
                    }

                    OnVisibilityChanged?.Invoke(this, IsVisible);
                }
            }
        }

        private static void OnEventDoneChanged(BindableObject bindable, EventDoneStatus oldvalue, EventDoneStatus newvalue)
        {
            var detailPart = bindable as ProfileGroupedEventDetails;
            detailPart?.SetEventStatus(newvalue);
        }

        private static void OnGroupedEventsChanged(BindableObject bindable, IEnumerable<object> oldvalue, IEnumerable<object> newvalue)
        {
            var detailPart = bindable as ProfileGroupedEventDetails;
            if (detailPart != null)
            {
                detailPart.GroupedList.ItemsSource = newvalue;
                // The no-sub-events text shows when the list is null or empty. Count() enumerates
                // the whole sequence.
                detailPart.SubEventsLabel.IsVisible = (newvalue == null || newvalue.Count() < 1);
                detailPart.SetEventStatus(detailPart.EventDone);
            }
        }

        private void SetEventStatus(EventDoneStatus status)
        {
            switch (status)
            {
                // boolean true
                case EventDoneStatus.Done:
                    DoneButton.IsVisible = false;
                    DoneImage.IsVisible = true;
                    UndoLink.IsVisible = true;
                    break;

                // boolean false
                case EventDoneStatus.NotDoneWithConfirmation:
                    DoneButton.IsVisible = true;
                    DoneImage.IsVisible = false;
                    UndoLink.IsVisible = false;
                    break;

                // boolean null
                default:
                    // The Done button depends on the items present right now. It is only
                    // recomputed when the status changes and when GroupedEvents changes.
                    var events = GroupedList.ItemsSource as IEnumerable<object>;
                    DoneButton.IsVisible = (events != null && events.Count() > 0);
                    // This overrides the no-sub-events label set by OnGroupedEventsChanged,
                    // keeping it the opposite of the Done button.
                    SubEventsLabel.IsVisible = !DoneButton.IsVisible;
                    DoneImage.IsVisible = false;
                    UndoLink.IsVisible = false;
                    break;
            }
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            if (item != null)
            {
                var type = item.GetType();
                // Items are looked up by the property name only, so any item type with a
                // ClickedCommand property works. Items without one are ignored.
                var property = type.GetRuntimeProperty("ClickedCommand");
                if (property != null)
                {
                    // The property value is cast to ICommand, so a ClickedCommand of another type
                    // throws here.
                    var command = (ICommand)property.GetValue(item);
                    // The tapped item itself is passed as the command parameter.
                    if (command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }
            // unselect item so that same cards can be reopened later on
            if (sender is ListView listView)
                listView.SelectedItem = null;
        }
    }
}
