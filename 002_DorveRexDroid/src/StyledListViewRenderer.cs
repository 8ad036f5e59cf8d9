/*
 * Gives the native ListView a blank selector so rows show no built-in highlight. On TV devices it
 * also makes the list focusable only while the element is enabled, on attach and whenever
 * IsEnabled changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorveRex.Droid
{
	public class StyledListViewRenderer : ListViewRenderer
	{
		public StyledListViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);

            // Unlike the other renderers this also runs on element replacement, as long as a
            // native control exists.
            if (Control == null || Element == null)
			{
				return;
			}

			if (DorveRex.Core.Configuration.Current.RunsOnTVDevice)
			{
				SetFocusable((this.Element as ListView).IsEnabled);
			}

            Control.SetSelector(Resource.Drawable.BlankViewSelector);
		}

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            
            if (DorveRex.Core.Configuration.Current.RunsOnTVDevice)
            {
                if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                {
                    SetFocusable(Element.IsEnabled);
                }
            }
        }

		/// <summary>
		/// Both flags are set together so a disabled list cannot take focus in either touch or key
		/// navigation mode.
		/// </summary>
		private void SetFocusable(bool focusable)
		{
			Control.Focusable = focusable;
			Control.FocusableInTouchMode = focusable;
		}
	}
}
