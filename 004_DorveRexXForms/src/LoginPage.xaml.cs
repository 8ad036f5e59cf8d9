/*
 * The login page adds or removes a user consent overlay as a bindable bool follows the view
 * model's UserConsentViewVisible property, and it can block back navigation. The constructor sets
 * up that binding. The static change handler then builds the overlay on true and stores its Id in
 * consentViewId, and a later false uses that Id to remove it from rootScrollLayout. OnAppearing
 * asks the binding context to refresh itself when it implements IModelRefresher.
 */
using System;
using System.Linq;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class LoginPage : NotifyContentPage
    {
        /// <summary>
        /// The default is false, so the first true from the binding adds the overlay. Xamarin only
        /// runs the change callback when the value actually changes, so a repeated true does not
        /// add a second overlay.
        /// </summary>
        public static readonly BindableProperty ShowUserConsentViewProperty =
            BindableProperty.Create(nameof(ShowUserConsentView), typeof(bool), typeof(LoginPage), false,
                BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    OnShowUserConsentViewPropertyChanged(bindable, (bool)oldValue, (bool)newValue);
                });
        public bool ShowUserConsentView
        {
            get { return (bool)GetValue(ShowUserConsentViewProperty); }
            set { SetValue(ShowUserConsentViewProperty, value); }
        }

        /// <summary>
        /// This holds the Id of whatever was added to rootScrollLayout: the consent view itself on
        /// compact screens, or its dimming wrapper otherwise. It is null while no overlay is shown.
        /// </summary>
        private Guid? consentViewId = null;
        private bool disableBackAction = false;

        public LoginPage(bool disableBackAction = false)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Resources = Application.Current.Resources;
            }

            // This flag is stored only when it is true, so the field keeps its false default
            // otherwise. OnBackButtonPressed reads it.
            if (disableBackAction)
            {
                NavigationPage.SetHasBackButton(this, false);
                this.disableBackAction = disableBackAction;
            }

            if (Configuration.Current.Live)
            {
                TestLabel.IsVisible = false;
            }

            // The path is resolved against the page's BindingContext, so the overlay follows
            // whichever view model is assigned.
            SetBinding(ShowUserConsentViewProperty, new Binding("UserConsentViewVisible"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is IModelRefresher viewModel)
            {
                viewModel.RefreshModel();
            }

            if (Configuration.Current.RunsOnTVDevice)
            {
                EmailEntry.Focus();
            }
        }

        private static void OnShowUserConsentViewPropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            LoginPage page = bindable as LoginPage;
            if (page != null)
            {
                if (newValue)
                {
                    var userConsentView = new UserConsentView() { AgeCheckboxVisible = false };
                    AbsoluteLayout.SetLayoutFlags(userConsentView, AbsoluteLayoutFlags.All);

                    // default layout for phone
                    if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
                    {
                        AbsoluteLayout.SetLayoutBounds(userConsentView, new Rectangle(0, 0, 1, 1));
                        page.consentViewId = userConsentView.Id;
                        // The overlay shares the page's binding context, so its bindings resolve
                        // against the same view model.
                        userConsentView.BindingContext = page.BindingContext;
                        page.rootScrollLayout.Children.Add(userConsentView);
                    }
                    // custom layout for tablet and TV 
                    else
                    {
                        AbsoluteLayout innerLayout = new AbsoluteLayout()
                        {
                            InputTransparent = false,
                            BackgroundColor = Color.FromHex("#A0000000")
                        };
                        // With AbsoluteLayoutFlags.All, these bounds are proportional: x and y of
                        // 0.5 center the view, at 60% of the width and 50% of the height.
                        AbsoluteLayout.SetLayoutBounds(userConsentView, new Rectangle(0.5, 0.5, 0.6, 0.5));
                        AbsoluteLayout.SetLayoutBounds(innerLayout, new Rectangle(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(innerLayout, AbsoluteLayoutFlags.All);
                        innerLayout.Children.Add(userConsentView);
                        page.consentViewId = innerLayout.Id;
                        innerLayout.BindingContext = page.BindingContext;
                        page.rootScrollLayout.Children.Add(innerLayout);
                    }
                }
                else if (page.consentViewId.HasValue)
                {
                    // Only the direct children are searched. If nothing matches, consentViewId
                    // stays set for a later attempt.
                    View consentView = page.rootScrollLayout.Children.FirstOrDefault(c => c.Id == page.consentViewId.Value);
                    if (consentView != null)
                    {
                        page.rootScrollLayout.Children.Remove(consentView);
                        page.consentViewId = null;
                    }
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (disableBackAction)
            {
                // Returning true marks the back press as handled, so the page stays open.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
