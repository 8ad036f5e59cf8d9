/*
 * Renders ToggleProfileScreenButton on Android. On first attach it ellipsizes the text at the end,
 * applies uniform FormsParams padding and picks a background. Afterwards only changes to Selected
 * swap between the normal and dark drawable.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using DorveRex.XForms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using Android.Widget;

namespace DorveRex.Droid
{
	public class ToggleProfileScreenButtonRenderer : StyledButtonRenderer
	{
		public ToggleProfileScreenButtonRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);
			// Setup runs only when a new element is attached, not when one is replaced or removed.
			if (e.OldElement!=null || Element==null)
				return;

			if (Control != null)
			{
				((TextView)Control).Ellipsize = TextUtils.TruncateAt.End;
				RefreshBackgroundDrawables(((ToggleProfileScreenButton)Element).Selected);
				Control.SetPadding(FormsParams.ButtonPadding, FormsParams.ButtonPadding, FormsParams.ButtonPadding, FormsParams.ButtonPadding);
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == ToggleProfileScreenButton.SelectedProperty.PropertyName)
				RefreshBackgroundDrawables(((ToggleProfileScreenButton)Element).Selected);
		}

		private void RefreshBackgroundDrawables(bool selected)
		{
			// The Selected state uses transplans_button and the unselected state uses the dark
			// variant. Control must already exist, which both callers ensure.
			Control.SetBackgroundResource(selected ? Resource.Drawable.transplans_button : Resource.Drawable.transplans_button_dark);
		}
	}
}
