/*
 * A Button with a bindable clicked-state file image and an opacity that follows IsEnabled.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class ImageButton : Button
    {
        /// <summary>
        /// Registered with nameof the CLR property, so bindings by the name ClickedImageSrc resolve
        /// to it.
        /// </summary>
        public static readonly BindableProperty ClickedImageSourceProperty =
            BindableProperty.Create(propertyName: nameof(ClickedImageSrc), returnType: typeof(FileImageSource),
                                    declaringType: typeof(ImageButton), defaultValue: null);

        public FileImageSource ClickedImageSrc
        {
            set { SetValue(ClickedImageSourceProperty, value); }
            get { return (FileImageSource)GetValue(ClickedImageSourceProperty); }
        }

        public ImageButton()
        {
        }

        /// <summary>
        /// The base call runs first so normal property-change handling still happens.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);

            // Only IsEnabled changes matter here, giving opacity 1 when the button is enabled and
            // 0.5 when it is disabled.
            if (property == IsEnabledProperty.PropertyName)
            {
                Opacity = IsEnabled ? 1 : 0.5f;
            }
        }
    }
}
