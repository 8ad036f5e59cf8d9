/*
 * Keeps at most one module button marked selected: each UserModuleButton's Clicked goes to
 * SetSelected, which marks the sender and unmarks the rest, and ClearButtonSelection reuses it
 * with a null sender. OrderGridData shifts the settings and basic-info buttons by one column
 * depending on IncludeUsers, at construction and from OnIncludeUsersChanged. Touch handlers shade
 * the touched view and dim the quick-add image and test label until release. On TV devices, focus
 * moves to the calendar button whenever the parent becomes visible.
 */
using System;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Modules
    {
        public Modules()
        {
            InitializeComponent();
            
            // Runs after InitializeComponent, since the buttons exist only once the XAML is
            // loaded.
            foreach (var child in ButtonGrid.Children)
            {
                if (child is UserModuleButton button)
                {
                    button.Clicked += SetSelected;
                }
            }

            if (DorveRex.Core.Configuration.Current.Live)
            {
                TestLabel.IsVisible = false;
            }

            QuickAddImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonQuickAdd.png");

            OrderGridData();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Each call with a View parent adds another handler, which reacts only when IsVisible
            // becomes true.
            if (DorveRex.Core.Configuration.Current.RunsOnTVDevice && Parent is View parent)
            {
                parent.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName && parent.IsVisible)
                        SetDefaultFocus();
                };
            }
        }

        public void ClearButtonSelection()
        {
            SetSelected(null, EventArgs.Empty);
        }

        public void SetDefaultFocus()
        {
            CalendarBtn.Focus();
        }

        #region Private methods

        private void SetSelected(object sender, EventArgs e)
        {
            foreach (var child in ButtonGrid.Children)
            {
                if (child is UserModuleButton item)
                {
                    // Compares references, so a null sender, as from ClearButtonSelection, leaves
                    // every button unselected.
                    item.IsSelected = item == sender;
                }
            }
        }

        private void TouchDown(object sender, MR.Gestures.DownUpEventArgs e)
        {
            // Only an uncancelled single touch changes the background, but the opacity below
            // changes on any touch.
            if (sender is View view && !e.Cancelled && e.NumberOfTouches == 1)
            {
                view.BackgroundColor = Color.LightGray;
            }
            // Set the icon and text opacity while touched
            QuickAddImage.Opacity = 0.8;
            TestLabel.Opacity = 0.8;
        }

        private void TouchUp(object sender, MR.Gestures.DownUpEventArgs e)
        {
            if (sender is View view && e.NumberOfTouches == 1)
            {
                view.BackgroundColor = FormsParams.AppDefaultBackgroundColor;
            }
            // Restore the icon and text opacity when released
            QuickAddImage.Opacity = 1.0;
            TestLabel.Opacity = 1.0;
        }

        #endregion

        #region Properties and events

        private static void OnIncludeUsersChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is Modules modules)
            {
                modules.OrderGridData();
            }
        }

        public bool IncludeUsers
        {
            get { return (bool)GetValue(IncludeUsersProperty); }
            set { SetValue(IncludeUsersProperty, value); }
        }

        private void OrderGridData()
        {
            // With IncludeUsers true, settings takes column 1 and basic info column 2; false gives
            // 0 and 1.
            Grid.SetColumn(SettingsButton, IncludeUsers ? 1 : 0);
            Grid.SetColumn(BasicInfoButton, IncludeUsers ? 2 : 1);
        }

        #endregion
    }
}
