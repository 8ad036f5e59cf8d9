/*
 * Shows a framed view that gets rounded corners and a shadow on large screens, and enlarges three
 * labels' fonts when LargeFonts is true, through either the constructor or the property's change
 * callback.
 */
using System.CodeDom.Compiler;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace DorveRex.XForms
{
    public partial class ProfileConsentParentalApprovalView : Frame
    {
        /// <summary>
        /// Defaults to false; the callback casts the old and new values to bool for
        /// OnLargeFontsChanged.
        /// </summary>
        public static BindableProperty LargeFontsProperty = BindableProperty.Create("LargeFonts", typeof(bool), typeof(ProfileConsentParentalApprovalView), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            OnLargeFontsChanged(bindable, (bool)oldValue, (bool)newValue);
        }, null, null, null);

        public bool LargeFonts
        {
            get { return (bool)GetValue(LargeFontsProperty); }
            set { SetValue(LargeFontsProperty, value); }
        }

        public ProfileConsentParentalApprovalView()
        {
            InitializeComponent(); if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                CornerRadius = 10;
                HasShadow = true;
            }

            // Covers a value already true during construction; later changes arrive through
            // OnLargeFontsChanged.
            if (LargeFonts)
            {
                ResizeFonts();
            }
        }

        static void OnLargeFontsChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var FontSizeControl = bindable as ProfileConsentParentalApprovalView;
            // Only a change to true resizes; a change to false leaves enlarged sizes in place.
            if (FontSizeControl != null & newValue)
            {
                FontSizeControl.ResizeFonts();
            }
        }

        void ResizeFonts()
        {
            // The title gets a fixed 24 while the other two labels share one size from FontParams.
            TitleLabel.FontNormalizedSize = 24;
            EmailSentLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
            IfRecipientLabel.FontNormalizedSize = FontParams.ProfileConsentLargeFontsSize;
        }
    }
}
