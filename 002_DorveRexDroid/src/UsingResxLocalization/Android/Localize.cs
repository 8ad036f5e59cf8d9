/*
 * Implements ILocalize on Android. GetCurrentCultureInfo returns the user's preferred language
 * when one is set, and otherwise the system locale. SetCurrentCultureInfo applies a culture to the
 * current thread's culture and UI culture and to the Android resource configuration, and the APIs
 * it uses differ before and after Android N and N_MR1.
 */
using System;
using System.Globalization;
using DorveRex.Core;
using Android.Content;
using Android.OS;
using Java.Util;

namespace UsingResxLocalization.Android
{
    public class Localize : ILocalize
    {
        private Context context;

        Localize()
        {

        }

        public Localize(Context context)
        {
            this.context = context;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            if (string.IsNullOrWhiteSpace(Configuration.Current.UserPreferredLanguage))
            {
                // Before Android N (API 24) this reads Locale.Default; from N onward it takes the
                // first entry of the configured locale list.
                var androidLocale = Build.VERSION.SdkInt < BuildVersionCodes.N ? Locale.Default : context.Resources.Configuration.Locales.Get(0);

                // For example, language "pt" with country "BR" gives "pt-BR", and "pt" with no
                // country gives just "pt".
                var netLanguage = string.IsNullOrEmpty(androidLocale.Country) ? androidLocale.Language : androidLocale.Language + "-" + androidLocale.Country;

                var ci = new CultureInfo(netLanguage);

                return ci;
            }
            else
            {
                var netLanguage = Configuration.Current.UserPreferredLanguage;
                var ci = new CultureInfo(netLanguage);

                return ci;
            }

        }
        
        public void SetCurrentCultureInfo(CultureInfo cultureInfo)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // A neutral culture has no region, so the country is left empty. Otherwise the
            // two-letter region is taken from a RegionInfo built from the culture's LCID.
            var country = cultureInfo.IsNeutralCulture ? "" : new RegionInfo(cultureInfo.LCID).TwoLetterISORegionName;
            var resources = context.Resources;

            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                var loc = new Locale(cultureInfo.TwoLetterISOLanguageName, country);
                Locale.Default = loc;
                
                resources.Configuration.SetLocale(loc);
            }
            else
            {
                // A non-English culture gets en-GB as a second, fallback locale, so de-DE becomes
                // [de_DE, en_GB], while an English culture is listed alone.
                var locales = cultureInfo.TwoLetterISOLanguageName != "en" ?
                    new Locale[] { new Locale(cultureInfo.TwoLetterISOLanguageName, country), new Locale("en", "GB") } :
                    new Locale[] { new Locale(cultureInfo.TwoLetterISOLanguageName, country) };

                resources.Configuration.Locales = new LocaleList(locales);
            }

            // Below API 25 (N_MR1), the deprecated UpdateConfiguration is called. From API 25
            // onward, this instance's context is replaced with a configuration context, so later
            // calls on this Localize read the new settings.
            if (Build.VERSION.SdkInt < BuildVersionCodes.NMr1)
            {
#pragma warning disable 618
                resources.UpdateConfiguration(resources.Configuration, resources.DisplayMetrics);
#pragma warning restore 618
            }
            else
            {
                this.context = context.CreateConfigurationContext(resources.Configuration);
            }
            
        }
    }
}
