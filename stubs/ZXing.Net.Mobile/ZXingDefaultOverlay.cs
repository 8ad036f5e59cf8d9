// Stand-in for ZXing.Net.Mobile.Forms.ZXingDefaultOverlay: a grid with a text above and below the
// scan area.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Unlike the ZXing.Net.Mobile overlay, this one has no flash button and no shaded frame.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label bottom = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };

        public ZXingDefaultOverlay()
        {
            InputTransparent = true;
            Children.Add(top);
            Children.Add(bottom);
        }

        public string TopText
        {
            get => top.Text;
            set => top.Text = value;
        }

        public string BottomText
        {
            get => bottom.Text;
            set => bottom.Text = value;
        }
    }
}
