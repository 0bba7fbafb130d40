/*
 * Serves translated texts, sprites and font replacements from a singleton that is built on first
 * use, loads its settings asset from Resources and survives scene loads. SetLanguage picks the
 * language file, rebuilds the text, image and font lookups from it, marks the language as set and
 * raises OnLanguageSet. Text and font lookups return false until SetLanguage has run once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Translatrone
{
    public class TranslationsManager : MonoBehaviour
    {
        private static TranslationsManager _instance;
        /// <summary>
        /// Builds the manager on first access; since the check uses Unity's object test, a
        /// destroyed instance is also replaced by a new one.
        /// </summary>
        private static TranslationsManager Instance
        {
            get
            {
                if (!_instance)
                    return CreateInstance();

                return _instance;
            }
        }

        private bool languageSet = false;

        private TranslationsManagerData _dataFile;
        private LanguageFile _currentTranslationFile;

        // Image translations
        private ImageTranslation[] _imageTranslations;

        // Texts translations
        private Dictionary<string, string[]> translationsDictionary;
        private Dictionary<TMP_FontAsset, TMP_FontAsset> fontReplacementDictionary;

        // Texts in options menu
        private Dictionary<Language, OptionsLanguageNameWrapper> languageNamesDictionary;

        /// <summary>
        /// Holds the requested language even when no file exists for it, so it can differ from the
        /// file actually in use.
        /// </summary>
        public Language Language { get; private set; }

        public static event Action OnLanguageSet;

        public static Language[] GetAvailableTranslations()
        {
            List<Language> availableTranslations = new List<Language>();
            foreach (var translationData in Instance._dataFile.LanguageFiles)
            {
                availableTranslations.Add(translationData.Language);
            }
            return availableTranslations.ToArray();
        }

        public static void SetLanguage(Language language)
        {
            Instance.Language = language;

            LanguageFile translationFile =
                Instance._dataFile.LanguageFiles.Where(e => e.Language == language).FirstOrDefault();

            // With no matching file, the previous current file stays. For example,
            // SetLanguage(Korean) without a Korean file sets Language to Korean but keeps serving
            // the earlier texts, sprites and fonts.
            if(translationFile)
            {
                Instance._currentTranslationFile = translationFile;
            }
            
            if(!translationFile && Instance._dataFile.DebugMissingTranslations)
                Debug.LogWarning(string.Format("{0} not found. Check translations", language));

            Instance._imageTranslations = Instance._currentTranslationFile.ImageTranslations;
            Instance.translationsDictionary = Instance._currentTranslationFile.GetTranslationsDictionary();
            Instance.fontReplacementDictionary = Instance._currentTranslationFile.GetFontReplacementsDictionary();

            // Set before the event, so that the fields answering it already find their translations.
            Instance.languageSet = true;
            OnLanguageSet?.Invoke();
        }

        /// <summary>
        /// Returns every string stored for the key. It fails before the first SetLanguage or on an
        /// unknown key, and warns only in the editor with debugging on.
        /// </summary>
        public static bool TryGetTranslation(string key, out string[] result)
        {
            result = null;

            if (!Instance.languageSet) return false;

            if(!Instance.translationsDictionary.ContainsKey(key))
            {
                if(Instance._dataFile.DebugMissingTranslations && Application.isEditor)
                    Debug.LogWarning("Translation for " + key + " was not found!");
                return false;
            }
            
            result = Instance.translationsDictionary[key];
            return true;
        }

        public static bool TryGetTranslation(string identifier, out Sprite translatedSprite)
        {
            translatedSprite = null;

            if (string.IsNullOrEmpty(identifier)) return false;
            // Image lookups don't check languageSet; before the first SetLanguage the image array
            // is still null, so this returns false without a warning.
            if (object.Equals(Instance._imageTranslations, null)) return false;

            // Keys match by ordinal, case-sensitive string comparison, and the first entry with
            // the key wins.
            var imageTranslation = Instance._imageTranslations.Where(t => object.Equals(t.key, identifier)).FirstOrDefault();

            var valid = !object.Equals(imageTranslation, null);

            if (valid)
            {
                translatedSprite = imageTranslation.sprite;
            }

            if (!valid && Instance._dataFile.DebugMissingTranslations)
                Debug.LogWarning($"Translation for {identifier} sprite was not found!");

            return valid;
        }

        public static bool TryGetFont(TMP_FontAsset fontIn, out TMP_FontAsset fontOut)
        {
            // Starts as the input font, so callers can use fontOut unchanged when no replacement
            // exists.
            fontOut = fontIn;
            if (!Instance.languageSet) return false;

            if (!Instance.fontReplacementDictionary.ContainsKey(fontIn)) 
                return false;

            fontOut = Instance.fontReplacementDictionary[fontIn];
            return true;
        }

        public static OptionsLanguageNameWrapper GetLanguageName(Language language)
        {
            // Without a configured name wrapper, a new one is built on each call from the default
            // font and the enum name, e.g. "PortugueseBrasil" for Language.PortugueseBrasil.
            if (Instance.languageNamesDictionary == null || !Instance.languageNamesDictionary.ContainsKey(language))
            {
                var languageNameWrapper = new OptionsLanguageNameWrapper();
                languageNameWrapper.font = Instance._dataFile.TranslatedLangNamesDefaultFont;
                languageNameWrapper.language = language;
                languageNameWrapper.languageName = language.ToString();
                return languageNameWrapper;
            }
            else 
            {
                return Instance.languageNamesDictionary[language];
            }
        }

        private static TranslationsManager CreateInstance()
        {
            GameObject managerObject = new GameObject("TranslationsManager");
            _instance = managerObject.AddComponent<TranslationsManager>();

            _instance._dataFile = Resources.Load<TranslationsManagerData>(nameof(TranslationsManagerData));

            if (!_instance._dataFile)
                Debug.LogError("TRANSLATIONS MANAGER DATA FILE NOT FOUND!");

            if (_instance._dataFile.LanguageFiles.Length.Equals(0))
                Debug.LogError("NO TRANSLATIONS ADDED!");
            else
                _instance._currentTranslationFile = _instance._dataFile.LanguageFiles[0];

            _instance.languageNamesDictionary = new Dictionary<Language, OptionsLanguageNameWrapper>();

            // Dictionary.Add throws if two wrappers name the same language.
            for (int i = 0; i < _instance._dataFile.TranslatedLanguageNames.Length; i++)
                _instance.languageNamesDictionary.Add(_instance._dataFile.TranslatedLanguageNames[i].language, _instance._dataFile.TranslatedLanguageNames[i]);

            // Keeps the manager, its loaded data and the chosen language across scene loads.
            DontDestroyOnLoad(_instance.gameObject);

            return _instance;
        }
    }
}
