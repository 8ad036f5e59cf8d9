/*
 * Android TableView renderer that substitutes its own model renderer, so each row's native view is
 * restyled after the base renderer builds it. TextCell rows get a detail label in the app's
 * secondary color and a 2-pixel separator in the accent color. All other cell types get a 1-pixel
 * separator in the list-separator color. All colors come from FormsParams.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace DorveRex.Droid
{
    public class StyledTableViewRenderer : TableViewRenderer
    {
        public StyledTableViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// GetModelRenderer is the point where the base renderer asks for its adapter, so returning
        /// the custom one applies the row styling to this table's ListView.
        /// </summary>
        protected override Xamarin.Forms.Platform.Android.TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new CustomTableViewModelRenderer(this.Context, listView, view);
        }

        public class CustomTableViewModelRenderer : TableViewModelRenderer
        {
            public CustomTableViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
            {
            }

            /// <see cref="http://developer.xamarin.com/guides/xamarin-forms/user-interface/tableview/tableview_customization/" />
            #region Overrides

            public override AView GetView(int position, AView convertView, ViewGroup parent)
            {
                // The base call builds or recycles the row. Styling is reapplied on every call, so
                // a recycled view gets the styling for its new position.
                var view = base.GetView(position, convertView, parent);
                var rootView = (ViewGroup)view;

                // The check compares exact types, so subclasses of TextCell do not match and take
                // the 1-pixel separator path.
                if (this.GetCellForPosition(position).GetType() != typeof(Xamarin.Forms.TextCell))
                {
                    // Assumes the row root's child at index 1 is the separator view. The height is
                    // in raw pixels.
                    var separator = rootView.GetChildAt(1);
                    separator.SetBackgroundColor(FormsParams.AppPrimaryListSeparatorColor.ToAndroid());
                    separator.LayoutParameters.Height = 1;

                    return view;
                }

                // inside the outer view, our inner wrapped linear layout view with
                // the title label and detail label inside
                var layout = (ViewGroup)rootView.GetChildAt(0);

                // detail label is second in the layout
                var detailTextView = (TextView)((ViewGroup)layout.GetChildAt(1)).GetChildAt(0);
                detailTextView.SetTextColor(FormsParams.AppSecondaryColor.ToAndroid());

                // Same separator slot as above, but drawn thicker and in the accent color for
                // TextCell rows.
                var separator2 = rootView.GetChildAt(1);
                separator2.SetBackgroundColor(FormsParams.AppAccentColor.ToAndroid());
                separator2.LayoutParameters.Height = 2;
                return view;
            }

            #endregion Overrides
        }
    }
}
