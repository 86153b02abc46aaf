/*
 * Picks the culture from the browser's most preferred language, or null when none can be used.
 */
using System.Globalization;
using System.Web;

namespace Fenlalio.CommonLibrary.MvcLib.Helpers
{
    public static class MvcCultureHelper
    {
        public static CultureInfo ResolveBrowserLanguage()
        {
            string[] userLanguages = HttpContext.Current.Request.UserLanguages;
            if (userLanguages == null || userLanguages.Length == 0)
                return null;

            try
            {
                // Quality weights are stripped from the first entry, so "en-US;q=0.8" becomes
                // "en-US".
                return CultureInfo.GetCultureInfo(userLanguages[0].Split(';')[0].Trim());
            }
            catch (CultureNotFoundException)
            {
                // An unknown culture name gives null instead of an exception.
                return null;
            }
        }
    }
}
