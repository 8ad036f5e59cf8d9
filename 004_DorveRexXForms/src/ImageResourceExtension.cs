/*
 * A XAML markup extension that turns its Source name into an image source from this assembly's
 * embedded resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    /// <summary>
    /// {local:ImageResource Source=Name}: an image embedded in this assembly under that name.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Source yields null; the name must be the full resource name, and the
            // non-generic ProvideValue returns the same result.
            return Source == null ? null : ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
