/*
 * Applies the current language to a text or image component on the same GameObject, looked up by
 * _fieldKey. It translates when enabled and again each time TranslationsManager.OnLanguageSet
 * fires, and it unsubscribes when disabled. AttemptTranslation checks the component kinds in a
 * fixed order and uses the first one found. For TextMeshPro it also swaps the font, using the font
 * captured in Awake as the lookup key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Translatrone
{
    public class TranslationField : MonoBehaviour
    {
        [SerializeField] private string _fieldKey = string.Empty;
        [SerializeField] private string _note;
        public string FieldKey => _fieldKey;
        public string Note => _note;

        /// <summary>
        /// Captured in Awake, before OnEnable first swaps anything, so the lookup key stays the
        /// authored font and can be restored later.
        /// </summary>
        private TMP_FontAsset _originalFont;

        private void Awake()
        {
            if (TryGetComponent(out TextMeshProUGUI mProText))
                _originalFont = mProText.font;
        }

        private void OnEnable()
        {
            TranslationsManager.OnLanguageSet += AttemptTranslation;
            AttemptTranslation();
        }

        private void OnDisable()
        {
            TranslationsManager.OnLanguageSet -= AttemptTranslation;
        }

        public void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor; an existing
            // key is kept.
            if (string.IsNullOrEmpty(_fieldKey)) GetKey();
        }

        [ContextMenu("Get Translation Key")]
        public void GetKey()
        {
            // The key is the absolute instance ID as text, e.g. -12345 becomes "12345".
            _fieldKey = Mathf.Abs(GetInstanceID()).ToString();
        }

        public void AttemptTranslation()
        {
            if (TryGetComponent(out TextMeshProUGUI textMeshPro))
            {
                Translate(textMeshPro);
                return;
            }

            if (TryGetComponent(out Text text))
            {
                Translate(text);
                return;
            }

            if (TryGetComponent(out SpriteRenderer spriteRenderer))
            {
                Translate(spriteRenderer);
                return;
            }

            if (TryGetComponent(out Image image))
            {
                Translate(image);
                return;
            }

            Debug.LogWarning($"Correct component not found");
        }

        private void Translate(TextMeshProUGUI component)
        {
            // The key "-" skips text replacement but still applies the font swap. Only the first
            // entry of a translation is shown.
            if (_fieldKey != "-" && TranslationsManager.TryGetTranslation(_fieldKey, out string[] text))
                component.text = text[0];

            // Falling back to _originalFont undoes an earlier swap when the new language has no
            // replacement for it.
            if (TranslationsManager.TryGetFont(_originalFont, out var font))
                component.font = font;
            else
                component.font = _originalFont;
        }

        private void Translate(Text component)
        {
            if (TranslationsManager.TryGetTranslation(_fieldKey, out string[] text))
                component.text = text[0];
        }

        private void Translate(SpriteRenderer component)
        {
            if (TranslationsManager.TryGetTranslation(_fieldKey, out Sprite image))
                component.sprite = image;
        }

        private void Translate(Image component)
        {
            // Setting overrideSprite leaves the Image's own sprite unchanged.
            if (TranslationsManager.TryGetTranslation(_fieldKey, out Sprite image))
                component.overrideSprite = image;
        }
    }
}
