/*
 * Localizes guestbook titles: if a title starts with the {{Visit}} placeholder, then " - " and a
 * name, both placeholders are replaced with resource text; any other title is returned unchanged.
 */
using System.Text.RegularExpressions;

namespace DorveRex.Core.Business
{
    public class GuestbookTitle
    {
        public static Regex regex = new Regex(@"^{{(Visit)}}\s-\s[\w\s]+[{{AndOthers}}]*", RegexOptions.Compiled);

        public static string Parse(string rawTitle)
        {
            if (regex.IsMatch(rawTitle))
            {
                rawTitle = Regex.Replace(rawTitle, "{{Visit}}", AppResources.Visit);
                rawTitle = Regex.Replace(rawTitle, "{{AndOthers}}", AppResources.andOthers);
            }

            return rawTitle;
        }
    }
}
