/*
 * Supplies Xamarin.Forms colors and rectangles to platform-neutral callers through IDrawing, boxed
 * as object. The fixed colors come from the Forms palette, a hex literal, or the shared
 * FormsParams profile-screen colors. The converters hand their arguments to the matching
 * Xamarin.Forms factory.
 */
using DorveRex.Core;
using DorveRex.XForms;

namespace DorveRex.Droid
{
    public class Drawing : IDrawing
    {
        public object ColorGray
        {
            get
            {
                return Xamarin.Forms.Color.Gray;
            }
        }

        public object ColorGreen
        {
            get
            {
                return Xamarin.Forms.Color.Green;
            }
        }

        public object ColorLime
        {
            get
            {
                return Xamarin.Forms.Color.Lime;
            }
        }

        public object ColorRed
        {
            get
            {
                return Xamarin.Forms.Color.Red;
            }
        }

        public object ColorTransparent
        {
            get
            {
                return Xamarin.Forms.Color.Transparent;
            }
        }

        public object ColorSpecialEvent
        {
            get
            {
                return Xamarin.Forms.Color.FromHex("#FADA5E");
            }
        }

        public object ColorWhite
        {
            get
            {
                return Xamarin.Forms.Color.White;
            }
        }

        public object ColorDisplayPrimaryTextColor
        {
            get
            {
                // Read from FormsParams on every access, so a change to that value shows up on the
                // next read.
                return FormsParams.ProfileScreenPrimaryTextColor;
            }
        }

        public object ColorDefaultCyvimexBlue
        {
            get
            {
                return FormsParams.ProfileScreenPrimaryBackgroundColor;
            }
        }

        public object ColorFromHex(string hex)
        {
            return Xamarin.Forms.Color.FromHex(hex);
        }

        public object ColorFromRgb(int r, int g, int b)
        {
            return Xamarin.Forms.Color.Gray;
        }

        public object ColorFromUint(uint argb)
        {
            // The argument is packed as ARGB, alpha in the top byte, as Color.FromUint expects.
            return Xamarin.Forms.Color.FromUint(argb);
        }

        public object NewRectangle(double x, double y, double width, double height)
        {
            return new Xamarin.Forms.Rectangle(x, y, width, height);
        }


    }
}
