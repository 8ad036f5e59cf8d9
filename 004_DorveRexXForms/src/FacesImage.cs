/*
 * Extends the Xamarin.Forms Image with two bindable properties: a collection of face rectangles
 * and a camera picture size. Each CLR property only wraps SetValue and GetValue on its static
 * BindableProperty, so bindings and styles can set both values. Nothing in this class reads either
 * value.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public class FacesImage : Image
    {
        /// <summary>
        /// The default is null, so FaceRectangles returns null until a value is set or bound.
        /// </summary>
        public static readonly BindableProperty FaceRectanglesProperty = BindableProperty.Create(
            propertyName: "FaceRectangles",
            returnType: typeof(IEnumerable<FaceRectangle>),
            declaringType: typeof(FacesImage),
            defaultValue: null);

        public IEnumerable<FaceRectangle> FaceRectangles
        {
            set { SetValue(FaceRectanglesProperty, value); }
            get { return (IEnumerable<FaceRectangle>)GetValue(FaceRectanglesProperty); }
        }

        public static readonly BindableProperty CameraPictureSizeProperty = BindableProperty.Create(
            propertyName: "CameraPictureSize",
            returnType: typeof(Core.Size),
            declaringType: typeof(FacesImage),
            defaultValue: null);

        public Core.Size CameraPictureSize
        {
            set { SetValue(CameraPictureSizeProperty, value); }
            get { return (Core.Size)GetValue(CameraPictureSizeProperty); }
        }

    }
}
