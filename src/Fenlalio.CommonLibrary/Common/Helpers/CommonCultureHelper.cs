/*
 * A process-wide list of allowed language codes; TranslatorManager.LoadLanguages fills it.
 */
namespace Fenlalio.CommonLibrary.Common.Helpers
{
    public static class CommonCultureHelper
    {
        public static string[] AllowedLanguageCodes { get; set; }
    }
}
