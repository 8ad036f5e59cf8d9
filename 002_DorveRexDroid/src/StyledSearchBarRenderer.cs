/*
 * Restyles the native SearchView by finding the platform's internal search plate and text field by
 * resource name. It gives the plate the app's search_box background and colors the text and hint
 * with the app's accent and placeholder colors. Views that are not found are left unchanged.
 */
using System;
using Android.Content.Res;
using Android.Views;
using DorveRex.Core;
using DorveRex.Droid;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorveRex.Droid
{
	public class StyledSearchBarRenderer: SearchBarRenderer
	{
		public StyledSearchBarRenderer(Android.Content.Context context): base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null || Element == null)
			{
				return;
			}

			// GetIdentifier with the full "android:id/..." name returns 0 when absent, and
			// FindViewById then returns null.
			var search_plate = Control.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
			var plateView = Control.FindViewById(search_plate);

			if (plateView != null)
			{
				plateView.SetBackgroundResource(Resource.Drawable.search_box);

				var search_src_text = plateView.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
				// A failed cast is swallowed, so the plate background already set remains while
				// the text colors are skipped.
				try
				{
					var tv = (Android.Widget.TextView)plateView.FindViewById(search_src_text);
					if (tv != null)
					{
                        tv.SetTextColor(DorveRex.XForms.FormsParams.AppAccentColor.ToAndroid());
                        tv.SetHintTextColor(DorveRex.XForms.FormsParams.AppPrimaryPlaceholderColor.ToAndroid());
					}
				}
				catch (System.Exception) { }
			}
		}
	}
}
