/*
 * Tests the translation layer. A static constructor writes a small German-keyed CSV catalogue with
 * English and French columns and loads it into Localizer. Because the chosen language is global
 * state, Dispose sets it back to German after each test. The tests cover lookups by language and
 * context, the catalogue format, language detection and translating a WinForms form on Ui's
 * thread.
 */
using WelnoTix.Localization;
using Xunit;
using WinFormsLocalizer = WelnoTix.Localization.WinForms.Localizer;

namespace WelnoTix.Tests;

public sealed class LocalizationTests : IDisposable
{
    private static readonly string Catalogue = Path.Combine(Path.GetTempPath(), "welnotix-test-Texte.csv");

    static LocalizationTests()
    {
        // An empty French cell counts as untranslated. "Broken {2} format" cannot take one
        // argument, so TextFormat falls back to the German text. "Testansicht" has a "Menü" row
        // and a general row for context lookups.
        TextCatalog.WriteFile(Catalogue, new[]
        {
            Row("", "Testdatei öffnen", "Open test file", "Ouvrir le fichier"),
            Row("", "{0} Testeinträge", "{0} test entries", ""),
            Row("", "Kaputtes {0} Format", "Broken {2} format", ""),
            Row("Menü", "Testansicht", "Test view (menu)", ""),
            Row("", "Testansicht", "Test view", ""),
            Row("", "Testspalte", "Test column", ""),
            Row("", "Testtipp", "Test tip", ""),
            Row("", "Testname", "Test name", "Nom de test"),
        });
        Localizer.LoadFile(Catalogue);
    }

    private static TextRow Row(string context, string german, string english, string french)
    {
        var row = new TextRow { Context = context, German = german };
        row.Translations["en"] = english;
        row.Translations["fr"] = french;
        return row;
    }

    public void Dispose() => Localizer.SetLanguage("de");

    [Fact]
    public void TextsFollowTheChosenLanguageAndMissesAreListed()
    {
        Localizer.SetLanguage("en-US");
        Assert.Equal("en", L.Language);
        Assert.Equal("Open test file", L.T("Testdatei öffnen"));
        Assert.Equal("3 test entries", L.T("{0} Testeinträge", 3));
        Assert.Equal("Kaputtes 1 Format", Localizer.TextFormat("Kaputtes {0} Format", 1));
        Assert.Equal("Test view (menu)", Localizer.TranslateInContext("Menü", "Testansicht"));
        Assert.Equal("Test view", Localizer.TranslateInContext("Sonst", "Testansicht"));
        // Text missing from the catalogue comes back unchanged and is listed in Missing, which the
        // next SetLanguage clears.
        Assert.Equal("Noch nicht übersetzt", Localizer.Text("Noch nicht übersetzt"));
        Assert.Contains("Noch nicht übersetzt", Localizer.Missing);
        // The menu caption always names German and English, and adds the current language's word
        // when it is a third one.
        Assert.Equal("Sprache / Language", Localizer.LanguageMenuText());

        Localizer.SetLanguage("fr");
        Assert.Empty(Localizer.Missing);
        Assert.Equal("Sprache / Language / Langue", Localizer.LanguageMenuText());
        // An empty French cell makes TryTranslate return null, and Text then returns the German
        // key.
        Assert.Null(Localizer.TryTranslate("{0} Testeinträge"));
        Assert.Equal("{0} Testeinträge", Localizer.Text("{0} Testeinträge"));

        Localizer.SetLanguage("de");
        Assert.True(L.IsGerman);
        Assert.Null(L.TryTranslate("Testdatei öffnen"));
        Assert.Equal("Testdatei öffnen", L.T("Testdatei öffnen"));
    }

    [Fact]
    public void OtherLanguagesAreReachedWithoutChangingTheProgramLanguage()
    {
        // InLanguage and For reach other languages without changing the current one. A region
        // suffix is dropped, and an unknown code falls back to German.
        Assert.Equal("Ouvrir le fichier", Localizer.InLanguage("fr-CA", "Testdatei öffnen"));
        Assert.Equal("Testdatei öffnen", Localizer.InLanguage("xx", "Testdatei öffnen"));
        Assert.Equal("2 test entries", Localizer.For("en").TextFormat("{0} Testeinträge", 2));
        Assert.Equal("de", Localizer.For("xx").Language);
        Assert.Equal(new[] { "Open test file", "Ouvrir le fichier", "Testdatei öffnen" }, Localizer.AllTranslations("Testdatei öffnen").OrderBy(t => t));
        Assert.True(L.IsGerman);
    }

    [Fact]
    public void CatalogueKeepsQuotesSeparatorsAndLineBreaks()
    {
        // The row holds a semicolon, quotes, a line break, a backslash and a tab, and the English
        // cell has outer spaces; all of these must survive Write and Read.
        var row = Row("Ort; Zeile", "Er sagte \"ja\";\nund C:\\temp\tdann", " Leerzeichen ", "");
        row.Note = "Hinweis";
        var writer = new StringWriter();
        TextCatalog.Write(writer, new[] { row });
        var back = TextCatalog.Read(new StringReader(writer.ToString())).Single();
        Assert.Equal(row.Context, back.Context);
        Assert.Equal(row.German, back.German);
        Assert.Equal(" Leerzeichen ", back.Translations["en"]);
        Assert.Equal("Hinweis", back.Note);

        // Column order and header case are free, "hinweis" is the note column, and a trailing
        // blank line adds no row.
        var moved = TextCatalog.Read(new StringReader("hinweis;EN;De\r\nN;hello;hallo\r\n\r\n"));
        Assert.Equal(("hallo", "hello"), (moved.Single().German, moved.Single().Translations["en"]));
        // A header with no German column is rejected with FormatException.
        Assert.Throws<FormatException>(() => TextCatalog.Read(new StringReader("en;fr\r\na;b")));
        Assert.Equal("Test name", TextCatalog.ReadFile(Catalogue).Single(r => r.German == "Testname").Translations["en"]);
    }

    [Theory]
    [InlineData("Guten Tag, ich habe eine Frage zu dem Programm und bitte um Hilfe.", "de")]
    [InlineData("Здравствуйте, у меня вопрос", "ru")]
    [InlineData("这个程序非常好用谢谢你们", "zh")]
    [InlineData("Hallo Welt", null)]
    [InlineData("ist das gut", null)]
    [InlineData("the und the und", null)]
    public void DetectorNeedsEnoughLettersWordsAndALead(string text, string? expected)
        => Assert.Equal(expected, LanguageDetector.Detect(text));

    [Fact]
    public void DetectorKeepsToTheCandidates()
    {
        // Candidates limit the answer: Russian text among German and English gives null, and the
        // regional "de-AT" still yields "de".
        Assert.Null(LanguageDetector.Detect("Здравствуйте, у меня вопрос", new[] { "de", "en" }));
        Assert.Equal("de", LanguageDetector.Detect("Das ist nicht gut und das ist nicht schön", new[] { "de-AT" }));
    }

    [Fact]
    public void ApplyTranslatesAFormWithMenuTooltipAndColumns()
    {
        // The form must be built on Ui's single STA thread, so the whole body runs there.
        Ui.Run(() =>
        {
            Localizer.SetLanguage("en");
            using var form = new TestForm();
            // The title, menu, tooltip, label and column are translated with their trailing "…" or
            // ":" kept. The TextBox text and data-bound items stay as they are, and Localize
            // receives the translate function.
            WinFormsLocalizer.Apply(form);
            Assert.Equal("Test view", form.Text);
            Assert.Equal("Open test file…", form.MenuItem.Text);
            Assert.Equal("Test tip", form.Tip.GetToolTip(form.Label));
            Assert.Equal("Test name:", form.Label.Text);
            Assert.Equal("Test column", form.List.Columns[0].Text);
            Assert.Equal("Testname", form.Box.Text);
            Assert.Equal("Test name", form.Combo.Items[0]);
            Assert.Equal("Testname", form.Bound.Items[0]);
            Assert.Equal("Test name", form.Custom);

            Localizer.SetLanguage("fr");
            // French puts a space before a trailing colon, "..." is kept, the '&' mnemonic is
            // dropped, and null becomes an empty string.
            Assert.Equal("Nom de test :", WinFormsLocalizer.Translate("Testname:"));
            Assert.Equal("Nom de test...", WinFormsLocalizer.Translate("Testname..."));
            Assert.Equal("Nom de test", WinFormsLocalizer.Translate("Test&name"));
            Assert.Equal("", WinFormsLocalizer.Translate(null!));
        });
    }

    private sealed class TestForm : Form, WelnoTix.Localization.WinForms.ILocalizable
    {
        public readonly ToolTip Tip = new();
        public readonly ToolStripMenuItem MenuItem = new("Testdatei öffnen…");
        public readonly Label Label = new() { Text = "Testname:" };
        public readonly TextBox Box = new() { Text = "Testname" };
        public readonly ComboBox Combo = new() { DropDownStyle = ComboBoxStyle.DropDownList };
        public readonly ComboBox Bound = new() { DropDownStyle = ComboBoxStyle.DropDownList };
        public readonly ListView List = new();
        public string Custom = "Testname";

        public TestForm()
        {
            Text = "Testansicht";
            var menu = new MenuStrip();
            menu.Items.Add(MenuItem);
            Tip.SetToolTip(Label, "Testtipp");
            Combo.Items.Add("Testname");
            List.Columns.Add("Testspalte");
            Controls.AddRange(new Control[] { menu, Label, Box, Combo, Bound, List });
            // Assigned after the control is added, so Bound's item comes from the binding rather
            // than from Items.Add.
            Bound.DataSource = new List<string> { "Testname" };
        }

        public void Localize(Func<string, string> translate) => Custom = translate(Custom);
    }
}
