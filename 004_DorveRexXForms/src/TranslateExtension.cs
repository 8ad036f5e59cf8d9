using System;
using System.Globalization;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UsingResxLocalization
{
    /// <summary>
    /// {res:Translate Text=Key} or {res:Translate Key}: the AppResources string for the key in the
    /// app's current culture (the Localize service's once the platform has set it up).
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// Same as Text ({res:Translate Key=Name}).
        /// </summary>
        public string Key
        {
            get => Text;
            set => Text = value;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            CultureInfo culture = Dependentor.Localize.Create != null
                ? Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo()
                : CultureInfo.CurrentUICulture;
            return AppResources.ResourceManager.GetString(Text, culture);
        }
    }
}
