/*
 * Tests for localized text: which language's strings and fonts are used, falling back to English,
 * overwriting keys, and the Chinese line wrapping and kerning components. Some tests read labels
 * from the running app's views through View from NavigationTests; others build a bare label with
 * Label.
 */
using SpacecraftAR.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SpacecraftAR.Tests.NavigationTests;

namespace SpacecraftAR.Tests
{
    public class LocalizationTests : World
    {
        [Fact]
        public void ChinesePhoneGetsChineseTextAndFontsWithWrappedKernedLines()
        {
            Application.systemLanguage = SystemLanguage.ChineseSimplified;
            // Scene.Build skips Start's waits, so the texts are not loaded yet. Half a second
            // later they are in place.
            Scene.Build();
            Assert.False(Scene.Localization.HasLocalizedText("INFO"));
            Engine.RunSeconds(0.5f);
            var screen = Play("screen");
            // The Mars card name has no Chinese text and falls back to English, while its
            // description is Chinese.
            Assert.Contains("Carousel Item (0)/Text/Name: Mars", screen);
            Assert.Contains("Carousel Item (0)/Text/Description: 探索红色星球", screen);
            Assert.Contains("SelectMissionView/Navbar/InfoButton/Label: 信息", screen);
            Assert.Same(Scene.ChineseFont, Player.Find("InfoButton/Label").GetComponent<Text>().font);
            // Screen text writes line breaks as \n, so the long description is wrapped after 光.
            Assert.Contains("Carousel Item (2)/Text/Description: 飞向木星和土星，探访遥远的外行星及卫星和光\\n环，揭开太阳系边缘的秘密", Play("tap RightArrow"));

            Play("tap InfoButton");
            var content = View("AppInfoView").transform.Find("Scroll/Content/List").GetChild(1).Find("Content").GetComponent<Text>();
            Assert.Equal("选择任务和航天器，缓慢移动手机直到找到地面，然后\n点击放置航天器。点击“实际尺寸”可查看其真实大小。", content.text);
            // One break in the text gives a single kerning entry.
            var line = Assert.Single(content.GetComponent<ChineseTextKerning>().LineKerningList);
            // With six mesh vertices per character, index (BreakCharacterIndex - 1) * 6 + 2 is a
            // vertex of the last character before the break. Width therefore spans the kerned
            // first line, which must exceed the entry's LineWidth by at least 30.
            var width = content.Mesh[(line.BreakCharacterIndex - 1) * 6 + 2].position.x - content.Mesh[0].position.x;
            Assert.InRange(width, line.LineWidth + 30, 1000f);
        }

        [Theory]
        [InlineData(false, SystemLanguage.ChineseSimplified, "INFO", "信息")]
        [InlineData(false, SystemLanguage.ChineseSimplified, "CARD_TITLE_MARS", "Mars")]
        [InlineData(false, SystemLanguage.ChineseSimplified, "NO_SUCH_KEY", "")]
        [InlineData(true, SystemLanguage.English, "INFO", "信息")]
        public void TextIsLookedUpInTheCurrentLanguageThenInEnglishElseEmpty(bool overrideChinese, SystemLanguage phone, string key, string text)
        {
            Start();
            Application.systemLanguage = phone;
            // Lookup uses the override language when enabled, else the phone's language, then
            // English, and otherwise returns an empty string. For example, CARD_TITLE_MARS on a
            // Chinese phone gives the English "Mars".
            Scene.Set(Scene.Localization, "useOverrideLanguage", overrideChinese, "overrideLanguage", SystemLanguage.ChineseSimplified);
            Assert.Equal(text, Scene.Localization.GetLocalizedText(key));
        }

        [Fact]
        public void AddedItemOverwritesAnExistingKey()
        {
            Start();
            Scene.Localization.AddLocalizationItem(SystemLanguage.English, "INFO", "More");
            Assert.Equal("More", Scene.Localization.GetLocalizedText("INFO"));
            // Overwriting logs a warning instead of throwing.
            Assert.Contains("Warning: Overwriting key 'INFO' with a new value.", Debug.Lines);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void LocalizedTextKeepsItsAuthoredTextForAMissingKeyAndItsFontFollowsTheLanguage()
        {
            Start();
            var label = Label("Authored");
            Scene.Add<LocalizedFont>(label.gameObject, "fonts", new[] { new LocalizedFont.LocalizationFontAsset { Language = SystemLanguage.ChineseSimplified, Font = Scene.ChineseFont } });
            // A missing key leaves the authored text in place.
            var localized = Scene.Add<LocalizedText>(label.gameObject, "key", "NO_SUCH_KEY");
            var original = label.font;
            Engine.Frame();
            Assert.Equal("Authored", label.text);

            Application.systemLanguage = SystemLanguage.ChineseSimplified;
            // UpdateText picks the font listed for the language and restores the label's original
            // font for any unlisted language, such as French.
            localized.UpdateText(SystemLanguage.ChineseSimplified, "中文");
            Assert.Same(Scene.ChineseFont, label.font);
            Application.systemLanguage = SystemLanguage.French;
            localized.UpdateText(SystemLanguage.French, "Français");
            Assert.Same(original, label.font);
            Assert.Equal("Français", label.text);
            Application.systemLanguage = SystemLanguage.ChineseSimplified;
            localized.UpdateText(SystemLanguage.ChineseSimplified, "中文");
            Assert.Same(Scene.ChineseFont, label.font);
        }

        [Theory]
        [InlineData("一二三四，五", "一二三\n四，五")]
        [InlineData("一二三（四）", "一二三\n（四）")]
        [InlineData("一二三 abcd", "一二三 \nabcd")]
        public void ChineseTextTestWrapsItsTextByTheLineBreakRules(string authored, string wrapped)
        {
            var label = Label(authored);
            // On this label, a comma may not start a line, an opening bracket moves to the next
            // line with its text, and a Latin word moves whole, leaving the space at the end of
            // the first line.
            label.gameObject.AddComponent<ChineseTextTest>();
            Engine.Frame();
            Assert.Equal(wrapped, label.text);
        }

        /// <summary>
        /// A fixed 200 by 100 Arial label at size 40, so each wrapping case measures the same way.
        /// </summary>
        private static Text Label(string text)
        {
            var go = new GameObject("Label", typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
            var label = go.AddComponent<Text>();
            label.font = new Font("Arial");
            label.fontSize = 40;
            label.text = text;
            return label;
        }
    }
}
