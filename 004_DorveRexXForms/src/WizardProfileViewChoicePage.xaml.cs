/*
 * Shows three view-type images and records which one the user taps. Each tap handler passes a
 * Screen value to SetDisplayViewType. That method writes the value to the two-way bindable
 * SelectedViewType, then looks up GoToLicencesCommand on the binding context by reflection and
 * runs it if it can execute. Without a binding context or that property, the choice is only
 * stored.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using static JaltaLin.Contracts.ProfileViewContract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DorveRex.XForms
{	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class WizardProfileViewChoicePage : ContentPage
	{
        /// <summary>
        /// Defaults to null, so no view type counts as chosen until a tap; TwoWay lets the page's
        /// setting flow back to a bound source.
        /// </summary>
        public static BindableProperty SelectedViewTypeProperty =
                BindableProperty.Create("SelectedViewType", typeof(Screen?), typeof(WizardProfileViewChoicePage), null, BindingMode.TwoWay);
        public Screen? SelectedViewType
        {
            get
            {
                return (Screen?)GetValue(SelectedViewTypeProperty);
            }
            set
            {
                SetValue(SelectedViewTypeProperty, value);
            }
        }





        public WizardProfileViewChoicePage ()
		{
			InitializeComponent ();
            // With All flags the bounds are proportional: x 0.5 centres the layout, height 1 fills
            // the page, and width is 0.35 on a tablet or 0.8 otherwise.
            AbsoluteLayout.SetLayoutFlags(rootLayout, AbsoluteLayoutFlags.All);

            if (DeviceDisplay.GlobalInstance.isTablet())
            {                
                AbsoluteLayout.SetLayoutBounds(rootLayout, new Rectangle(0.5, 0, 0.35, 1));
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(rootLayout, new Rectangle(0.5, 0, 0.8, 1));
            }

            this.ClockDateViewImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardClockDateViewType.png");
            this.TodayViewImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardTodayViewType.png");
            this.WeekViewImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardWeekViewType.png");

        }

        public void OnClockDateTapped(object sender, EventArgs args)
        {
            this.SetDisplayViewType(Screen.ClockDate);
        }

        public void OnTodayTapped(object sender, EventArgs args)
        {
            this.SetDisplayViewType(Screen.Today);
        }

        public void OnWeekTapped(object sender, EventArgs args)
        {
            this.SetDisplayViewType(Screen.Weekly);
        }

        private void SetDisplayViewType(Screen type)
        {
            // Set before the command runs, so a two-way binding has already passed the choice on
            // when the next step executes.
            this.SelectedViewType = type;
            if (this.BindingContext != null)
            {
                // Found by name at runtime, so any binding context type with this property works
                // without a shared interface.
                PropertyInfo piNextCommand = this.BindingContext.GetType().GetRuntimeProperty("GoToLicencesCommand");
                if (piNextCommand != null)
                {
                    ICommand nextCommand = (ICommand)piNextCommand.GetValue(this.BindingContext);
                    if (nextCommand.CanExecute(null))
                    {
                        nextCommand.Execute(null);
                    }
                }
            }
        }

    }
}
