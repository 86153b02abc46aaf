/*
 * Exposes two appSettings values, read again on every access; a missing key yields null.
 */
using System.Configuration;

namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        public static string SystemUserCode
        {
            get { return ConfigurationManager.AppSettings["SystemUserCode"]; }
        }

        public static string SystemCompanyCode
        {
            get { return ConfigurationManager.AppSettings["SystemCompanyCode"]; }
        }
    }
}
