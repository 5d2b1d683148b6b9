/*
 * Tests the application services facade end to end against the shared StubServer. Each test builds
 * fresh facades through Services(), which gives every facade a new product name, this test's temp
 * folder and a mail callback that records outgoing mail in _mails. UI tests run inside Ui.Run,
 * wait on asynchronous work with Ui.Pump, and read the texts the dialogs showed from Ui.Messages.
 * The constructor resets Ui and Dispose deletes the folder, so each test starts without state left
 * by another.
 */
using WelnoTix.AppServices.WinForms;
using WelnoTix.Feedback.Client;
using WelnoTix.Licensing;
using Xunit;

namespace WelnoTix.Tests;

/// <summary>
/// Shares the StubServer fixture with the other server-bound test classes; xUnit runs the classes
/// of one collection one after another, so they never use the fixture at the same time.
/// </summary>
[Collection("server")]
public sealed class AppServicesTests : IDisposable
{
    private readonly StubServer _server;
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder for licence
    /// and identity files; nothing here creates it, which is why Dispose checks that it exists.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnotix-app-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every mail handed to SendMailAsync by a facade built here is added to this list; tests use
    /// it to tell whether a request went out by mail.
    /// </summary>
    private readonly List<VendorMail> _mails = [];

    public AppServicesTests(StubServer server)
    {
        _server = server;
        // Resets the shared Ui helper so recorded state from an earlier test does not leak into
        // this one.
        Ui.Reset();
    }

    public void Dispose()
    {
        // The recursive delete also removes licence data and identity files written during the
        // test.
        if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
    }

    /// <summary>
    /// A url argument overrides both the server and the support URL, for instance to point at an
    /// unreachable address. LegacyKeyReader maps exactly the key OLD-EVA to a perpetual licence for
    /// a fixed address and returns null for any other key. SendMailAsync records the mail and
    /// answers with Testpost, which later appears in a dialog message. Each call draws a new
    /// product name from six hex characters of a GUID.
    /// </summary>
    private WelnoTixServices Services(AppFeatures features = AppFeatures.Feedback | AppFeatures.License, FeedbackAccess access = FeedbackAccess.Device,
        bool demo = false, string? url = null, bool updates = false) => new(new WelnoTixServicesOptions
    {
        Product = "App" + Guid.NewGuid().ToString("N")[..6], AppName = "Demo-App", Features = features, ServerUrl = url ?? _server.Url,
        SupportUrl = url ?? _server.Url, DataFolder = _folder, AppVersion = "3.0", FeedbackAccess = access, IsDemo = demo, OfferUpdates = updates,
        License = new LicenseClientOptions { LegacyKeyReader = k => k == "OLD-EVA" ? new LicenseKeyInfo("eva@example.org", DateTime.UtcNow, LicenseKind.Perpetual, null) : null, ReminderInterval = 1 },
        SendMailAsync = mail => { _mails.Add(mail); return Task.FromResult<string?>("Testpost"); },
    });

    [Fact]
    public void ServerUrlReachesTheLicenceClientAndStartCountsUnlicensedStarts()
    {
        var services = Services();
        // RequestAddress is not set by Services(), yet the licence client reports a fixed vendor
        // address.
        Assert.Equal(_server.Url, services.License!.Options.ServerUrl);
        Assert.Equal("support@vendor.example", services.License.Options.RequestAddress);
        // For an unlicensed start that is not a demo, Start returns true and counts the start, so
        // the first start leaves StartCount at 1.
        Assert.True(services.Start());
        Assert.Equal(1, services.License.Load().StartCount);
        // Without the License feature no licence client is built at all, and a demo facade's Start
        // returns false.
        Assert.Null(Services(AppFeatures.Feedback).License);
        Assert.False(Services(demo: true).Start());
    }

    [Fact]
    public void HelpMenuOffersTheEntriesOfTheFeatures()
    {
        Ui.Run(() =>
        {
            // Texts maps each menu item to its text, with separators as "-", so order and grouping
            // are compared as one array; null! is passed as the owner argument.
            string[] Texts(WelnoTixServices s) => s.CreateHelpMenuItems(null!).Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
            Assert.Equal(new[] { "&Vorschlag senden / Fehler melden…", "&Meine Vorschläge…" }, Texts(Services(AppFeatures.Suggestions)));
            // Support plus License gives the two support entries, then a separator, then the
            // licence entry; the default features with updates offered give nine items, separators
            // included.
            Assert.Equal(new[] { "&Supportanfrage stellen…", "Meine Supp&ortanfragen…", "-", "&Lizenz…" }, Texts(Services(AppFeatures.Support | AppFeatures.License)));
            Assert.Equal(9, Texts(Services(updates: true)).Length);
        });
    }

    [Fact]
    public void FeedbackIdentityFollowsLicenceAccessAndDemo()
    {
        Ui.Run(() =>
        {
            // Device access gives a device identity, and Email access gives a verified-email
            // identity object even before any address has been confirmed.
            Assert.Equal(FeedbackIdentityKind.Device, Services().CreateFeedbackIdentity()!.Kind);
            Assert.IsType<VerifiedEmailIdentity>(Services(access: FeedbackAccess.Email).CreateFeedbackIdentity());
            var licenceOnly = Services(access: FeedbackAccess.License);
            // With License access and no licence there is no identity, and the feedback UI carries
            // a message saying why feedback is unavailable.
            Assert.Null(licenceOnly.CreateFeedbackIdentity());
            Assert.NotNull(licenceOnly.CreateFeedbackUi().Options.UnavailableMessage);

            // Activating with the one legacy key that LegacyKeyReader accepts turns the identity
            // into a licence identity carrying the key's address, and the unavailable message goes
            // away.
            licenceOnly.License!.Activate("OLD-EVA", "eva@example.org");
            var identity = licenceOnly.CreateFeedbackIdentity()!;
            Assert.Equal((FeedbackIdentityKind.License, "eva@example.org"), (identity.Kind, identity.Email));
            Assert.Null(licenceOnly.CreateFeedbackUi().Options.UnavailableMessage);

            // A demo facade is not licensed and has no identity; rather than marking feedback
            // unavailable, it only disables sending.
            var demo = Services(access: FeedbackAccess.License, demo: true);
            Assert.False(demo.IsLicensed);
            Assert.Null(demo.CreateFeedbackIdentity());
            Assert.Null(demo.CreateFeedbackUi().Options.UnavailableMessage);
            Assert.NotNull(demo.CreateFeedbackUi().Options.SendingDisabledMessage);
        });
    }

    /// <summary>
    /// Fills in name and address, clicks request, then pumps until a message is recorded; callers
    /// read Ui.Messages[0] as the outcome of the request.
    /// </summary>
    private static void Request(LicenseDialog dialog)
    {
        Ui.Get<TextBox>(dialog, "txtName").Text = "Eva";
        Ui.Get<TextBox>(dialog, "txtEmail").Text = "eva@example.org";
        Ui.Get<Button>(dialog, "btnRequest").PerformClick();
        Ui.Pump(() => Ui.Messages.Count > 0);
    }

    [Fact]
    public void LicenceDialogShowsTheServersRefusal()
    {
        Ui.Run(() =>
        {
            var services = Services();
            using var dialog = services.CreateLicenseDialog();
            dialog.Show();
            // The plan box is filled asynchronously, so the test pumps until a plan is selected;
            // the preselected plan is yearly.
            Ui.Pump(() => Ui.Get<ComboBox>(dialog, "cboPlan").SelectedItem is not null);
            Assert.Equal("yearly", ((LicensePlanInfo)Ui.Get<ComboBox>(dialog, "cboPlan").SelectedItem).Id);
            Assert.StartsWith("Nicht lizenziert", Ui.Get<Label>(dialog, "lblState").Text);
            // Clicking with the fields still empty produces a message asking for a valid e-mail
            // address.
            Ui.Get<Button>(dialog, "btnRequest").PerformClick();
            Ui.Pump(() => Ui.Messages.Count > 0);
            Assert.Contains("gültige E-Mail-Adresse", Ui.Messages[0]);
            Ui.Messages.Clear();
            // With valid fields the server refuses to issue licences. The dialog shows that
            // refusal, saves name, plan and request time into the licence data, and a refusal from
            // a reachable server does not fall back to mail.
            Request(dialog);
            Assert.Contains("Dieser Server stellt keine Lizenzen aus", Ui.Messages[0]);
            var saved = services.License!.Load();
            Assert.Equal(("Eva", "yearly"), (saved.Name, saved.Plan));
            Assert.NotNull(saved.RequestedUtc);
            Assert.Empty(_mails);

            // This second dialog is closed right after the click. Pumping for two seconds
            // afterwards shows that the pending request neither mails nor shows a message once its
            // dialog is gone.
            using var closed = services.CreateLicenseDialog();
            closed.Show();
            Ui.Pump(() => Ui.Get<ComboBox>(closed, "cboPlan").SelectedItem is not null);
            Ui.Messages.Clear();
            Ui.Get<Button>(closed, "btnRequest").PerformClick();
            closed.Close();
            var end = DateTime.UtcNow.AddSeconds(2);
            Ui.Pump(() => DateTime.UtcNow > end);
            Assert.Empty(_mails);
            Assert.Empty(Ui.Messages);
        });
    }

    [Fact]
    public void LicenceDialogMailsTheRequestWhenTheApiIsUnreachable()
    {
        Ui.Run(() =>
        {
            // The unreachable address makes the licence API call fail, which sends the request by
            // mail instead.
            var services = Services(url: "http://127.0.0.1:1");
            // With plan trial already saved, the test waits for the plan box to become disabled
            // before requesting.
            services.License!.Save(new LicenseData { Plan = "trial" });
            using var dialog = services.CreateLicenseDialog();
            dialog.Show();
            Ui.Pump(() => !Ui.Get<ComboBox>(dialog, "cboPlan").Enabled);
            Request(dialog);
            // Exactly one mail goes to the vendor address, with the user's address as reply-to and
            // name and plan in the text. The confirmation message includes the Testpost reply from
            // SendMailAsync.
            var mail = Assert.Single(_mails);
            Assert.Equal(("support@vendor.example", "eva@example.org"), (mail.To, mail.ReplyToEmail));
            Assert.Contains("Name: Eva", mail.Text);
            Assert.Contains("Lizenzform: trial", mail.Text);
            Assert.Contains("Testpost", Ui.Messages[0]);
        });
    }

    [Fact]
    public void KeyDialogKeepsARefusedKeyOpenAndTakesAValidOne()
    {
        Ui.Run(() =>
        {
            var services = Services();
            using var dialog = services.CreateLicenseKeyDialog("eva@example.org");
            dialog.Show();
            // The client refuses this key: a message appears, the dialog result stays None so the
            // dialog stays open, and nothing gets licensed.
            Ui.Get<TextBox>(dialog, "txtKey").Text = "DCL-eA.eA";
            Ui.Get<Button>(dialog, "btnOk").PerformClick();
            Ui.Pump(() => Ui.Messages.Count > 0);
            Assert.Equal(DialogResult.None, dialog.DialogResult);
            Assert.False(services.IsLicensed);

            // The legacy key is taken without any pumping: right after the click the result is OK
            // and the facade is licensed.
            Ui.Get<TextBox>(dialog, "txtKey").Text = "OLD-EVA";
            Ui.Get<Button>(dialog, "btnOk").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.True(services.IsLicensed);
        });
    }

    [Fact]
    public void RefusedFeedbackGoesByMailWithItsKind()
    {
        Ui.Run(() =>
        {
            // With the server unreachable the submitted suggestion goes by mail; its subject
            // starts with the kind Vorschlag and the app name, and its text ends with what was
            // typed.
            var services = Services(url: "http://127.0.0.1:1");
            using var form = services.CreateFeedbackUi().CreateSubmitForm();
            form.Show();
            Ui.Get<TextBox>(form, "txtText").Text = "Mehr Farben";
            Ui.Get<Button>(form, "btnSend").PerformClick();
            Ui.Pump(() => form.DialogResult == DialogResult.OK);
            var mail = Assert.Single(_mails);
            Assert.StartsWith("Vorschlag Demo-App", mail.Subject);
            Assert.EndsWith("Mehr Farben", mail.Text);
        });
    }

    [Fact]
    public void DialogsShowTheirEnglishTextsAfterChoosingEnglish()
    {
        Ui.Run(() =>
        {
            // The language is global Localizer state, so the finally block sets German back; the
            // other tests compare German texts.
            Localization.Localizer.SetLanguage("en");
            try
            {
                var services = Services(AppFeatures.Feedback | AppFeatures.License);
                using var dialog = services.CreateLicenseDialog();
                using var submit = services.CreateFeedbackUi().CreateSubmitForm();
                var menu = services.CreateHelpMenuItems(null!);
                Assert.Equal(("Licence", "&Request licence", "Send a suggestion / report a bug"),
                    (dialog.Text, Ui.Get<Button>(dialog, "btnRequest").Text, submit.Text));
                Assert.Equal("&Send a suggestion / report a bug…", menu[0].Text);
                Assert.Equal("Sugges&tion for improvement", Ui.Get<RadioButton>(submit, "rbSuggestion").Text);
                // An empty Missing list shows that every text looked up while building these
                // dialogs and the menu had an English entry.
                Assert.Empty(Localization.Localizer.Missing);
            }
            finally
            {
                Localization.Localizer.SetLanguage("de");
            }
        });
    }
}
