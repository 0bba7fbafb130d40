/*
 * Checks the Translatrone translation layer through TranslationsManager, TranslationField and
 * LanguageFile. The first two tests build a TextMeshProUGUI label with a TranslationField, set its
 * private key by reflection while the object is inactive, then switch languages and read the
 * label. Those checks depend on the field reacting when it is enabled and when the language
 * changes. The parsing test gives LanguageFile one TextAsset and checks how its ### entry tags,
 * bare # separators, comment lines and ##original/##translation sections become dictionary
 * entries.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using Translatrone;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalisationTests : GameTest
    {
        [Fact]
        public void SwitchingLanguageChangesTranslatedTextsAndEnabledFields()
        {
            TranslationsManager.SetLanguage(Language.English);
            var go = new GameObject("Label");
            var label = go.AddComponent<TextMeshProUGUI>();
            // The object is deactivated before TranslationField is added so the key is in place
            // before the component's enable-time work runs; once active again the label reads
            // Warning.
            go.SetActive(false);
            var field = go.AddComponent<TranslationField>();
            typeof(TranslationField).GetField("_fieldKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field, "warning");
            go.SetActive(true);
            Assert.Equal("Warning", label.text);

            TranslationsManager.SetLanguage(Language.Polish);

            Assert.Equal("Uwaga", "warning".Translate());
            Assert.Equal("Uwaga", label.text);
            // An unknown key comes back unchanged rather than empty.
            Assert.Equal("no-such-key", "no-such-key".Translate());
        }

        [Fact]
        public void TheFirstLanguageSetReachesFieldsAnsweringTheEvent()
        {
            var go = new GameObject("Label");
            var label = go.AddComponent<TextMeshProUGUI>();
            go.SetActive(false);
            var field = go.AddComponent<TranslationField>();
            typeof(TranslationField).GetField("_fieldKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field, "Empty");
            go.SetActive(true);

            // Unlike the first test, no language is set before the field is enabled, so the Polish
            // text must reach the label through the language-change notification.
            TranslationsManager.SetLanguage(Language.Polish);

            Assert.Equal("Pusty", label.text);
        }

        [Fact]
        public void LanguageFileParsingFollowsItsTags()
        {
            const string text =
                "// a comment line\n" +
                "### first\n" +
                "Hello\n" +
                "world\n" +
                "#\n" +
                "Second entry\n" +
                "### skipped-original\n" +
                "##original\n" +
                "### inside-original\n" +
                "ignored\n" +
                "##translation\n" +
                "Kept\n" +
                "### last\n" +
                "Stored at the closing tag\n" +
                "###\n";
            var file = ScriptableObject.CreateInstance<LanguageFile>();
            typeof(LanguageFile).GetField("_compoundTranslationsFiles", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(file, new Object[] { new TextAsset(text) });

            Dictionary<string, string[]> result = file.GetTranslationsDictionary();

            // Lines of one entry are joined with \n, and a lone # starts a further string under
            // the same key.
            Assert.Equal(new[] { "Hello\nworld", "Second entry" }, result["first"]);
            // Text in the ##original block is dropped and ##translation text is kept, and a ###
            // tag inside the original section starts no entry of its own.
            Assert.Equal(new[] { "Kept" }, result["skipped-original"]);
            Assert.False(result.ContainsKey("inside-original"));
            // The final entry is stored only when the bare closing ### tag is reached.
            Assert.Equal(new[] { "Stored at the closing tag" }, result["last"]);
        }
    }
}
