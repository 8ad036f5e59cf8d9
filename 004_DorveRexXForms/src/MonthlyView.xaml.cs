/*
 * Builds a XAML-backed monthly layout whose corner buttons fade out and whose preview elements dim
 * when it is created. Gestures are routed to the binding context when that context implements
 * IGestureListener. List taps are turned into command calls by looking up a ClickedCommand
 * property on the tapped item by reflection.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;


using DorveRex.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;


namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthlyView : AbsoluteLayout
	{
		public MonthlyView ()
		{
			InitializeComponent ();

            AddEventBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.AddBtn.png");

            // The duration is read before the configuration call, so this view animates with the
            // value held at construction.
            var pre = Configuration.Current.DisplayCornerButtonsTime;
            Configuration.Current.ReduceDisplayCornerButtonsTime();

            TopLeft.FadeTo(0, pre, Easing.CubicIn).
                ContinueWith((t) => { });

            BottomRight.FadeTo(0, pre, Easing.CubicIn).
                ContinueWith((t) => { });

            TopLeftPreview.FadeTo(0.4, pre, Easing.CubicIn).
                ContinueWith((t) => { });

            BottomRightPreview.FadeTo(0.4, pre, Easing.CubicIn).
                ContinueWith((t) => { });

            // FadeTo lengths are in milliseconds, so the display preview dims to 0.1 over ten
            // seconds, much slower than the corner elements.
            DisplayPreview.FadeTo(0.1, 10000, Easing.CubicIn).
                ContinueWith((t) => { });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // When the new context is not a listener, any listener set earlier stays in place.
            if (BindingContext is IGestureListener gestureListener)
            {
                GestureLayout.listener = gestureListener;
            }
        }

        /// <summary>
        /// List Item Tapped Event
        /// </summary>
        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            if (item != null)
            {
                var type = item.GetType();
                if(type != null)
                {
                    // Items need no common type: any item with a public ClickedCommand property is
                    // handled, and the item itself is the command parameter.
                    var info = type.GetRuntimeProperty("ClickedCommand");
                    if (info != null)
                    {
                        var value = (ICommand)info.GetValue(item);
                        if (value != null && value.CanExecute(e.Item))
                        {
                            value.Execute(e.Item);
                        }
                    }
                }
            }
        }                
    }
}
