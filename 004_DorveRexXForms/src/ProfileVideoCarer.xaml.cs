/*
 * Shows one picture inside a Frame, taken either from a bindable ImageSource or from the name of
 * an embedded resource. Each of the two bindable properties has a static change callback that
 * writes straight into the Image element built by InitializeComponent. Whichever property changed
 * last decides what is shown. Neither property reads the other, so each keeps its stored value
 * even while the Image shows the other's picture.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileVideoCarer : Frame
    {
        /// <summary>
        /// The callback runs only when the value actually changes. Setting null after an image
        /// passes null on to Image.Source and clears the picture.
        /// </summary>
        public static BindableProperty ImgSourceProperty =
        BindableProperty.Create(propertyName: "ImgSource",
            returnType: typeof(ImageSource),
            declaringType: typeof(ProfileVideoCarer),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnImgSourceChanged(bindable, (ImageSource)oldValue, (ImageSource)newValue);
            });

        private static void OnImgSourceChanged(BindableObject bindable, ImageSource oldvalue ,ImageSource newvalue)
        {
            ProfileVideoCarer profileVideo = bindable as ProfileVideoCarer;
            // If the callback is raised on any other BindableObject type, the cast gives null and
            // nothing happens.
            if(profileVideo  != null)
            {
                profileVideo.Image.Source = newvalue;
            }
        }

        public ImageSource ImgSource
        {
            get
            {
                return (ImageSource)GetValue(ImgSourceProperty);
            }
            set
            {
                SetValue(ImgSourceProperty, value);
            }
        }

        /// <summary>
        /// Unlike ImgSource, a null name is ignored by the callback, so the current picture stays
        /// in place.
        /// </summary>
        public static BindableProperty EmbeddedSourceProperty =
            BindableProperty.Create(propertyName: "EmbeddedSource",
                returnType: typeof(string),
                declaringType: typeof(ProfileVideoCarer),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    OnEmbeddedSourceChanged(bindable, (string)oldValue, (string)newValue);
                });

      

        private static void OnEmbeddedSourceChanged(BindableObject bindable, string oldvalue, string newvalue)
        {
            ProfileVideoCarer c = bindable as ProfileVideoCarer;
            if (c != null && newvalue != null)
            {
                // The name is appended to a fixed prefix, e.g. "carer.png" gives
                // "DorveRex.XForms.Images.carer.png", which must match an embedded resource id
                // exactly.
                c.Image.Source = ImageSource.FromResource("DorveRex.XForms.Images." + newvalue);
            }
        }


        public string EmbeddedSource
        {
            get
            {
                return (string)GetValue(EmbeddedSourceProperty);
            }
            set
            {
                SetValue(EmbeddedSourceProperty, value);
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because it creates the Image element that both
        /// change callbacks dereference.
        /// </summary>
        public ProfileVideoCarer()
        {
            InitializeComponent();
        }
    }
}
