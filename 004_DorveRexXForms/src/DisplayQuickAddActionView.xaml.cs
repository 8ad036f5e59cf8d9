/*
 * Shows a quick-add panel with one of three option sets, chosen by ViewType: a main menu of things
 * to add, a choice between two carer access levels, or a choice of camera or gallery for a photo.
 * Every bindable property change leads to UpdateLayout, which rewrites the title and the
 * visibility of each option layout. The constructor runs it once so the panel starts in a
 * consistent state. Once attached to a parent, the view follows the parent's IsVisible: on iOS it
 * passes that visibility to each button's WillShow, and on TV devices it sets up remote-control
 * focus paths and reports the change through OnVisibilityChanged.
 */
using System;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace DorveRex.XForms
{
    public partial class DisplayQuickAddActionView : ContentView
    {
        /// <summary>
        /// Raised with the parent's new visibility, but only when Configuration reports a TV
        /// device; on other platforms this code never invokes it. Because it is a public field
        /// rather than an event, callers assign or combine handlers on it directly.
        /// </summary>
        public EventHandler<bool> OnVisibilityChanged;

        /// <summary>
        /// Selects which option set UpdateLayout shows; changes reach OnViewTypeChanged, which
        /// rebuilds the layout only when the value actually differs.
        /// </summary>
        public DisplayQuickAddViewType ViewType
        {
            get { return (DisplayQuickAddViewType)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public bool CommLogEnabled
        {
            get { return (bool)GetValue(CommLogEnabledProperty); }
            set { SetValue(CommLogEnabledProperty, value); }
        }

        public bool PhotoEnabled
        {
            get { return (bool)GetValue(PhotoEnabledProperty); }
            set { SetValue(PhotoEnabledProperty, value); }
        }

        public bool IncludeUsers
        {
            get { return (bool)GetValue(IncludeUsersProperty); }
            set { SetValue(IncludeUsersProperty, value); }
        }

        public DisplayQuickAddActionView()
        {
            InitializeComponent();

            // Images are loaded as embedded resources by their full resource names, so renaming or
            // moving an image file requires changing the matching string here; the three carer
            // images share one resource.
            AddEventImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddEvent.png");
            AddNoteImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddNote.png");
            AddPhotoImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddPhoto.png");
            AddCarerImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCarer.png");
            QuickAddImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonQuickAdd.png");
            AddCommLogImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCommLog.png");
            AddCarerViewOnlyAccessImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCarer.png");
            AddCarerFullAccessImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCarer.png");
            AddFromCameraImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddCameraPhoto.png");
            AddFromGalleryImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.QuickActionAddGalleryPhoto.png");

            // Runs after every image is set and with whatever property values are current at
            // construction, so the visible options match ViewType before any binding changes it.
            UpdateLayout();
        }

        /// <summary>
        /// Subscribes to the new parent's property changes so the panel can follow the parent being
        /// shown or hidden; nothing is subscribed when the view is detached and Parent becomes
        /// null.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                Parent.PropertyChanged += ParentPropertyChanged;
            }
        }

        private void ParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes matter here; every other parent property notification is
            // ignored, and so is a parent that is not a VisualElement.
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                var visualElement = Parent as VisualElement;
                if (visualElement != null)
                {
                    // On iOS each button's WillShow mirrors the parent's visibility; for example,
                    // the parent turning visible sets WillShow to true on all ten buttons at once.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        CloseBtn.WillShow = visualElement.IsVisible;

                        AddEventBtn.WillShow = visualElement.IsVisible;
                        AddMessageBtn.WillShow = visualElement.IsVisible;
                        AddPhotoBtn.WillShow = visualElement.IsVisible;
                        AddCarerBtn.WillShow = visualElement.IsVisible;
                        AddCommLogBtn.WillShow = visualElement.IsVisible;
                        
                        AddViewOnlyAccessCarerBtn.WillShow = visualElement.IsVisible;
                        AddFullAccessCarerBtn.WillShow = visualElement.IsVisible;

                        AddFromCameraBtn.WillShow = visualElement.IsVisible;
                        AddFromGalleryBtn.WillShow = visualElement.IsVisible;
                    }
                    
                    // Focus setup runs only when the parent becomes visible, so CloseBtn takes
                    // focus each time the panel opens, while the event fires for both showing and
                    // hiding.
                    if (Core.Configuration.Current.RunsOnTVDevice)
                    {
                        if (visualElement.IsVisible)
                        {
                            SetFocusNavigation();
                        }
                        OnVisibilityChanged?.Invoke(this, visualElement.IsVisible);
                    }
                }
            }
        }

        /// <summary>
        /// Gives remote-control navigation a fixed shape: CloseBtn receives focus first, moving up
        /// from most options leads back to CloseBtn, and a direction pointed at a button itself
        /// keeps that button as the target in that direction. Buttons hidden by the current
        /// ViewType are wired too, because this runs the same way whatever options are visible.
        /// </summary>
        private void SetFocusNavigation()
        {
            CloseBtn.Focus();

            AddEventBtn.NextFocusUpView = CloseBtn;
            AddEventBtn.NextFocusDownView = AddEventBtn;
            AddEventBtn.NextFocusLeftView = AddEventBtn;

            AddMessageBtn.NextFocusUpView = CloseBtn;
            AddMessageBtn.NextFocusDownView = AddMessageBtn;

            AddPhotoBtn.NextFocusUpView = CloseBtn;
            AddPhotoBtn.NextFocusDownView = AddPhotoBtn;

            AddFromCameraBtn.NextFocusUpView = CloseBtn;
            AddFromCameraBtn.NextFocusLeftView = AddFromCameraBtn;
            AddFromCameraBtn.NextFocusRightView = AddFromCameraBtn;

            AddFromGalleryBtn.NextFocusDownView = AddFromGalleryBtn;
            AddFromGalleryBtn.NextFocusLeftView = AddFromGalleryBtn;
            AddFromCameraBtn.NextFocusRightView = AddFromGalleryBtn;

            AddCarerBtn.NextFocusUpView = CloseBtn;
            AddCarerBtn.NextFocusDownView = AddCarerBtn;
            AddCarerBtn.NextFocusRightView = AddCarerBtn;

            AddCommLogBtn.NextFocusUpView = CloseBtn;
            AddCommLogBtn.NextFocusDownView = AddCommLogBtn;
            AddCommLogBtn.NextFocusRightView = AddCommLogBtn;

            AddFullAccessCarerBtn.NextFocusUpView = CloseBtn;
            AddFullAccessCarerBtn.NextFocusLeftView = AddFullAccessCarerBtn;
            AddFullAccessCarerBtn.NextFocusRightView = AddFullAccessCarerBtn;

            AddViewOnlyAccessCarerBtn.NextFocusDownView = AddViewOnlyAccessCarerBtn;
            AddViewOnlyAccessCarerBtn.NextFocusLeftView = AddViewOnlyAccessCarerBtn;
            AddViewOnlyAccessCarerBtn.NextFocusRightView = AddViewOnlyAccessCarerBtn;
        }

        /// <summary>
        /// Static change callback for ViewType; the cast guards against the property being set on a
        /// different BindableObject, and equal old and new values skip the rebuild.
        /// </summary>
        private static void OnViewTypeChanged(BindableObject bindable, DisplayQuickAddViewType oldValue, DisplayQuickAddViewType newValue)
        {
            var control = bindable as DisplayQuickAddActionView;
            if (control != null && oldValue != newValue)
            {
                control.UpdateLayout();
            }
        }

        private static void OnCommLogEnabledChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var control = bindable as DisplayQuickAddActionView;
            if (control != null && oldValue != newValue)
            {
                control.UpdateLayout();
            }
        }

        private static void OnPhotoEnabledChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var control = bindable as DisplayQuickAddActionView;
            if (control != null && oldValue != newValue)
            {
                control.UpdateLayout();
            }
        }

        /// <summary>
        /// Rebuilds whenever it is called, without comparing the old and new values. UpdateLayout
        /// only assigns properties, so repeating it gives the same result.
        /// </summary>
        private static void OnIncludeUsersChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var control = bindable as DisplayQuickAddActionView;
            if (control != null)
            {
                control.UpdateLayout();
            }
        }

        /// <summary>
        /// Sets all nine option layouts explicitly in each case, so switching between view types
        /// never leaves options from the previous set showing. A ViewType value not named in the
        /// switch leaves the title and visibility as they were.
        /// </summary>
        private void UpdateLayout()
        {
            switch (ViewType)
            {
                // In the main menu, event and note are always offered. For example, PhotoEnabled
                // true with IncludeUsers and CommLogEnabled false shows three options: event, note
                // and photo.
                case DisplayQuickAddViewType.SelectOption:
                    TitleLabel.Text = AppResourcesDisplay.WhatWouldYouLike;
                    AddEventLayout.IsVisible = true;
                    AddNoteLayout.IsVisible = true;
                    // PhotoEnabled, IncludeUsers and CommLogEnabled are read only in the
                    // SelectOption case, so they affect the visible options only while ViewType is
                    // SelectOption.
                    AddPhotoLayout.IsVisible = PhotoEnabled;
                    AddCarerLayout.IsVisible = IncludeUsers;
                    AddCommLogLayout.IsVisible = CommLogEnabled;
                    AddFullAccessCarerLayout.IsVisible = false;
                    AddViewOnlyAccessCarerLayout.IsVisible = false;
                    AddFromCameraLayout.IsVisible = false;
                    AddFromGalleryLayout.IsVisible = false;
                    break;
                // AddCarer and AddCarerWithVideoEnabled share one layout: only the two access-level
                // choices are shown, under the carer title.
                case DisplayQuickAddViewType.AddCarer:
                case DisplayQuickAddViewType.AddCarerWithVideoEnabled:
                    TitleLabel.Text = AppResourcesDisplay.WhatKindCarer;
                    AddEventLayout.IsVisible = false;
                    AddNoteLayout.IsVisible = false;
                    AddPhotoLayout.IsVisible = false;
                    AddCarerLayout.IsVisible = false;
                    AddCommLogLayout.IsVisible = false;
                    AddFullAccessCarerLayout.IsVisible = true;
                    AddViewOnlyAccessCarerLayout.IsVisible = true;
                    AddFromCameraLayout.IsVisible = false;
                    AddFromGalleryLayout.IsVisible = false;
                    break;
                // The photo step hides the main menu's own photo option and shows only the camera
                // and gallery sources.
                case DisplayQuickAddViewType.AddPhoto:
                    TitleLabel.Text = AppResourcesDisplay.AddPhoto;
                    AddEventLayout.IsVisible = false;
                    AddNoteLayout.IsVisible = false;
                    AddPhotoLayout.IsVisible = false;
                    AddCarerLayout.IsVisible = false;
                    AddCommLogLayout.IsVisible = false;
                    AddFullAccessCarerLayout.IsVisible = false;
                    AddViewOnlyAccessCarerLayout.IsVisible = false;
                    AddFromCameraLayout.IsVisible = true;
                    AddFromGalleryLayout.IsVisible = true;
                    break;
            }
        }
    }
}
