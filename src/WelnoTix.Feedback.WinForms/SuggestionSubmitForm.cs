/*
 * Collects a suggestion or bug report with optional name, email, pasted images and a screenshot of
 * the window it was opened from, and submits it through the feedback client of a FeedbackUi. The
 * internal constructor fills the texts and identity fields. OnLoad captures the owner window, then
 * loads server limits for the attachment control and text box. A checked screenshot takes one of
 * the per-post image slots, so UpdateImageLimit shrinks the attachment control's capacity by one.
 * Sending checks the input and posts the report. If the server cannot be reached, a configured
 * fallback runs, or else the report is copied to the clipboard.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Net.Mail;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using WelnoTix.Feedback.Client;

namespace WelnoTix.Feedback.WinForms;

/// <summary>
/// Vorschlagsfenster: Text, Bilder per Strg+V einfügen, Screenshot des zuvor
/// aktiven Programmfensters als Checkbox anhängen (Ansehen-Link), optional
/// Namen/E-Mail angeben.
/// </summary>
public class SuggestionSubmitForm : Form
{
    /// <summary>
    /// Null only when the parameterless constructor is used alone; OnLoad and btnSend_Click then
    /// return at once.
    /// </summary>
    private readonly FeedbackUi? _ui;
    private string _context = string.Empty;
    /// <summary>
    /// Owned by the form and disposed in OnFormClosed; stays null when the window was not
    /// capturable or the capture threw.
    /// </summary>
    private Bitmap? _screenshot;
    /// <summary>
    /// Images allowed per post, including the screenshot; 5 until the server config replaces it.
    /// </summary>
    private int _maxImages = 5;

    public SuggestionSubmitForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }
    /// <summary>
    /// Chains to the parameterless constructor first, so the texts from ui.Texts overwrite the
    /// localized designer texts.
    /// </summary>
    internal SuggestionSubmitForm(FeedbackUi ui) : this()
    {
        _ui = ui;
        ui.Prepare(this);
        var options = ui.Options;
        var texts = ui.Texts;
        Text = texts.SubmitTitle;
        lblText.Text = texts.TextLabel;
        // The type choice exists only on the suggestions board; with the radios hidden, IsBug is
        // sent as false.
        rbSuggestion.Visible = rbBug.Visible =
            ui.Client.Options.Board == FeedbackBoard.Suggestions;
        lblEmailHint.Text = texts.EmailHint;
        lnkMine.Text = texts.MineLink;
        // With an empty AppName, lblInfo keeps its designer text.
        if (options.AppName.Length > 0)
            lblInfo.Text = string.Format(texts.SubmitInfoFormat, options.AppName, options.Vendor);
        txtName.Text = options.DefaultName;
        txtEmail.Text = options.DefaultEmail;
        var identity = ui.Client.Identity;
        // A known identity email replaces the default and is locked, which also skips the address
        // check in btnSend_Click.
        if (identity?.Email is { Length: > 0 })
        {
            // Nutzer bleibt als Absender stehen; Feld nicht bearbeitbar
            txtEmail.Text = identity.Email;
            txtEmail.ReadOnly = true;
            lblEmailHint.Text = identity.Kind == FeedbackIdentityKind.License
                ? L.T("Adresse Ihrer Lizenz – dort erhalten Sie auch Antworten.")
                : L.T("Ihre bestätigte Adresse – dort erhalten Sie auch Antworten.");
        }
        lnkMine.Visible = ui.CanShowMine;
    }

    internal void HideMineLink() => lnkMine.Visible = false;

    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // CaptureContext runs before the config is awaited, so the screenshot exists when
        // UpdateImageLimit subtracts its slot.
        if (_ui is null) return;
        CaptureContext();
        try
        {
            var config = await _ui.Client.GetConfigAsync();
            // Example: FilesPerPost 5 with the screenshot checked leaves 4 slots for pasted
            // images.
            _maxImages = config.FilesPerPost;
            UpdateImageLimit();
            attachments.MaxBytes = config.FileBytes;
            attachments.AcceptFiles = config.AcceptsFiles;
            txtText.MaxLength = config.MaxTextLength;
            // The updates offer needs the option, server support and an identity email together.
            chkUpdates.Visible = _ui.Options.OfferUpdates && config.Updates
                                 && _ui.Client.Identity?.Email is { Length: > 0 };
        }
        catch (FeedbackException)
        {
            // ohne Server bleiben die Limits der Klasse; Senden zeigt den Fehler
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _screenshot?.Dispose();
        _screenshot = null;
        base.OnFormClosed(e);
    }

    private void CaptureContext()
    {
        var target = FeedbackUi.ContextForm(Owner);
        // der Bildschirmauszug zielt auf das Fenster, aus dem gesendet wird
        attachments.CaptureWindow = target;
        _context = FeedbackUi.DescribeContext(target);
        // Only an undisposed, visible, non-minimized window is captured; otherwise the checkbox
        // and link stay hidden.
        if (target is { IsDisposed: false, Visible: true, WindowState: not FormWindowState.Minimized })
        {
            try { _screenshot = ImageTools.Capture(target); }
            catch (Exception ex) when (ex is ExternalException or ArgumentException)
            { _ui!.LogError(_ui.Texts.Caption + ": Bildschirmfoto fehlgeschlagen", ex); }
        }
        chkScreenshot.Visible = lnkScreenshot.Visible = _screenshot is not null;
        UpdateImageLimit();
    }

    private bool SendScreenshot => _screenshot is not null && chkScreenshot.Checked;
    /// <summary>
    /// Math.Max keeps the limit at 0 when the server allows 0 images and the screenshot is checked,
    /// instead of -1.
    /// </summary>
    private void UpdateImageLimit() =>
        attachments.MaxImages = Math.Max(0, _maxImages - (SendScreenshot ? 1 : 0));

    /// <summary>
    /// Built anew on each call with the current time in the name and the attachment byte limit, so
    /// preview and send use the same conversion.
    /// </summary>
    private FeedbackAttachment ScreenshotAttachment() =>
        ImageTools.FromImage(_screenshot!,
            $"programmfenster-{DateTime.Now:yyyyMMdd-HHmmss}", attachments.MaxBytes);

    private void chkScreenshot_CheckedChanged(object? sender, EventArgs e)
    {
        // Unchecking also frees the reserved image slot.
        lnkScreenshot.Enabled = chkScreenshot.Checked;
        UpdateImageLimit();
    }

    private void lnkScreenshot_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        if (_screenshot is null) return;
        var attachment = ScreenshotAttachment();  // exakt das, was mitgeschickt wird
        ImageViewerForm.Show(this, attachment.FileName, attachment.Data);
    }

    /// <summary>Senden erst ab nicht-leerem Text möglich (Text ist Pflichtfeld).</summary>
    private void txtText_TextChanged(object? sender, EventArgs e) =>
        btnSend.Enabled = txtText.Text.Trim().Length > 0;

    /// <summary>
    /// The key is suppressed only when the clipboard holds no text and the paste succeeded;
    /// otherwise the text box handles Ctrl+V normally.
    /// </summary>
    private void txtText_KeyDown(object? sender, KeyEventArgs e)
    {
        // Strg+V ohne Text in der Zwischenablage: Bild direkt anhängen
        if (e.KeyData == (Keys.Control | Keys.V)
            && !Clipboard.ContainsText()
            && attachments.PasteFromClipboard())
            e.SuppressKeyPress = true;
    }

    private void lnkMine_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e) =>
        _ui?.ShowMine(this);

    private async void btnSend_Click(object? sender, EventArgs e)
    {
        if (_ui is null) return;
        var name = txtName.Text.Trim();
        var email = txtEmail.Text.Trim();
        var text = txtText.Text.Trim();
        // An empty address is allowed; a read-only address came from the identity and is not
        // checked.
        if (email.Length > 0 && !txtEmail.ReadOnly && !MailAddress.TryCreate(email, out _))
        {
            MessageBox.Show(this, L.T("Die E-Mail-Adresse ist ungültig. Lassen Sie das Feld leer, wenn Sie keine Antwort möchten."),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            txtEmail.Focus();
            return;
        }
        // A configured disabled message stops the send before anything is built.
        if (_ui.Options.SendingDisabledMessage is { } disabled)
        {
            MessageBox.Show(this, disabled, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Hidden controls count as unchecked, whatever their checked state.
        var submission = new FeedbackSubmission
        {
            Name = name,
            Email = email,
            Text = text,
            Context = _context,
            SubscribeUpdates = chkUpdates.Visible && chkUpdates.Checked,
            IsBug = rbBug.Visible && rbBug.Checked,
        };
        // The screenshot goes first, but only while pasted images leave room under _maxImages.
        if (SendScreenshot && attachments.Attachments.Count < _maxImages)
            submission.Images.Add(ScreenshotAttachment());
        submission.Images.AddRange(attachments.Attachments);

        // Disabled during the request so a second click cannot submit twice; finally re-enables it
        // from the current text.
        btnSend.Enabled = false;
        UseWaitCursor = true;
        try
        {
            await _ui.Client.SubmitAsync(submission);
            // The dialog may have been closed while it was sent; the entry has arrived all the same.
            if (IsDisposed)
                return;
            var link = _ui.CanShowMine
                ? L.T(" Antworten und den Stand sehen Sie unter „{0}“.", _ui.Texts.MineTitle) : string.Empty;
            // The confirmation names the identity email before the typed one.
            if (submission.UpdatesSubscribed)
                link += L.T(" Update-Infos erhalten Sie an {0}.", _ui.Client.Identity?.Email ?? email);
            MessageBox.Show(this, _ui.Texts.Thanks + link, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
        }
        catch (FeedbackException ex) when (!ex.IsUnreachable)
        {
            // Server da, hat es aber abgelehnt
            if (!IsDisposed)
                MessageBox.Show(this, _ui.Texts.Rejected + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (FeedbackException ex)
        {
            // Unreachable server: the fallback gets a bug marker in front of the text so the
            // report type survives.
            _ui.LogError(_ui.Texts.Caption + L.T(": Server nicht erreichbar"), ex);
            await FallbackAsync(new FeedbackFallback(name, email,
                submission.IsBug ? "[" + L.T("Fehler") + "] " + text : text,
                submission.Images, _context));
        }
        finally
        {
            UseWaitCursor = false;
            if (!IsDisposed)
                btnSend.Enabled = txtText.Text.Trim().Length > 0;
        }
    }

    /// <summary>
    /// A configured SubmitFallback that returns true closes the dialog with OK; false or an
    /// exception continues to the clipboard copy and the message naming the vendor.
    /// </summary>
    private async Task FallbackAsync(FeedbackFallback fallback)
    {
        if (_ui.Options.SubmitFallback is { } sendAnyway)
        {
            try
            {
                if (await sendAnyway(this, fallback))
                {
                    if (!IsDisposed)
                        MessageBox.Show(this, _ui.Texts.SentByMail, Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    return;
                }
            }
            catch (Exception ex)
            { _ui.LogError(_ui.Texts.Caption + ": Ausweichweg fehlgeschlagen", ex); }
        }
        // Clipboard text is the header lines, a blank line, then the report; images are not
        // included.
        var lines = new[]
        {
            "Name: " + fallback.Name,
            "E-Mail: " + fallback.Email,
            L.T("Version: ") + _ui.Client.Options.AppVersion,
            "Programmfenster: " + fallback.Context,
            string.Empty,
            fallback.Text,
        };
        Clipboard.SetText(string.Join(Environment.NewLine, lines));
        if (!IsDisposed)
            MessageBox.Show(this, string.Format(_ui.Texts.NotSentFormat, _ui.Options.Vendor),
                Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// components holds the tooltip, so it is released with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    #region Vom Designer erzeugt

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label lblInfo;
    private System.Windows.Forms.Label lblText;
    private System.Windows.Forms.RadioButton rbSuggestion;
    private System.Windows.Forms.RadioButton rbBug;
    private System.Windows.Forms.TextBox txtText;
    private System.Windows.Forms.Label lblImages;
    private ImageAttachmentsControl attachments;
    private System.Windows.Forms.CheckBox chkScreenshot;
    private System.Windows.Forms.LinkLabel lnkScreenshot;
    private System.Windows.Forms.Label lblName;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.Label lblEmail;
    private System.Windows.Forms.TextBox txtEmail;
    private System.Windows.Forms.Label lblEmailHint;
    private System.Windows.Forms.CheckBox chkUpdates;
    private System.Windows.Forms.LinkLabel lnkMine;
    private System.Windows.Forms.Button btnSend;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ToolTip toolTip;

    /// <summary>
    /// The radio buttons have tab indices 16 and 17, after the cancel button; CancelButton makes
    /// Esc close the form with DialogResult.Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.lblInfo = new System.Windows.Forms.Label();
        this.lblText = new System.Windows.Forms.Label();
        this.rbSuggestion = new System.Windows.Forms.RadioButton();
        this.rbBug = new System.Windows.Forms.RadioButton();
        this.txtText = new System.Windows.Forms.TextBox();
        this.lblImages = new System.Windows.Forms.Label();
        this.attachments = new ImageAttachmentsControl();
        this.chkScreenshot = new System.Windows.Forms.CheckBox();
        this.lnkScreenshot = new System.Windows.Forms.LinkLabel();
        this.lblName = new System.Windows.Forms.Label();
        this.txtName = new System.Windows.Forms.TextBox();
        this.lblEmail = new System.Windows.Forms.Label();
        this.txtEmail = new System.Windows.Forms.TextBox();
        this.lblEmailHint = new System.Windows.Forms.Label();
        this.chkUpdates = new System.Windows.Forms.CheckBox();
        this.lnkMine = new System.Windows.Forms.LinkLabel();
        this.btnSend = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // lblInfo
        // 
        this.lblInfo.Location = new System.Drawing.Point(20, 16);
        this.lblInfo.Name = "lblInfo";
        this.lblInfo.Size = new System.Drawing.Size(520, 34);
        this.lblInfo.TabIndex = 0;
        this.lblInfo.Text = "Was fehlt Ihnen, was stört Sie, was könnte besser sein? Ihr Vorschlag geht direkt an die Entwickler.";
        this.lblInfo.UseMnemonic = false;
        this.lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        // 
        // lblText
        // 
        this.lblText.AutoSize = true;
        this.lblText.Location = new System.Drawing.Point(20, 58);
        this.lblText.Name = "lblText";
        this.lblText.Size = new System.Drawing.Size(66, 15);
        this.lblText.TabIndex = 1;
        this.lblText.Text = "&Vorschlag:";
        // 
        // rbSuggestion
        // 
        this.rbSuggestion.AutoSize = true;
        this.rbSuggestion.Checked = true;
        this.rbSuggestion.Location = new System.Drawing.Point(180, 56);
        this.rbSuggestion.Name = "rbSuggestion";
        this.rbSuggestion.Size = new System.Drawing.Size(150, 19);
        this.rbSuggestion.TabIndex = 16;
        this.rbSuggestion.TabStop = true;
        this.rbSuggestion.Text = "Ver&besserungsvorschlag";
        this.rbSuggestion.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.rbSuggestion, "Sie wünschen sich etwas Neues oder Besseres");
        // 
        // rbBug
        // 
        this.rbBug.AutoSize = true;
        this.rbBug.Location = new System.Drawing.Point(350, 56);
        this.rbBug.Name = "rbBug";
        this.rbBug.Size = new System.Drawing.Size(60, 19);
        this.rbBug.TabIndex = 17;
        this.rbBug.Text = "&Fehler";
        this.rbBug.UseVisualStyleBackColor = true;
        this.toolTip.SetToolTip(this.rbBug, "Etwas funktioniert nicht wie erwartet");
        // 
        // txtText
        // 
        this.txtText.AcceptsReturn = true;
        this.txtText.Location = new System.Drawing.Point(20, 78);
        this.txtText.MaxLength = 10000;
        this.txtText.Multiline = true;
        this.txtText.Name = "txtText";
        this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.txtText.Size = new System.Drawing.Size(520, 150);
        this.txtText.TabIndex = 2;
        this.txtText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.txtText.TextChanged += new System.EventHandler(this.txtText_TextChanged);
        this.txtText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtText_KeyDown);
        this.toolTip.SetToolTip(this.txtText, "Vorschlag oder Fehler möglichst genau beschreiben – Bilder mit Strg+V einfügen");
        // 
        // lblImages
        // 
        this.lblImages.AutoSize = true;
        this.lblImages.Location = new System.Drawing.Point(20, 238);
        this.lblImages.Name = "lblImages";
        this.lblImages.Size = new System.Drawing.Size(345, 15);
        this.lblImages.TabIndex = 3;
        this.lblImages.Text = "Anhänge (freiwillig), z. B. Bildschirmfotos oder Protokolle:";
        this.lblImages.UseMnemonic = false;
        this.lblImages.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        // 
        // attachments
        // 
        this.attachments.Location = new System.Drawing.Point(20, 258);
        this.attachments.Name = "attachments";
        this.attachments.Size = new System.Drawing.Size(520, 124);
        this.attachments.TabIndex = 4;
        this.attachments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        // 
        // chkScreenshot
        // 
        this.chkScreenshot.AutoSize = true;
        this.chkScreenshot.Checked = true;
        this.chkScreenshot.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkScreenshot.Location = new System.Drawing.Point(20, 390);
        this.chkScreenshot.Name = "chkScreenshot";
        this.chkScreenshot.Size = new System.Drawing.Size(290, 19);
        this.chkScreenshot.TabIndex = 5;
        this.chkScreenshot.Text = "Bildschirmfoto des Programmfensters mi&tschicken";
        this.chkScreenshot.UseVisualStyleBackColor = true;
        this.chkScreenshot.CheckedChanged += new System.EventHandler(this.chkScreenshot_CheckedChanged);
        this.chkScreenshot.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.toolTip.SetToolTip(this.chkScreenshot, "Bild des Programmfensters an die Meldung anhängen");
        // 
        // lnkScreenshot
        // 
        this.lnkScreenshot.AutoSize = true;
        this.lnkScreenshot.Location = new System.Drawing.Point(482, 391);
        this.lnkScreenshot.Name = "lnkScreenshot";
        this.lnkScreenshot.Size = new System.Drawing.Size(58, 15);
        this.lnkScreenshot.TabIndex = 6;
        this.lnkScreenshot.TabStop = true;
        this.lnkScreenshot.Text = "Ansehen…";
        this.lnkScreenshot.TextAlign = System.Drawing.ContentAlignment.TopRight;
        this.lnkScreenshot.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkScreenshot_LinkClicked);
        this.lnkScreenshot.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.lnkScreenshot, "Bildschirmfoto ansehen, das mitgeschickt wird");
        // 
        // lblName
        // 
        this.lblName.AutoSize = true;
        this.lblName.Location = new System.Drawing.Point(20, 423);
        this.lblName.Name = "lblName";
        this.lblName.Size = new System.Drawing.Size(42, 15);
        this.lblName.TabIndex = 7;
        this.lblName.Text = "&Name:";
        this.lblName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        // 
        // txtName
        // 
        this.txtName.Location = new System.Drawing.Point(110, 420);
        this.txtName.MaxLength = 200;
        this.txtName.Name = "txtName";
        this.txtName.Size = new System.Drawing.Size(430, 23);
        this.txtName.TabIndex = 8;
        this.txtName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.txtName, "Ihr Name für die Antwort");
        // 
        // lblEmail
        // 
        this.lblEmail.AutoSize = true;
        this.lblEmail.Location = new System.Drawing.Point(20, 455);
        this.lblEmail.Name = "lblEmail";
        this.lblEmail.Size = new System.Drawing.Size(44, 15);
        this.lblEmail.TabIndex = 9;
        this.lblEmail.Text = "&E-Mail:";
        this.lblEmail.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        // 
        // txtEmail
        // 
        this.txtEmail.Location = new System.Drawing.Point(110, 452);
        this.txtEmail.MaxLength = 200;
        this.txtEmail.Name = "txtEmail";
        this.txtEmail.Size = new System.Drawing.Size(430, 23);
        this.txtEmail.TabIndex = 10;
        this.txtEmail.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.txtEmail, "E-Mail-Adresse, an die die Antwort geht");
        // 
        // lblEmailHint
        // 
        this.lblEmailHint.ForeColor = System.Drawing.SystemColors.GrayText;
        this.lblEmailHint.Location = new System.Drawing.Point(110, 479);
        this.lblEmailHint.Name = "lblEmailHint";
        this.lblEmailHint.Size = new System.Drawing.Size(430, 18);
        this.lblEmailHint.TabIndex = 11;
        this.lblEmailHint.Text = "Freiwillig – nur wenn Sie eine Antwort per E-Mail möchten.";
        this.lblEmailHint.UseMnemonic = false;
        this.lblEmailHint.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        // 
        // chkUpdates
        // 
        this.chkUpdates.Location = new System.Drawing.Point(110, 502);
        this.chkUpdates.Name = "chkUpdates";
        this.chkUpdates.Size = new System.Drawing.Size(430, 20);
        this.chkUpdates.TabIndex = 12;
        this.chkUpdates.Text = "&Update-Infos per E-Mail erhalten (wenn es eine neue Version gibt)";
        this.chkUpdates.UseVisualStyleBackColor = true;
        this.chkUpdates.Visible = false;
        this.chkUpdates.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.chkUpdates, "Per E-Mail informiert werden, wenn es eine neue Version gibt");
        // 
        // lnkMine
        // 
        this.lnkMine.AutoSize = true;
        this.lnkMine.Location = new System.Drawing.Point(20, 544);
        this.lnkMine.Name = "lnkMine";
        this.lnkMine.Size = new System.Drawing.Size(180, 15);
        this.lnkMine.TabIndex = 13;
        this.lnkMine.TabStop = true;
        this.lnkMine.Text = "&Meine bisherigen Vorschläge…";
        this.lnkMine.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.lnkMine.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMine_LinkClicked);
        this.toolTip.SetToolTip(this.lnkMine, "Ihre bisherigen Vorschläge und die Antworten darauf anzeigen");
        // 
        // btnSend
        // 
        this.btnSend.Enabled = false;
        this.btnSend.Location = new System.Drawing.Point(356, 538);
        this.btnSend.Name = "btnSend";
        this.btnSend.Size = new System.Drawing.Size(88, 27);
        this.btnSend.TabIndex = 14;
        this.btnSend.Text = "&Senden";
        this.btnSend.UseVisualStyleBackColor = true;
        this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
        this.btnSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.btnSend, "Meldung an WelnoTix.at senden");
        // 
        // btnCancel
        // 
        this.btnCancel.Location = new System.Drawing.Point(452, 538);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(88, 27);
        this.btnCancel.TabIndex = 15;
        this.btnCancel.Text = "Abbrechen";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.toolTip.SetToolTip(this.btnCancel, "Schließen, ohne zu senden");
        // 
        // SuggestionSubmitForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(560, 580);
        this.Controls.Add(this.lblInfo);
        this.Controls.Add(this.lblText);
        this.Controls.Add(this.rbSuggestion);
        this.Controls.Add(this.rbBug);
        this.Controls.Add(this.txtText);
        this.Controls.Add(this.lblImages);
        this.Controls.Add(this.attachments);
        this.Controls.Add(this.chkScreenshot);
        this.Controls.Add(this.lnkScreenshot);
        this.Controls.Add(this.lblName);
        this.Controls.Add(this.txtName);
        this.Controls.Add(this.lblEmail);
        this.Controls.Add(this.txtEmail);
        this.Controls.Add(this.lblEmailHint);
        this.Controls.Add(this.chkUpdates);
        this.Controls.Add(this.lnkMine);
        this.Controls.Add(this.btnSend);
        this.Controls.Add(this.btnCancel);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(500, 550);
        this.Name = "SuggestionSubmitForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Vorschlag senden / Fehler melden";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
