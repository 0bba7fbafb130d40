/*
 * Settings asset for the translation manager, holding the language files, a debug flag for missing
 * translations, and the display names and default font for language options. The asset's default
 * file name matches the name the manager loads from Resources.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Translatrone
{
    [CreateAssetMenu(fileName = nameof(TranslationsManagerData), menuName = "LORBEVEL/" + nameof(TranslationsManagerData), order = 1)]
    public class TranslationsManagerData : ScriptableObject
    {
        [SerializeField] private string _currentRecordFile = "_Recorded";

        [SerializeField] private bool _debugMissingTranslations;

        [SerializeField] private List<LanguageFile> _languageFiles;

        [SerializeField] private TMP_FontAsset translatedLangNamesDefaultFont;

        [SerializeField] private OptionsLanguageNameWrapper[] translatedLanguageNames;

        public bool DebugMissingTranslations { get => _debugMissingTranslations; }
        /// <summary>
        /// Returns a fresh array copy on each access, so callers can't alter the list through it.
        /// </summary>
        public LanguageFile[] LanguageFiles { get => _languageFiles.ToArray(); }
        public string CurrentRecordFile { get => _currentRecordFile; }
        public TMP_FontAsset TranslatedLangNamesDefaultFont { get => translatedLangNamesDefaultFont; }
        public OptionsLanguageNameWrapper[] TranslatedLanguageNames { get => translatedLanguageNames; }

        private void OnValidate()
        {
            // Compares counts only, so a name list that matches in length but covers other
            // languages still passes.
            if (translatedLanguageNames.Length != _languageFiles.Count) Debug.LogWarning("Every language should have language name wrapper!");
        }

        public void Cleanup()
        {
            // Removes null and destroyed entries while keeping their order.
            var validLanguageFiles = new List<LanguageFile>();

            if (_languageFiles != null)
            {
                foreach (var languageFile in _languageFiles)
                {
                    if (languageFile) validLanguageFiles.Add(languageFile);
                }
                _languageFiles = validLanguageFiles;
            }
        }

        public void AddLanguageFile(LanguageFile languageFile)
        {
            // A duplicate file is ignored with a warning.
            if (_languageFiles.Contains(languageFile))
            {
                Debug.LogWarning("Language file already added!");
                return;
            }
            _languageFiles.Add(languageFile);
        }
    }
}
