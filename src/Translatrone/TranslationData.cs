/*
 * Serializable data shapes for translation: a key paired with a sprite, a key with an ordered
 * array of text entries, a language with its display name and font, and a source font paired with
 * its replacement.
 */
using TMPro;
using UnityEngine;

namespace Translatrone
{
    [System.Serializable]
    public class ImageTranslation
    {
        public string key;
        public Sprite sprite;
    }

    [System.Serializable]
    public class CompoundTranslation
    {
        public string key;
        [TextArea]
        public string[] entries;

        public CompoundTranslation(string key, string[] entries)
        {
            this.key = key;
            this.entries = entries;
        }
    }

    [System.Serializable]
    public class OptionsLanguageNameWrapper
    {
        public Language language;
        public string languageName;
        public TMP_FontAsset font;
    }

    [System.Serializable]
    public class FontReplacement
    {
        public TMP_FontAsset fontIn;
        public TMP_FontAsset fontOut;
    }
}
