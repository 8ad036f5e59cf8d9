/*
 * An ImageButton with a transparent background whose Source follows the DefaultImageSrc string.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Borderless image button whose picture is DefaultImageSrc (a file image name).
    /// </summary>
    public class IconButton : Xamarin.Forms.ImageButton
    {
        /// <summary>
        /// The string is converted to an image source implicitly, which loads it as a file image;
        /// setting null clears the picture.
        /// </summary>
        public static readonly BindableProperty DefaultImageSrcProperty =
            BindableProperty.Create(nameof(DefaultImageSrc), typeof(string), typeof(IconButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((IconButton)bindable).Source = (string)newValue);

        public string DefaultImageSrc
        {
            get => (string)GetValue(DefaultImageSrcProperty);
            set => SetValue(DefaultImageSrcProperty, value);
        }

        public IconButton()
        {
            BackgroundColor = Color.Transparent;
        }
    }
}
