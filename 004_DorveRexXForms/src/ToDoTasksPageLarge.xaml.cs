/*
 * A large-layout to-do page that shows whatever View is assigned to RightView in its right column,
 * through a change callback that puts it into RightColumnView; the constructor loads the XAML,
 * shares the app resources on iOS and places a vertical separator.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class ToDoTasksPageLarge : NotifyContentPage
	{
        public static BindableProperty RightViewProperty =
           BindableProperty.Create("RightView", typeof(View), typeof(ToDoTasksPageLarge), null,
               BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
               {
                   OnRightViewChanged(bindable, (View)oldValue, (View)newValue);
               },null,null);
        public View RightView
        {
            get { return (View)GetValue(ToDoTasksPageLarge.RightViewProperty); }
            set { SetValue(ToDoTasksPageLarge.RightViewProperty, value); }
        }

        static void OnRightViewChanged(BindableObject bindable, Object oldvalue, Object newvalue)
        {
            var newView = newvalue as View;
            // A null new value is ignored, so setting RightView to null keeps the previous view on
            // screen.
            if (newView != null && bindable is ToDoTasksPageLarge page)
            {
                page.RightColumnView.Content = null;
                page.RightColumnView.Content = newView;
            }   
        }

        public ToDoTasksPageLarge()
		{
			InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS only, the page's own resource dictionary is replaced by the
                // application's.
                Resources = Application.Current.Resources;
            }

            // With the flags below, x 0.33 and y 0.5 are proportional, the width is 3 absolute
            // units and the height is 96% of the layout.
            AbsoluteLayout.SetLayoutBounds(VertialSeparator,new Rectangle(0.33,0.5,3,0.96));
            AbsoluteLayout.SetLayoutFlags(VertialSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
        }

	}
}
