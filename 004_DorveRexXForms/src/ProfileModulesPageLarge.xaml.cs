/*
 * Adds two full-page overlays to a large-screen profile modules page and removes them again, one
 * for profile consent and one for a quick-add menu, each driven by a bool bindable property.
 * Changing a property runs its static callback, which either builds the overlay and adds it to
 * ProfilesListLargeRoot or finds it by its remembered Id and removes it. A third bindable property
 * swaps the content of the right-hand column. The back button closes the quick-add overlay first,
 * and TV devices get a default focus when the page appears.
 */
using System;
using System.Linq;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;

namespace DorveRex.XForms
{
    public partial class ProfileModulesPageLarge : NotifyContentPage
    {
        /// <summary>
        /// Id of the consent overlay in ProfilesListLargeRoot, or null while none is shown; the
        /// hide path uses it to find the layout to remove.
        /// </summary>
        Guid? consentViewId;
        /// <summary>
        /// Id of the quick-add overlay, used the same way as consentViewId.
        /// </summary>
        Guid? quickAddViewId;

        /// <summary>
        /// The callback runs only when the value actually changes, so setting true twice adds a
        /// single overlay.
        /// </summary>
        public static readonly BindableProperty ProfileConsentViewVisibleProperty = BindableProperty.Create("ProfileConsentViewVisible", typeof(bool), typeof(ProfileModulesPageLarge), false,
            propertyChanged: (bindable, oldValue, newValue) => { OnShowUserConsentViewPropertyChanged(bindable, (bool)oldValue, (bool)newValue); });

        /// <summary>
        /// Two-way, so when the back button resets this to false the change is written back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty QuickAddActionViewVisibleProperty = BindableProperty.Create("QuickAddActionViewVisible", typeof(bool), typeof(ProfileModulesPageLarge), false,
            propertyChanged: (bindable, oldValue, newValue) => { OnQuickAddActionViewVisiblePropertyChanged(bindable, (bool)oldValue, (bool)newValue); }, defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty RightViewProperty =
        BindableProperty.Create("RightView", typeof(View), typeof(ProfileModulesPageLarge), default(View),
        propertyChanged: (bindable, oldvalue, newvalue) => OnRightViewChanged(bindable, oldvalue, newvalue));

        public bool ProfileConsentViewVisible
        {
            get
            {
                return (bool)GetValue(ProfileConsentViewVisibleProperty);
            }
            set
            {
                SetValue(ProfileConsentViewVisibleProperty, value);
            }
        }

        public bool QuickAddActionViewVisible
        {
            get
            {
                return (bool)GetValue(QuickAddActionViewVisibleProperty);
            }
            set
            {
                SetValue(QuickAddActionViewVisibleProperty, value);
            }
        }

        public View RightView
        {
            get
            {
                return (View)GetValue(RightViewProperty);
            }
            set
            {
                SetValue(RightViewProperty, value);
            }
        }

        /// <summary>
        /// A null value, or one that is not a View, leaves the current right-column content in
        /// place.
        /// </summary>
        private static void OnRightViewChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is ProfileModulesPageLarge page && newvalue is View newView)
            {
                page.RightColumnView.Content = null;
                page.RightColumnView.Content = newView;
            }
        }

        private static void OnShowUserConsentViewPropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileModulesPageLarge page)
            {
                if (newValue)
                {
                    // The backdrop covers the whole page: proportional bounds (0, 0, 1, 1) with
                    // all flags set.
                    var absoluteLayout = new AbsoluteLayout { BackgroundColor = Color.FromHex("#A0000000") };
                    AbsoluteLayout.SetLayoutBounds(absoluteLayout, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(absoluteLayout, AbsoluteLayoutFlags.All);
                    // LargeFonts is true only on compact screens.
                    var consenView = new ProfileConsentView { LargeFonts = Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen, ShowOnRunningDisplay = Configuration.Current.DisplayOnly };
                    // Centred, at 60% of the page width and 85% of its height.
                    AbsoluteLayout.SetLayoutBounds(consenView, new Rectangle(0.5, 0.5, 0.6, 0.85));
                    AbsoluteLayout.SetLayoutFlags(consenView, AbsoluteLayoutFlags.All);
                    // The page's binding context is copied here when the overlay is shown, so a
                    // context set on the page later does not reach it.
                    absoluteLayout.BindingContext = page.BindingContext;
                    absoluteLayout.Children.Add(consenView);
                    page.ProfilesListLargeRoot.Children.Add(absoluteLayout);
                    page.consentViewId = absoluteLayout.Id;
                }
                else
                {
                    // If the Id is not found among the children, it stays set and nothing is
                    // removed.
                    if (page.consentViewId != null)
                    {
                        var view = page.ProfilesListLargeRoot.Children.FirstOrDefault(c => c.Id == page.consentViewId);
                        if (view != null)
                        {
                            page.ProfilesListLargeRoot.Children.Remove(view);
                            page.consentViewId = null;
                        }
                    }
                }
            }
        }

        private static void OnQuickAddActionViewVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            if (bindable is ProfileModulesPageLarge page)
            {
                if (newValue)
                {
                    var absoluteLayout = new AbsoluteLayout { BackgroundColor = Color.FromHex("#E0B5B5B5") };
                    AbsoluteLayout.SetLayoutBounds(absoluteLayout, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(absoluteLayout, AbsoluteLayoutFlags.All);
                    var consenView = new QuickAddActionView();
                    // Proportional placement: on a 1000-wide page the view is 300 wide, and X =
                    // (1000 - 300) * 0.15 = 105.
                    AbsoluteLayout.SetLayoutBounds(consenView, new Rectangle(0.15, 0.3, 0.3, 0.6));
                    AbsoluteLayout.SetLayoutFlags(consenView, AbsoluteLayoutFlags.All);
                    absoluteLayout.BindingContext = page.BindingContext;
                    // Looks up CloseQuickAddViewCommand by reflection on the context's runtime
                    // type; when the property exists, tapping the backdrop runs it, and otherwise
                    // the backdrop has no tap handler.
                    var command = absoluteLayout.BindingContext.GetType().GetRuntimeProperty("CloseQuickAddViewCommand");
                    if (command != null)
                    {
                        absoluteLayout.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = (System.Windows.Input.ICommand)command.GetValue(absoluteLayout.BindingContext)
                        });
                    }
                    // These four bindings are path strings taken from the ProfileToolbarCommands
                    // member names. They resolve against the context the view inherits from the
                    // backdrop once it is added.
                    consenView.SetBinding(QuickAddActionView.AddEventVisibleProperty, nameof(ProfileToolbarCommands<Profile, IDBUserService>.HasModifyCalendarPermission));
                    consenView.SetBinding(QuickAddActionView.AddNoteVisibleProperty, nameof(ProfileToolbarCommands<Profile, IDBUserService>.HasModifyNotesPermission));
                    consenView.SetBinding(QuickAddActionView.AddPhotoVisibleProperty, nameof(ProfileToolbarCommands<Profile, IDBUserService>.HasModifyGalleryPermission));
                    consenView.SetBinding(QuickAddActionView.AddCarerVisibleProperty, nameof(ProfileToolbarCommands<Profile, IDBUserService>.HasModifyCarersPermission));
                    absoluteLayout.Children.Add(consenView);
                    page.ProfilesListLargeRoot.Children.Add(absoluteLayout);
                    page.quickAddViewId = absoluteLayout.Id;
                }
                else
                {
                    if (page.quickAddViewId != null)
                    {
                        // As with the consent overlay, the Id is cleared only once the view has
                        // been found and removed.
                        var view = page.ProfilesListLargeRoot.Children.FirstOrDefault(c => c.Id == page.quickAddViewId);
                        if (view != null)
                        {
                            page.ProfilesListLargeRoot.Children.Remove(view);
                            page.quickAddViewId = null;
                        }
                    }
                }
            }
        }

        #region Constructors
        public ProfileModulesPageLarge()
        {
            InitializeComponent();
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Quick-add check before leaving: the press closes the overlay instead of navigating.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // This runs before the quick-add check, but a back press that only closes the menu
            // does not stop listening.
            if (!Configuration.Current.DesktopView && !QuickAddActionViewVisible)
            {
                VideoContactListener.Instance.StopListening();
            }
            if (QuickAddActionViewVisible)
            {
                QuickAddActionViewVisible = false;
                // Returning true consumes the back press, so the page stays open.
                return true;
            }
            else
            {
                // Without the overlay, the default back handling runs.
                return base.OnBackButtonPressed();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The focus call runs only on TV devices and only after the base appearing logic.
            if (Configuration.Current.RunsOnTVDevice)
            {
                //ensure there's a view item focused by default
                ModulesView.SetDefaultFocus();
            }
        }

        #endregion
    }
}
