/*
 * Drives the feedback WinForms forms against the shared StubServer. Each test runs inside Ui.Run,
 * shows a form, finds its controls by name through Ui.Get, sets them, clicks buttons and pumps
 * with Ui.Pump until the asynchronous result is visible. NewUi wires a FeedbackClient for this
 * instance's random product into a FeedbackUi, so entries from other tests do not mix in. Ui.Wait
 * runs client calls for setup and for checking the server side, and Ui.Messages holds the message
 * texts the forms produced.
 */
using WelnoTix.Feedback.Client;
using WelnoTix.Feedback.WinForms;
using Xunit;

namespace WelnoTix.Tests;

[Collection("server")]
public sealed class FeedbackFormsTests : IDisposable
{
    private readonly StubServer _server;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnotix-ui-" + Guid.NewGuid().ToString("N"));
    private readonly string _product = "p" + Guid.NewGuid().ToString("N")[..8];

    public FeedbackFormsTests(StubServer server)
    {
        _server = server;
        // The folder is created up front because tests write attachment files into it before
        // anything else would create it.
        Directory.CreateDirectory(_folder);
        // Resets the shared Ui helper so recorded messages and settings from an earlier test do
        // not carry over.
        Ui.Reset();
    }

    public void Dispose()
    {
        Ui.Run(() =>
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        });
    }

    /// <summary>
    /// The options default to just AppName; url overrides the server, for instance with an
    /// unreachable address.
    /// </summary>
    private FeedbackUi NewUi(FeedbackIdentity? identity, FeedbackUiOptions? options = null, string? url = null)
        => new(new FeedbackClient(new FeedbackClientOptions
        {
            ServerUrl = url ?? _server.Url, Product = _product, Identity = identity, Board = FeedbackBoard.Suggestions, AppVersion = "2.1"
        }), options ?? new FeedbackUiOptions { AppName = "Demo-App" });

    [Fact]
    public void SubmitSendsTextAndTwoAttachments()
    {
        Ui.Run(() =>
        {
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"));
            using var form = ui.CreateSubmitForm();
            form.Show();
            var attachments = Ui.Get<ImageAttachmentsControl>(form, "attachments");
            // Waits until the attachments control accepts files before any are added.
            Ui.Pump(() => attachments.AcceptFiles);
            var send = Ui.Get<Button>(form, "btnSend");
            // Send stays disabled while the text is empty and turns on as soon as there is text.
            Assert.False(send.Enabled);
            Ui.Get<TextBox>(form, "txtText").Text = "Mehr Farben, bitte";
            Assert.True(send.Enabled);
            var png = Path.Combine(_folder, "bild.png");
            File.WriteAllBytes(png, FeedbackClientTests.Png);
            File.WriteAllText(Path.Combine(_folder, "log.txt"), "Protokoll");
            // Ui.Call invokes AddFiles by name; the path array is wrapped as its single argument,
            // and both the image and the text file are taken.
            Ui.Call(attachments, "AddFiles", new object[] { new[] { png, Path.Combine(_folder, "log.txt") } });
            Assert.Equal(2, attachments.Attachments.Count);

            send.PerformClick();
            // A successful send closes the form with OK and shows a thank-you message. The server
            // then lists one own entry that carries both files.
            Ui.Pump(() => form.DialogResult == DialogResult.OK);
            Assert.Contains(Ui.Messages, m => m.Contains("Vielen Dank für Ihren Vorschlag!"));
            var entry = Assert.Single(Ui.Wait(() => ui.Client.ListAsync(false)));
            Assert.Equal(2, Ui.Wait(() => ui.Client.GetAsync(entry.Id)).Attachments.Length);
        });
    }

    [Fact]
    public void ScreenshotKeepsTheModalDialogOpenAndInPlace()
    {
        Ui.Run(() =>
        {
            using var form = NewUi(FeedbackIdentity.Device(_folder)).CreateSubmitForm();
            var attachments = Ui.Get<ImageAttachmentsControl>(form, "attachments");
            var place = Point.Empty;
            var seen = (Visible: false, InPlace: false);
            // The screenshot is triggered from Shown, while the modal dialog is up. The timer runs
            // inside ShowDialog's message loop and checks every 50 ms; once an attachment exists
            // it records whether the form was visible and unmoved, then closes the form, which
            // ends ShowDialog.
            form.Shown += (_, _) => { place = form.Location; Ui.Get<Button>(attachments, "btnScreenshot").PerformClick(); };
            using var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (_, _) =>
            {
                if (attachments.Attachments.Count == 0) return;
                timer.Stop();
                seen = (form.Visible, form.Location == place);
                form.Close();
            };
            timer.Start();
            form.ShowDialog();
            Assert.Equal((true, true), seen);
            // The captured image gets a file name starting with bildschirmfoto-.
            Assert.StartsWith("bildschirmfoto-", Assert.Single(attachments.Attachments).FileName);
        });
    }

    [Fact]
    public void UnreachableServerHandsTheTextToTheFallback()
    {
        Ui.Run(() =>
        {
            FeedbackFallback? handed = null;
            // With the server unreachable, SubmitFallback receives the text; returning true counts
            // as sent, so the form closes with OK and reports the mail.
            var ui = NewUi(FeedbackIdentity.Device(_folder), new FeedbackUiOptions
            {
                SubmitFallback = (_, fallback) => { handed = fallback; return Task.FromResult(true); }
            }, url: "http://127.0.0.1:1");
            using var form = ui.CreateSubmitForm();
            form.Show();
            Ui.Get<TextBox>(form, "txtText").Text = "Absturz";
            Ui.Get<RadioButton>(form, "rbBug").Checked = true;
            Ui.Get<Button>(form, "btnSend").PerformClick();
            Ui.Pump(() => form.DialogResult == DialogResult.OK);
            // For a bug report the fallback text is prefixed with [Fehler].
            Assert.Equal("[Fehler] Absturz", handed!.Text);
            Assert.Contains(Ui.Messages, m => m.Contains("per E-Mail gesendet"));

            // Without a fallback the form copies the text to the clipboard, says so, and stays
            // open with result None.
            using var alone = NewUi(FeedbackIdentity.Device(_folder), url: "http://127.0.0.1:1").CreateSubmitForm();
            alone.Show();
            Ui.Get<TextBox>(alone, "txtText").Text = "Ohne Server";
            Ui.Get<Button>(alone, "btnSend").PerformClick();
            Ui.Pump(() => Ui.Messages.Any(m => m.Contains("Zwischenablage")));
            Assert.EndsWith("Ohne Server", Clipboard.GetText());
            Assert.Equal(DialogResult.None, alone.DialogResult);
        });
    }

    /// <summary>
    /// Submits through the client, without any form, and returns the id of the first own entry with
    /// that text; tests therefore use a distinct text per entry.
    /// </summary>
    private string Submit(FeedbackUi ui, string text)
    {
        var submission = new FeedbackSubmission { Text = text };
        Ui.Wait(async () => { await ui.Client.SubmitAsync(submission); return true; });
        return Ui.Wait(() => ui.Client.ListAsync(false)).First(e => e.Text == text).Id;
    }

    [Fact]
    public void ListFiltersByStatusAndShowsAllOnRequest()
    {
        Ui.Run(() =>
        {
            // HiddenStatuses keeps Geplant out of the filter box, which then offers (alle),
            // Eingang and Erledigt ✓.
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"), new FeedbackUiOptions { HiddenStatuses = ["Geplant"] });
            var done = Submit(ui, "Erster\nmit Details");
            Submit(ui, "Zweiter");
            Submit(NewUi(FeedbackIdentity.Device(_folder)), "Fremder");
            // Moves the first entry into the column erledigt by its id, so only the second remains
            // open.
            Ui.Wait(async () => { await ui.Client.MoveAsync(done, "erledigt"); return true; });

            using var form = new SuggestionListForm(ui);
            form.Show();
            var list = Ui.Get<ListView>(form, "lvSuggestions");
            var filter = Ui.Get<ComboBox>(form, "cboStatus");
            Ui.Pump(() => list.Items.Count > 0);
            Assert.Equal(new[] { "(alle)", "Eingang", "Erledigt ✓" }, filter.Items.Cast<object>().Select(i => i.ToString()));
            // The initial filter shows only the open own entry Zweiter, and the label counts shown
            // entries against all own ones: 1 of 2.
            Assert.Equal("Zweiter", Assert.Single(list.Items.Cast<ListViewItem>()).Text);
            Assert.Equal("1 Vorschlag (von 2) – Doppelklick öffnet Verlauf und Antworten.", Ui.Get<Label>(form, "lblStatus").Text);

            // Choosing (alle) shows both own entries at once. chkAll then also loads other
            // senders' entries, which takes a round trip, hence the pump up to three.
            filter.SelectedIndex = 0;
            Assert.Equal(2, list.Items.Count);
            Ui.Get<CheckBox>(form, "chkAll").Checked = true;
            Ui.Pump(() => list.Items.Count == 3);
            // A multi-line text is listed by its first line only, and the sixth column marks own
            // entries with Sie.
            Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.Text == "Erster" && i.SubItems[5].Text == "Sie");
        });
    }

    [Fact]
    public void DetailShowsTheThreadTakesAReplyAndMovesTheEntry()
    {
        Ui.Run(() =>
        {
            // DefaultName supplies the author name used for replies.
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"), new FeedbackUiOptions { DefaultName = "Eva" });
            var id = Submit(ui, "Bitte ein dunkles Design");
            using var form = new SuggestionDetailForm(ui, id);
            form.Show();
            var thread = Ui.Get<RichTextBox>(form, "rtbThread");
            var column = Ui.Get<ComboBox>(form, "cboColumn");
            Ui.Pump(() => Ui.Get<TextBox>(form, "txtSuggestion").Text.Length > 0);
            // For an own entry the label reads Ihr Vorschlag, and the thread begins with a note
            // that there are no replies yet.
            Assert.Equal("Ihr Vorschlag:", Ui.Get<Label>(form, "lblSuggestion").Text);
            Assert.StartsWith("Noch keine Antworten", thread.Text);

            Ui.Get<TextBox>(form, "txtReply").Text = "Gern auch kontrastreich";
            Ui.Get<Button>(form, "btnSend").PerformClick();
            // The reply appears in the thread after a round trip and is shown as the user's,
            // starting with Sie.
            Ui.Pump(() => thread.Text.Contains("Gern auch kontrastreich"));
            Assert.StartsWith("Sie", thread.Text);

            // The last column is the done column; the move shows Erledigt ✓ as the status and
            // disables the move button.
            column.SelectedIndex = column.Items.Count - 1;
            var move = Ui.Get<Button>(form, "btnMove");
            Assert.True(move.Enabled);
            move.PerformClick();
            Ui.Pump(() => Ui.Get<Label>(form, "lblStatus").Text == "Erledigt ✓");
            Assert.False(move.Enabled);
        });
    }

    [Fact]
    public void FormsClosedWhileTheirRequestFailsStayQuiet()
    {
        Ui.Run(() =>
        {
            // A private StubServer is used here instead of the shared fixture, so that it can be
            // stopped in the middle of the test.
            using var server = new StubServer();
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"), url: server.Url);
            using var detail = new SuggestionDetailForm(ui, Submit(ui, "Bitte ein dunkles Design"));
            using var votes = new SuggestionVotesForm(ui);
            using var submit = ui.CreateSubmitForm();
            detail.Show();
            votes.Show();
            submit.Show();
            var column = Ui.Get<ComboBox>(detail, "cboColumn");
            var list = Ui.Get<ListView>(votes, "lvVotes");
            // Waits until every form has loaded: the detail's columns and text, and both votes.
            Ui.Pump(() => column.Items.Count > 0 && Ui.Get<TextBox>(detail, "txtSuggestion").Text.Length > 0 && list.Items.Count == 2);
            // Starts recording crashes in Ui.Crashes before the server goes away.
            Ui.CatchCrashes();
            // Stopping the server makes every request that follows fail.
            server.Dispose();

            Ui.Get<TextBox>(detail, "txtReply").Text = "Noch da?";
            Ui.Get<Button>(detail, "btnSend").PerformClick();
            column.SelectedIndex = column.Items.Count - 1;
            Ui.Get<Button>(detail, "btnMove").PerformClick();
            list.Items[0].Selected = true;
            Ui.Get<ComboBox>(votes, "cboOption").SelectedIndex = 1;
            Ui.Get<Button>(votes, "btnVote").PerformClick();
            Ui.Get<TextBox>(submit, "txtText").Text = "Noch ein Vorschlag";
            Ui.Get<Button>(submit, "btnSend").PerformClick();
            // All three forms close while their requests are still pending. After two seconds of
            // pumping, the failed requests must have caused neither crashes nor messages.
            detail.Close();
            votes.Close();
            submit.Close();
            var end = DateTime.UtcNow.AddSeconds(2);
            Ui.Pump(() => DateTime.UtcNow > end);
            Assert.Empty(Ui.Crashes);
            Assert.Empty(Ui.Messages);
        });
    }

    [Fact]
    public void VotesFormCastsTheChosenOption()
    {
        Ui.Run(() =>
        {
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"));
            // Voting is offered to a licensed identity.
            Assert.True(Ui.Wait(() => ui.IsVotingOfferedAsync()));
            using var form = new SuggestionVotesForm(ui);
            form.Show();
            var list = Ui.Get<ListView>(form, "lvVotes");
            Ui.Pump(() => list.Items.Count == 2);
            var option = Ui.Get<ComboBox>(form, "cboOption");
            // Selecting the second vote leaves the option box disabled; with the first selected,
            // option 1 can be chosen.
            list.Items[1].Selected = true;
            Assert.False(option.Enabled);
            list.Items[0].Selected = true;
            option.SelectedIndex = 1;
            Ui.Get<Button>(form, "btnVote").PerformClick();
            // After voting the list reloads, and the first vote's third column shows the chosen
            // option, which the server confirms as Mine.
            Ui.Pump(() => list.Items.Count == 2 && list.Items[0].SubItems[2].Text == "Export als PDF");
            Assert.Equal("Export als PDF", Ui.Wait(() => ui.Client.GetVotesAsync(true))[0].Mine);
        });
    }

    [Fact]
    public void UpdateInfosAreSubscribedThenUnsubscribed()
    {
        Ui.Run(() =>
        {
            var ui = NewUi(FeedbackIdentity.License("eva@example.org", "KEY"));
            // With Yes set through Ui.Reset, the first call ends subscribed and the second, with
            // the same setting, unsubscribes and reports Abbestellt. Which way a call goes follows
            // the subscription state on the server.
            Ui.Reset(DialogResult.Yes);
            var subscribe = ui.ShowUpdatesAsync(null!);
            Ui.Pump(() => subscribe.IsCompleted);
            Assert.True(Ui.Wait(() => ui.Client.GetUpdatesAsync()).Subscribed);
            var unsubscribe = ui.ShowUpdatesAsync(null!);
            Ui.Pump(() => unsubscribe.IsCompleted);
            Assert.False(Ui.Wait(() => ui.Client.GetUpdatesAsync()).Subscribed);
            Assert.Contains(Ui.Messages, m => m.Contains("Abbestellt"));
        });
    }

    [Fact]
    public void EmailSignInConfirmsTheAddressWithTheCode()
    {
        Ui.Run(() =>
        {
            var identity = FeedbackIdentity.VerifiedEmail(_folder, _product);
            var ui = NewUi(identity);
            using var form = new EmailSignInForm(ui);
            form.Show();
            Ui.Get<TextBox>(form, "txtEmail").Text = "eva@example.org";
            Ui.Get<Button>(form, "btnSendCode").PerformClick();
            // Pumps until the status says the code is on its way.
            Ui.Pump(() => Ui.Get<Label>(form, "lblStatus").Text.Contains("unterwegs"));
            var confirm = Ui.Get<Button>(form, "btnConfirm");
            Ui.Get<TextBox>(form, "txtCode").Text = "12345";
            // A five-character code leaves Confirm disabled.
            Assert.False(confirm.Enabled);
            // The real code is read from the fixture's code file in the same way as
            // FeedbackClientTests.ConfirmAsync.
            Ui.Get<TextBox>(form, "txtCode").Text = File.ReadAllLines(_server.CodeFile).Last(l => l.StartsWith("eva@example.org ")).Split(' ')[1];
            confirm.PerformClick();
            Ui.Pump(() => form.DialogResult == DialogResult.OK);
            Assert.True(identity.IsReady);
            // After confirmation the identity is ready, and EnsureSignedIn returns true.
            Assert.True(ui.EnsureSignedIn(null!));
        });
    }

    [Fact]
    public void ImageToolsKeepAttachmentsWithinTheLimit()
    {
        Ui.Run(() =>
        {
            // A 400×300 bitmap saved as BMP is far above the 20 000-byte limit.
            var big = Path.Combine(_folder, "gross.bmp");
            using (var bitmap = new Bitmap(400, 300))
            {
                using (var g = Graphics.FromImage(bitmap)) g.FillEllipse(Brushes.Teal, 0, 0, 400, 300);
                bitmap.Save(big, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            // FromFile shrinks it within the limit and keeps it an image, while FromAnyFile
            // reports an error for the same file.
            var (shrunk, none) = ImageTools.FromFile(big, 20_000);
            Assert.Null(none);
            Assert.True(shrunk!.Data.Length <= 20_000 && shrunk.IsImage);
            Assert.NotNull(ImageTools.FromAnyFile(big, 20_000).Error);

            // Text saved under a .png name is refused by FromFile as unreadable, yet FromAnyFile
            // attaches it as a plain file under its own name.
            var fake = Path.Combine(_folder, "kaputt.png");
            File.WriteAllText(fake, "kein Bild");
            Assert.Contains("kein lesbares Bild", ImageTools.FromFile(fake, 20_000).Error);
            Assert.Equal("kaputt.png", ImageTools.FromAnyFile(fake, 20_000).Attachment!.FileName);
            // Load returns null for bytes that are no image, a missing file gives a read error,
            // and a .txt name is not an image file.
            Assert.Null(ImageTools.Load(new byte[] { 1, 2, 3 }));
            Assert.Contains("konnte nicht gelesen werden", ImageTools.FromAnyFile(Path.Combine(_folder, "fehlt.txt"), 100).Error);
            Assert.False(ImageTools.IsImageFile("notiz.txt"));

            // The form lies partly off screen at x −100; Capture returns only the part inside the
            // virtual screen, so the size equals the intersection of the form's bounds with it.
            using var partly = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(-100, 50, 300, 200) };
            partly.Show();
            using var shot = ImageTools.Capture(partly);
            Assert.Equal(Rectangle.Intersect(partly.Bounds, SystemInformation.VirtualScreen).Size, shot.Size);
        });
    }
}
