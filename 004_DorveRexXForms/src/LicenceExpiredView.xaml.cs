/*
 * Shows a licence-expired overlay with a logo, a message label and close, setup-licence and
 * setup-payment buttons. Its bindable properties for font size, trial flag, close-button
 * visibility and subscription status each route through a static change callback that casts the
 * bindable back to the view and updates its child controls. Trial and status changes rebuild the
 * message through CreateUserInfoMessage, which also picks the setup button to show from
 * SetupLicenceButtonsVisible and the runtime platform. When the view becomes visible it sets up
 * directional focus, focuses the close button and raises OnVisibilityChanged.
 */
using DorveRex.Core;
using JaltaLin.Contracts;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UsingResxLocalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenceExpiredView : AbsoluteLayout
    {

        /// <summary>
        /// Raised with the new IsVisible value each time visibility changes, after focus navigation
        /// has been set when the view became visible.
        /// </summary>
        public EventHandler<bool> OnVisibilityChanged;

        /// <summary>
        /// The default of -1 falls in the non-positive branch of OnFontSizeChanged, which means
        /// "use the platform's medium label size".
        /// </summary>
        public static BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(float), typeof(LicenceExpiredView), -1.0f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            OnFontSizeChanged(bindable, ((float)oldValue), (float)newValue);
        });

        public float FontSize
        {
            get { return (float)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static BindableProperty IsTrialLicenceProperty = BindableProperty.Create(nameof(IsTrialLicence), typeof(bool), typeof(LicenceExpiredView), false, BindingMode.OneWay, null, (bindable, oldvalue, newvalue) =>
        {
            OnIsTrialLicenceChanged(bindable, ((bool)oldvalue), (bool)newvalue);
        });

        public static BindableProperty IsCloseButtonVisibleProperty = BindableProperty.Create(nameof(IsCloseButtonVisible), typeof(bool), typeof(LicenceExpiredView), true, BindingMode.OneWay, null, (bindable, oldvalue, newvalue) =>
        {
            OnIsCloseButtonVisibleChanged(bindable, ((bool)oldvalue), (bool)newvalue);
        });

        public static BindableProperty LicenceStatusProperty = BindableProperty.Create(nameof(LicenceStatus), typeof(SubscriptionState?), typeof(LicenceExpiredView), default(SubscriptionState?), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            OnLicenceStatusChanged(bindable, (SubscriptionState?)oldValue, (SubscriptionState?)newValue);
        });
        /// <summary>
        /// This property has no change callback, so it takes effect only the next time the message
        /// is rebuilt by a trial or status change.
        /// </summary>
        public static BindableProperty SetupLicenceButtonsVisibleProperty = BindableProperty.Create(nameof(SetupLicenceButtonsVisible), typeof(bool), typeof(LicenceExpiredView), true, BindingMode.OneWay);
        public bool SetupLicenceButtonsVisible
        {
            get { return (bool)GetValue(SetupLicenceButtonsVisibleProperty); }
            set { SetValue(SetupLicenceButtonsVisibleProperty, value); }
        }

        public bool IsTrialLicence
        {
            get { return (bool)GetValue(IsTrialLicenceProperty); }
            set { SetValue(IsTrialLicenceProperty, value); }
        }

        public bool IsCloseButtonVisible
        {
            get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
            set { SetValue(IsCloseButtonVisibleProperty, value); }
        }

        public SubscriptionState? LicenceStatus
        {
            get { return (SubscriptionState?)GetValue(LicenceStatusProperty); }
            set { SetValue(LicenceStatusProperty, value); }
        }

        public LicenceExpiredView()
        {
            InitializeComponent();
            LogoIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.CyvimexLogo.png");
            // Fills the label and button visibility at construction, so the view shows the expired
            // text before any binding sets a status.
            CreateUserInfoMessage(false);
            CloseButton.FontAttributes = FontAttributes.Bold;
            PropertyChanged += LicenceExpiredView_PropertyChanged;
        }

        private void LicenceExpiredView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes matter here; every other property change is ignored.
            if (e.PropertyName == AbsoluteLayout.IsVisibleProperty.PropertyName)
            {
                if (IsVisible)
                {
                    SetFocusNavigation();
                }
                OnVisibilityChanged?.Invoke(this, IsVisible);
            }
        }

        private void SetFocusNavigation()
        {
            // Up, right and down point back to the close button, so focus stays on it unless it
            // moves left.
            CloseButton.NextFocusUpView = CloseButton;
            CloseButton.NextFocusRightView = CloseButton;
            CloseButton.NextFocusDownView = CloseButton;

            CloseButton.NextFocusLeftView = SetupLicenceBtn.IsVisible ? SetupLicenceBtn : null;
            SetupLicenceBtn.NextFocusUpView = SetupLicenceBtn;
            SetupLicenceBtn.NextFocusDownView = SetupLicenceBtn;
            CloseButton.NextFocusLeftView = SetupLicenceBtn;

            // Focus moves to the close button every time the view becomes visible.
            CloseButton.Focus();
        }

        private static void OnFontSizeChanged(BindableObject bindable, float oldvalue, float newvalue)
        {
            var ctrl = bindable as LicenceExpiredView;

            if (ctrl != null)
            {
                // A positive size is applied to both labels; zero or any negative value resets
                // them to the medium named size.
                if (newvalue > 0)
                {
                    ctrl.TopLabel.FontNormalizedSize = newvalue;
                    ctrl.ExpiredLabel.FontNormalizedSize = newvalue;
                }
                else
                {
                    var defaultSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    ctrl.TopLabel.FontSize = defaultSize;
                    ctrl.ExpiredLabel.FontSize = defaultSize;
                }
            }
        }

        private static void OnIsTrialLicenceChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var ctrl = bindable as LicenceExpiredView;

            if (ctrl != null)
            {
                // Always rebuilds in the non-payment form, regardless of the current
                // LicenceStatus.
                ctrl.CreateUserInfoMessage(false);
            }
        }

        private static void OnIsCloseButtonVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var ctrl = bindable as LicenceExpiredView;

            if (ctrl != null)
            {
                // Only the button's visibility follows this property; focus links are set
                // separately when the view becomes visible.
                ctrl.CloseButton.IsVisible = newvalue;
            }
        }

        private static void OnLicenceStatusChanged(BindableObject bindable, SubscriptionState? oldValue, SubscriptionState? newValue)
        {
            var ctrl = bindable as LicenceExpiredView;

            if (ctrl != null)
            {
                // The payment message is used only when setup buttons are allowed and the status
                // is OnHoldPendingPayment or OnHold. A null status or any other state gets the
                // expired text.
                if (newValue == null || !ctrl.SetupLicenceButtonsVisible || (newValue != SubscriptionState.OnHoldPendingPayment && newValue != SubscriptionState.OnHold))
                {
                    ctrl.CreateUserInfoMessage(false);
                }
                else
                {
                    ctrl.CreateUserInfoMessage(true);
                }
            }
        }

        private void CreateUserInfoMessage(bool paymentIssue)
        {
            // The trial text takes precedence over both the payment and expired texts, whatever
            // paymentIssue is.
            ExpiredLabel.Text = IsTrialLicence ? AppResources.LicenceExpiredTrial : (paymentIssue ? string.Format(AppResources.LicencePaymentIssue, AppResources.PaymentSetup) : AppResources.LicenceExpired);
            // With a payment issue a single newline is appended with no further text; otherwise
            // two newlines and the continue text follow. For example, a non-trial expiry gives
            // LicenceExpired, a blank line, then LicenceExpiredContinue.
            ExpiredLabel.Text += (paymentIssue ? Environment.NewLine : (Environment.NewLine + Environment.NewLine)) + (paymentIssue ? null : AppResources.LicenceExpiredContinue);
            // On UWP the licence button stays visible even for a payment issue; elsewhere it shows
            // only when there is no payment issue.
            SetupLicenceBtn.IsVisible = SetupLicenceButtonsVisible && (Device.RuntimePlatform == Device.UWP || !paymentIssue);
            // Shown only off UWP with a payment issue, so at most one of the two setup buttons is
            // visible, and neither is when SetupLicenceButtonsVisible is false.
            SetupPaymentBtn.IsVisible = SetupLicenceButtonsVisible && Device.RuntimePlatform != Device.UWP && paymentIssue;
        }
    }
}
