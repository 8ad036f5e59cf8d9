/*
 * Keeps one lazily created instance that exposes culture-specific wording resources. Each culture
 * change picks Polish, Icelandic or default resources from the culture name prefix.
 */
using System.Globalization;

namespace DorveRex.Core
{
    public class CultureResources
    {
        private static CultureResources instance;
        
        public CultureSpecificResources Resources { get; private set; }

        public static CultureResources Instance
        { 
            get {
                if (instance == null)
                {
                    // The instance is assigned before SetCultureResources runs, because that
                    // method writes through Instance; otherwise the getter would re-enter itself
                    // endlessly.
                    instance = new CultureResources();
                    SetCultureResources(CultureSettings.CurrentCulture);
                }
                return instance;
            }
        }


        private CultureResources() { }

        public void CultureChanged(CultureInfo culture)
        {
            SetCultureResources(culture);
        }

        private static void SetCultureResources(CultureInfo culture)
        {
            // Matches by prefix, so any "pl…" or "is…" name selects that language and every other
            // name gets DefaultResources.
            if (culture.Name.StartsWith("pl"))
            {
                Instance.Resources = new PolishResource();
            } 
            else if (culture.Name.StartsWith("is"))
            {
                Instance.Resources = new IcelandicResources();
            } 
            else
            {
                Instance.Resources = new DefaultResources();
            }
        }

    }
}
