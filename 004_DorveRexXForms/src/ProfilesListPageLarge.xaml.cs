/*
 * A page whose right-hand column shows whichever view is assigned to the bindable RightView
 * property, which the property's change callback places into RightColumnView. On iOS the
 * constructor takes the application's resources, and on every platform it hides the back button,
 * places the vertical separator and removes the Add toolbar item for organization users. The
 * hardware back button sends the app to the background outside desktop view and never navigates
 * back.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilesListPageLarge : NotifyContentPage
	{
        public static BindableProperty RightViewProperty = BindableProperty.Create(

            "RightView",
            typeof(View),
            typeof(ProfilesListPageLarge),
            default(View),
            propertyChanged: (bindable, oldValue, newValue) => {
                OnRightViewChanged(bindable, (View)oldValue, (View)newValue);
            },
            defaultBindingMode: BindingMode.OneWay
        );

        public View RightView
        {
            get { return (View)GetValue(RightViewProperty); }
            set
            {
                SetValue(RightViewProperty, value);
            }
        }


        /// <summary>
        /// Called when [rightview changed].
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldvalue">The oldvalue.</param>
        /// <param name="newvalue">The newvalue.</param>
        private static void OnRightViewChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Only a non-null View on this page type is applied, so setting RightView to null
            // leaves the current right column content in place.
            if (newvalue is View && bindable as ProfilesListPageLarge is ProfilesListPageLarge profilesListPage)
            {
                profilesListPage.RightColumnView.Content = null;
                profilesListPage.RightColumnView.Content = (View)newvalue;
            }
        }




        public ProfilesListPageLarge()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.Resources = Application.Current.Resources;
            }

            NavigationPage.SetHasBackButton(this, false);

            // The separator sits at 46% across and 50% down, with a fixed 3-unit width and 96% of
            // the layout's height; the flags below mark which values are proportional.
            AbsoluteLayout.SetLayoutBounds(VertialSeparator, new Rectangle(.46, .50, 3, .96));
            AbsoluteLayout.SetLayoutFlags(VertialSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);


            if (Core.Configuration.Current.OrganizationUser)
            {
                // The Add item is found by its localized text, so a toolbar item with different
                // text is not removed.
                var add = this.ToolbarItems.FirstOrDefault(ti => ti.Text == AppResources.Add);
                if (add != null)
                {
                    this.ToolbarItems.Remove(add);
                }
            }
        }


        protected override bool OnBackButtonPressed()
        {
            if (!Core.Configuration.Current.DesktopView) //Only allow this when using the standard UI
                ApplicationState.GlobalInstance.SendAppToBackground();

            // Returning true consumes the press in both views, so the page is never popped from
            // the navigation stack.
            return true;
        }
    }
}
