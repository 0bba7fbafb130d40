/*
 * Holds one language's settings as an asset: the language, font swaps, image translations and a
 * list of text files that are parsed into a key-to-entries dictionary. GetTranslationsDictionary
 * clears the shared compoundTranslations list, passes each file's text through ProcessFile, and
 * then copies the list into a dictionary. ProcessFile is a line-based parser driven by the tag
 * constants in TranslationsExtensions. Only the text after a ##translation tag is kept. Text under
 * ##original is skipped.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Translatrone
{
    [CreateAssetMenu(fileName = "Language", menuName = "LORBEVEL/Translation")]
    public class LanguageFile : ScriptableObject
    {
        [SerializeField] private Language _language;
        [SerializeField] private FontReplacement[] _fontReplacements;
        /// <summary>
        /// Each object's ToString() is taken as the raw text to parse, and files are processed in
        /// array order.
        /// </summary>
        [SerializeField] private Object[] _compoundTranslationsFiles;
        [SerializeField] private ImageTranslation[] _imageTranslations;

        /// <summary>
        /// A scratch list that every GetTranslationsDictionary call refills; it is cleared first so
        /// repeated calls don't pile up old results.
        /// </summary>
        private List<CompoundTranslation> compoundTranslations = new List<CompoundTranslation>();

        public Language Language => _language;
        public FontReplacement[] FontReplacements => _fontReplacements;
        public ImageTranslation[] ImageTranslations => _imageTranslations;

        public Dictionary<string, string[]> GetTranslationsDictionary()
        {
            // With no files assigned the result is null rather than empty, so callers must handle
            // null; an empty array gives an empty dictionary.
            if (_compoundTranslationsFiles == null)
                return null;
            
            var result = new Dictionary<string, string[]>();

            compoundTranslations.Clear();
                
            for (var i = 0; i < _compoundTranslationsFiles.Length; i++)
            {
                ProcessFile(_compoundTranslationsFiles[i].ToString(), ref compoundTranslations);
            }

            for (var i = 0; i < compoundTranslations.Count; i++)
            {
                // When a key repeats, the first occurrence in file order wins and later ones are
                // dropped silently.
                if (!result.ContainsKey(compoundTranslations[i].key))
                    result.Add(compoundTranslations[i].key, compoundTranslations[i].entries);
            }

            return result;
        }

        public Dictionary<TMP_FontAsset, TMP_FontAsset> GetFontReplacementsDictionary()
        {
            var result = new Dictionary<TMP_FontAsset, TMP_FontAsset>();

            // Dictionary.Add throws if two replacements share the same fontIn, so each source font
            // may appear only once.
            for (var i = 0; i < _fontReplacements.Length; i++)
            {
                result.Add(_fontReplacements[i].fontIn, _fontReplacements[i].fontOut);
            }

            return result;
        }

        /// <summary>
        /// A key's text is stored only when a later ### line is reached. A file should therefore
        /// end with a bare ### line, which flushes the last key and stops parsing. Lines between
        /// ##original and the next ##translation are ignored.
        /// </summary>
        private void ProcessFile(string rawText, ref List<CompoundTranslation> result)
        {
            // Splitting on both \n and \r with RemoveEmptyEntries handles CRLF files and drops
            // blank lines entirely, so a blank line cannot separate entries.
            var lines = rawText.Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            var lineTranslationKey = string.Empty;
            var currentLine = string.Empty;

            var entries = new List<string>();

            var isReadingOriginal = false;
            var wasPreviousLineEmpty = false;

            for (var k = 0; k < lines.Length; k++)
            {
                // The tag is the first space-separated token: "### menu_play" gives tag "###" and
                // key "menu_play".
                var sectionsInLine = lines[k].Trim().Split(' ');
                if (IsSkipLineTag(sectionsInLine[0].Trim()))
                    continue;

                var tag = sectionsInLine[0].Trim();

                // The mode is switched before the skip check, so the ##original line itself is
                // skipped, while the ##translation line reaches its own switch case.
                if (tag == TranslationsExtensions.OriginalModeTag)
                    isReadingOriginal = true;
                else if (tag == TranslationsExtensions.TranslationModeTag)
                    isReadingOriginal = false;

                if (isReadingOriginal)
                    continue;

                switch (tag)
                {
                    case TranslationsExtensions.TranslationKeyTag:
                        // Flushes the previous key. Trace: "### a", "Hello", "#", "World", "### b"
                        // stores key a with entries ["Hello", "World"], with "World" added here.
                        if (lineTranslationKey != string.Empty)
                        {
                            entries.Add(currentLine);
                            currentLine = string.Empty;
                            result.Add(new CompoundTranslation(lineTranslationKey, entries.ToArray()));
                            entries.Clear();
                        }
                        // Anything after a bare ### in the same file is never read.
                        if (sectionsInLine.Length == 1) // This is an empty Translation Key
                            return;
                        // Only the second token is used, so words after the key on the same line
                        // are ignored.
                        lineTranslationKey = sectionsInLine[1].Trim();
                        wasPreviousLineEmpty = false;
                        break;
                    case TranslationsExtensions.NextEntryTag:
                        entries.Add(currentLine);
                        currentLine = string.Empty;
                        wasPreviousLineEmpty = false;
                        break;
                    case TranslationsExtensions.TranslationModeTag:
                        wasPreviousLineEmpty = false;
                        break;
                    default:

                        // Despite its name, the flag means a text line was already appended. "Line
                        // one" then "Line two" becomes "Line one\nLine two". The line is appended
                        // untrimmed.
                        if (wasPreviousLineEmpty) currentLine += "\n";
                        currentLine += lines[k];

                        wasPreviousLineEmpty = true;
                        break;
                }
            }
        }

        /// <summary>
        /// A line is skipped when its first token is empty, starts with a line break, or is exactly
        /// "//". "//note" with no space is not treated as a comment.
        /// </summary>
        private bool IsSkipLineTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return true;

            var characters = tag.ToCharArray();

            if (characters[0] == '\n' || characters[0] == '\r') return true;

            if (tag == TranslationsExtensions.CommentTag) return true;

            return false;
        }
    }
}
