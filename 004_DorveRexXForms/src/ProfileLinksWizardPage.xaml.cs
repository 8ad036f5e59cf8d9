/*
 * Shows a ProfileLinkCreatedView overlay on this page while the bindable ShowLinkCreatedPopup flag
 * is true, and removes it when the flag turns false. The change callback builds the view lazily,
 * sizes it from the configured screen size, gives it the page's BindingContext and adds it to
 * RootLayout. The constructor sizes StakLayoutView the same way.
 */
using System;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileLinksWizardPage : ContentPage
    {
        /// <summary>
        /// Defaults to false with one-way binding; the callback unboxes the old and new values to
        /// bool before delegating.
        /// </summary>
        public static BindableProperty ShowLinkCreatedPopupProperty = BindableProperty.Create("ShowLinkCreatedPopup", typeof(bool), typeof(ProfileLinksWizardPage), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) => OnShowLinkCreatedPopupChanged(bindable, (bool)oldValue, (bool)newValue));

        public bool ShowLinkCreatedPopup
        {
            get { return (bool)GetValue(ShowLinkCreatedPopupProperty); }
            set { SetValue(ShowLinkCreatedPopupProperty, value); }
        }

        private static void OnShowLinkCreatedPopupChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var page = bindable as ProfileLinksWizardPage;
            if (page != null)
            {
                if (newValue)
                {
                    if (page.popupView == null)
                    {
                        page.popupView = new ProfileLinkCreatedView();
                        // Proportional bounds centred at (0.5, 0.5): compact screens get 95% width
                        // by 70% height, other screens 60% by 80%.
                        AbsoluteLayout.SetLayoutBounds(page.popupView,
                                                       new Rectangle(0.5,
                                                           0.5,
                                                           Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? 0.95 : 0.6,
                                                           Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? 0.70 : 0.8));
                        AbsoluteLayout.SetLayoutFlags(page.popupView, AbsoluteLayoutFlags.All);
                        // The context is assigned once, when the view is built.
                        page.popupView.BindingContext = page.BindingContext;
                    }

                    // Guard keeps at most one copy of the popup among RootLayout's children.
                    if (!page.RootLayout.Children.Contains(page.popupView))
                    {
                        page.RootLayout.Children.Add(page.popupView);
                    }
                }
                else
                {
                    if (page.popupView != null)
                    {
                        page.RootLayout.Children.Remove(page.popupView);
                        // Dropping the reference means the next true value builds a fresh view
                        // with the page's context at that moment.
                        page.popupView = null;
                    }
                }
            }
        }

        ProfileLinkCreatedView popupView;

        public ProfileLinksWizardPage()
        {
            InitializeComponent();

            // Compact screens use full width from x 0; otherwise width 0.4 at proportional x 0.5,
            // which centres it. Height is always full.
            AbsoluteLayout.SetLayoutBounds(StakLayoutView,
                           new Rectangle(Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? 0 : 0.5,
                                         0,
                                         Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? 1 : 0.4,
                                         1));
            AbsoluteLayout.SetLayoutFlags(StakLayoutView, AbsoluteLayoutFlags.All);
        }
    }
}
