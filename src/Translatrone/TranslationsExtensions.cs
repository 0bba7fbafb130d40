/*
 * Constants for the markers that LanguageFile.ProcessFile recognises and related formatting, plus
 * a string extension that returns a key's first translation, falling back to the key itself.
 */
using TMPro;
using UnityEngine;

namespace Translatrone
{
    public static class TranslationsExtensions
    {
        public const string CustomLineBreak = "<LB>";
        public const string CustomWordSeparatorBreak = "<WRD>";

        public const string CommentTag = "//";
        public const string TranslationKeyTag = "###";
        public const string OriginalModeTag = "##original";
        public const string TranslationModeTag = "##translation";
        public const string NextEntryTag = "#";

        public const string LineEnd = "<br>\n";
        public const char DynamicValueTag = '*';

        private const string InternalColors = "8C8C8C";
        private const string TranslationColors = "000000";

        private const string FieldsCSVFilesPath = "/TranslatroneData/";

        /// <summary>
        /// Reads CurrentRecordFile from a TranslationsManagerData asset in Resources, and uses
        /// "_Recorded" when that asset can't be loaded.
        /// </summary>
        private static string GetFileName()
        {
            var settings = Resources.Load<TranslationsManagerData>("TranslationsManagerData");
            if (!settings)
                return "_Recorded";

            return settings.CurrentRecordFile;
        }

        public static string Translate(this string key)
        {
            // A missing key returns the key itself, so "Play".Translate() gives "Play" when no
            // translation exists.
            if (!TranslationsManager.TryGetTranslation(key, out string[] result))
                return key;
            
            return result[0];
        }
    }
}
