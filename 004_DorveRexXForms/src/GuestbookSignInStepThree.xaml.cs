/*
 * Shows a page with two tappable areas, each marked by the same embedded pro-only image, and
 * forwards taps to a bindable command. The constructor loads both images and attaches tap
 * recognizers, whose handlers run NotPurchasedCommand only while the matching image is visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using UsingResxLocalization;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuestbookSignInStepThree : ContentPage
    {
        /// <summary>
        /// Holds the command bound from outside; it defaults to null, so taps do nothing until a
        /// command is bound.
        /// </summary>
        public static BindableProperty NotPurchasedCommandProperty = BindableProperty.Create(
            "NotPurchasedCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(ExpandableLayout),
            null, BindingMode.OneWay);

        public System.Windows.Input.ICommand NotPurchasedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(NotPurchasedCommandProperty);
            set => SetValue(NotPurchasedCommandProperty, value);
        }

        public GuestbookSignInStepThree()
        {
            // Must run first, because it creates the named elements that the lines below use.
            InitializeComponent();

            // set image for this visit into done state
            Dollar1.Source = ImageSource.FromResource("DorveRex.XForms.Images.ProOnlyTransparentSmall.png");

            // set image for this visit into hide visit state
            Dollar2.Source = ImageSource.FromResource("DorveRex.XForms.Images.ProOnlyTransparentSmall.png");

            // add into done toggle
            VisitDonePurchaseview.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((p) => { OnVisitDoneTapped(); })
            });

            // add hide visit toggle
            HideVisitPurchaseview.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((p) => { OnHideVisitTapped(); })
            });
        }

        private void OnHideVisitTapped()
        {
            // The command runs only when the image is shown, a command is set, and
            // CanExecute(null) returns true.
            if (Dollar2.IsVisible && NotPurchasedCommand != null && NotPurchasedCommand.CanExecute(null))
            {
                NotPurchasedCommand.Execute(null);
            }
        }

        private void OnVisitDoneTapped()
        {
            // Uses the same checks as the hide toggle, but tests Dollar1 instead of Dollar2.
            if (Dollar1.IsVisible && NotPurchasedCommand != null && NotPurchasedCommand.CanExecute(null))
            {
                NotPurchasedCommand.Execute(null);
            }
        }
    }
}
