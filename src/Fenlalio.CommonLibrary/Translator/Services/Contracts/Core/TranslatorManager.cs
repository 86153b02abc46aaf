/*
 * Fills the allowed language list from configuration: all configured languages when the translator
 * runs, else only the master language.
 */
using System;
using System.Configuration;
using Fenlalio.CommonLibrary.Common.Helpers;

namespace Fenlalio.Translator.Services.Contracts.Core
{
    public static class TranslatorManager
    {
        public static void LoadLanguages(bool runTranslator)
        {
            string languages = runTranslator ? ConfigurationManager.AppSettings["Languages"] : ConfigurationManager.AppSettings["MasterLanguageCode"];
            // Empty entries are dropped, so "en,,fr" gives ["en", "fr"]. Spaces are kept, and a
            // missing setting throws.
            CommonCultureHelper.AllowedLanguageCodes = languages.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
