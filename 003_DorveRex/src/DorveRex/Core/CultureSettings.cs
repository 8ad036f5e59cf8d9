using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Holds the app culture and keeps the resource classes, the platform localizer and
    /// CultureResources in step with it.
    /// </summary>
    public static class CultureSettings
    {
        public static CultureInfo CurrentCulture
        {
            get { return _CultureInfo; }
            private set { _CultureInfo = value;  }
        }

        public static CultureInfo DefaultCultureInfo
        {
            get
            {
                // The first map entry acts as the default language, so reordering the map changes
                // the default, IsEnglish and every fallback below.
                return new CultureInfo(languageNLSMap.First().Value);
            }
        }

        public static bool IsEnglish
        {
            get
            {
                return CurrentCulture.Name == languageNLSMap.First().Value;
            }
        }

        public static bool IsIcelandic
        {
            get
            {
                return CurrentCulture.Name == "is-IS";
            }
        }

        public static bool IsPolish
        {
            get
            {
                return CurrentCulture.Name == "pl-PL";
            }
        }

        /// <summary>
        /// The keys are display names and the values are culture codes. The first entry is the
        /// fallback, and the values are assumed unique for the reverse lookup.
        /// </summary>
        private static Dictionary<string, string> languageNLSMap = new Dictionary<string, string>()
        {
            {"English", "en-GB" },
            {"Dansk", "da-DK" },
            {"Deutsch", "de-DE" },
            {"Islenska", "is-IS" },
            {"Polski", "pl-PL" }

        };

        /// <summary>
        /// This initializer must stay below languageNLSMap, because static fields initialize in
        /// text order and DefaultCultureInfo reads the map.
        /// </summary>
        private static CultureInfo _CultureInfo = DefaultCultureInfo;
        
        public static string GetLanguageCodeByName(string name)
        {
            string nls = null;
            if (!string.IsNullOrWhiteSpace(name))
            {
                languageNLSMap.TryGetValue(name, out nls);
            }
            // An unknown, empty or null name falls back to the first entry's code, "en-GB".
            return (nls == null) ? languageNLSMap.First().Value : nls;
        }

        public static string GetLanguageNameByCode(string code)
        {
            string name = null;
            if (!string.IsNullOrWhiteSpace(code))
            {
                // FirstOrDefault on a KeyValuePair yields a default pair whose Key is null when
                // there is no match. That null triggers the fallback below.
                name = (languageNLSMap.FirstOrDefault(l => l.Value == code)).Key;
            }
            return (name == null) ? languageNLSMap.First().Key : name;
        }

        public static IEnumerable<string> GetLanguages()
        {
            return languageNLSMap.Keys.ToList();
        }

        public static IEnumerable<string> GetCarerLanguages()
        {
            return languageNLSMap.Keys.ToList();
        }

        /// <summary>
        /// Update current culture settings and set according values to Translation resource classes
        /// </summary>
        /// <param name="culture"></param>
        public static void ChangeCurrentCultureInfo(CultureInfo culture)
        {
            // A null culture argument throws here when a current culture exists. Setting the same
            // name again is skipped, so listeners are not re-notified.
            if (CurrentCulture == null || CurrentCulture.Name != culture.Name)
            {
                CurrentCulture = culture;

                // resource classes
                AppResources.Culture = CurrentCulture;
                AppResourcesDisplay.Culture = CurrentCulture;
                WeatherResources.Culture = CurrentCulture;

                Localize.GlobalInstance.SetCurrentCultureInfo(CurrentCulture);
                CultureResources.Instance.CultureChanged(culture);
            }
        }

        public static void ChangeCurrentCultureInfo(string languageCode)
        {
            // Only codes present in the map are accepted. Any other code is ignored without error.
            if (!string.IsNullOrWhiteSpace(languageCode) && languageNLSMap.ContainsValue(languageCode))
            {
                ChangeCurrentCultureInfo(new CultureInfo(languageCode));
            }
        }
        
        /// <summary>
        /// Set the current culture to the given language, or to the device culture when no language is given.
        /// </summary>
        /// <param name="lang"></param>
        public static void SetDefaultCultureInfo(string lang)
        {
            // Unlike ChangeCurrentCultureInfo, this always reassigns and notifies, and it accepts
            // any culture code, even one not in the map.
            CultureInfo newCulture = string.IsNullOrWhiteSpace(lang) ?  Localize.GlobalInstance.GetCurrentCultureInfo() : new CultureInfo(lang);
            CurrentCulture = newCulture;

            // resource classes
            AppResources.Culture = newCulture;
            AppResourcesDisplay.Culture = newCulture;
            WeatherResources.Culture = CurrentCulture;

            Localize.GlobalInstance.SetCurrentCultureInfo(CurrentCulture);
            CultureResources.Instance.CultureChanged(CurrentCulture);
        }

        /// <summary>
        /// Get the (Full)Month Name according to Current Culturesetting. (e.g. January)
        /// </summary>
        /// <param name="month">The number of the Month w/ 1 as the first month of the year</param>
        /// <returns></returns>
        public static string GetCultureMonthName(int month)
        {
            return CurrentCulture.DateTimeFormat.GetMonthName(month);
        }

        /// <summary>
        /// Get the (Full)Day Name according to Current Culturesetting. (e.g. Monday)
        /// </summary>
        /// <param name="day">The Day of the Week</param>
        /// <returns></returns>
        public static string GetCultureFullDayName(DayOfWeek day, bool firstUpperCase = false)
        {
            // An empty day name would throw in the first-character helpers.
            return (firstUpperCase ? GetFirstCharUpperCase(CurrentCulture.DateTimeFormat.GetDayName(day)) : GetFirstCharLowerCase(CurrentCulture.DateTimeFormat.GetDayName(day)));
        }

        /// <summary>
        /// Gets the (Abreviated)Day Name according to Current Culturesetting. (e.g. Monday becomes Mon)
        /// </summary>
        /// <param name="day">The Day of the Week</param>
        /// <returns></returns>
        public static string GetCultureShortDayName(DayOfWeek day)
        {
            return CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day);
        }

        /// <summary>
        /// Converts the first character of the string into an uppercase representation
        /// </summary>
        /// <param name="input">The string that should have its first characted converted to uppercase representation.</param>
        /// <returns>A string, in which the first character is converted to uppercase representation</returns>
        public static string GetFirstCharUpperCase(string input)
        {
            // Throws on null or empty input, because input[0] is read directly.
            return char.ToUpper(input[0]) + input.Substring(1);
        }

        /// <summary>
        /// Converts the first character of the string into a lowercase representation
        /// </summary>
        /// <param name="input">The string that should have its first characted converted to lowercase representation.</param>
        /// <returns>A string, in which the first character is converted to lowercase representation</returns>
        public static string GetFirstCharLowerCase(string input)
        {
            // Throws on null or empty input, because input[0] is read directly.
            return char.ToLower(input[0]) + input.Substring(1);
        }

        /// <summary>
        /// Looks in AppResources first, then in AppResourcesDisplay. If the key is found in
        /// neither, or is blank, the given name is returned unchanged.
        /// </summary>
        public static string GetTagName(string categoryResKey, string origName)
        {
            string result = origName;

            if (!string.IsNullOrWhiteSpace(categoryResKey))
            {
                // A new ResourceManager is built on every call. The base name must match the
                // embedded resource name exactly, or the lookup returns null.
                ResourceManager resourceManager = new ResourceManager("DorveRex.Core.LangResources.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                string strValue = resourceManager.GetString(categoryResKey, CurrentCulture);

                if (strValue == null)
                {
                    resourceManager = new ResourceManager("DorveRex.Core.LangResources.AppResourcesDisplay", typeof(AppResourcesDisplay).GetTypeInfo().Assembly);
                    strValue = resourceManager.GetString(categoryResKey, CurrentCulture);
                }
                if (strValue != null)
                {
                    result = strValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the key itself when no translation exists, so the caller always gets a non-null
        /// string for a non-null key.
        /// </summary>
        public static string GetAppResourcesDisplayTranslation(string key)
        {
            string result = key;
            if (!string.IsNullOrWhiteSpace(key))
            {
                ResourceManager resourceManager = new ResourceManager("DorveRex.Core.LangResources.AppResourcesDisplay", typeof(AppResources).GetTypeInfo().Assembly);
                string strValue = resourceManager.GetString(key, CurrentCulture);

                if (strValue != null)
                {
                    result = strValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Icelandic maps to "is". Every other language falls back to "en-us".
        /// </summary>
        public static string ZendeskCultureCode =>
            IsIcelandic ? "is" : "en-us";
    }
}
