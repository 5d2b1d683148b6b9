/*
 * A modal dialog that confirms an e-mail address in two steps: first it asks the client to send a
 * code to the entered address, then it submits the code the user typed. Both button handlers run
 * their client call through RunAsync. RunAsync shows a wait cursor, disables both buttons, puts
 * any FeedbackException message into the status label and afterwards re-enables the buttons by the
 * same rules as the TextChanged handlers. The address that received a code is remembered, and
 * confirming with that address sets DialogResult to OK.
 */
using System.ComponentModel;
using System.Net.Mail;
using WelnoTix.Feedback.Client;
using static WelnoTix.Localization.L;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.Feedback.WinForms;

public class EmailSignInForm : Form
{
    /// <summary>
    /// Used both as txtCode.MaxLength and as the exact trimmed length that enables Confirm, so
    /// "12345" keeps it disabled and "123456" enables it.
    /// </summary>
    private const int CodeLength = 6;

    private readonly FeedbackUi _ui;
    /// <summary>
    /// Stays empty until a code request completes without an exception, then holds the trimmed,
    /// lowercased address the code went to.
    /// </summary>
    private string _codeSentTo = "";

    private IContainer? components;
    private Label lblInfo = null!;
    private Label lblEmail = null!;
    private TextBox txtEmail = null!;
    private Button btnSendCode = null!;
    private Label lblCode = null!;
    private TextBox txtCode = null!;
    private Label lblStatus = null!;
    private Button btnConfirm = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

#pragma warning disable CS8618
    /// <summary>
    /// This constructor leaves _ui null, so RunAsync returns at once and neither button reaches the
    /// client.
    /// </summary>
    public EmailSignInForm()  // Designer
    {
        InitializeComponent();
        Localizer.Apply(this);
    }
#pragma warning restore CS8618

    internal EmailSignInForm(FeedbackUi ui, string? info = null) : this()
    {
        _ui = ui;
        ui.Prepare(this);
        lblInfo.Text = info ?? T(
            "Damit nur Sie Ihre {0} sehen, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail.",
            ui.Texts.Many);
        // Setting Text raises txtEmail_TextChanged, so a non-empty prefilled address already
        // enables the send button.
        txtEmail.Text = ui.Client.Identity?.Email is { Length: > 0 } e ? e : ui.Options.DefaultEmail;
    }

    private void txtEmail_TextChanged(object? sender, EventArgs e) => btnSendCode.Enabled = txtEmail.Text.Trim().Length > 0;
    private void txtCode_TextChanged(object? sender, EventArgs e) => btnConfirm.Enabled = txtCode.Text.Trim().Length == CodeLength;

    private async void btnSendCode_Click(object? sender, EventArgs e)
    {
        var email = txtEmail.Text.Trim().ToLowerInvariant();
        if (!MailAddress.TryCreate(email, out _))
        {
            lblStatus.Text = T("Bitte eine gültige E-Mail-Adresse eingeben.");
            return;
        }
        await RunAsync(async () =>
        {
            await _ui.Client.RequestEmailCodeAsync(email);
            // Set only after the awaited request succeeds; a thrown FeedbackException skips this
            // and keeps the earlier address.
            _codeSentTo = email;
            txtCode.Focus();
            lblStatus.Text = T("Der Code ist an {0} unterwegs. Er gilt 15 Minuten – bitte auch im Spam-Ordner nachsehen.", email);
        });
    }

    private async void btnConfirm_Click(object? sender, EventArgs e)
    {
        // Prefers the address that actually received a code, even if the text box was edited
        // since; otherwise it uses the text box.
        var email = _codeSentTo.Length > 0 ? _codeSentTo : txtEmail.Text.Trim().ToLowerInvariant();
        if (email.Length == 0) return;
        await RunAsync(async () =>
        {
            await _ui.Client.ConfirmEmailAsync(email, txtCode.Text.Trim());
            DialogResult = DialogResult.OK;
        });
    }

    private async Task RunAsync(Func<Task> action)
    {
        if (_ui is null) return;
        UseWaitCursor = true;
        btnSendCode.Enabled = btnConfirm.Enabled = false;
        try
        {
            await action();
        }
        catch (FeedbackException ex)
        {
            lblStatus.Text = ex.Message;
        }
        finally
        {
            UseWaitCursor = false;
            // The awaited call may finish after the form is disposed, so the controls are touched
            // only while it still exists.
            if (!IsDisposed) { btnSendCode.Enabled = txtEmail.Text.Trim().Length > 0; btnConfirm.Enabled = txtCode.Text.Trim().Length == CodeLength; }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        lblInfo = new Label();
        lblEmail = new Label();
        txtEmail = new TextBox();
        btnSendCode = new Button();
        lblCode = new Label();
        txtCode = new TextBox();
        lblStatus = new Label();
        btnConfirm = new Button();
        btnCancel = new Button();
        SuspendLayout();
        // lblInfo
        lblInfo.Location = new Point(20, 16);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(400, 48);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Damit nur Sie Ihre Vorschläge sehen, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail.";
        lblInfo.UseMnemonic = false;
        // lblEmail
        lblEmail.AutoSize = true;
        lblEmail.Location = new Point(20, 76);
        lblEmail.Name = "lblEmail";
        lblEmail.Size = new Size(44, 15);
        lblEmail.TabIndex = 1;
        lblEmail.Text = "&E-Mail:";
        // txtEmail
        txtEmail.Location = new Point(90, 73);
        txtEmail.MaxLength = 200;
        txtEmail.Name = "txtEmail";
        txtEmail.Size = new Size(226, 23);
        txtEmail.TabIndex = 2;
        txtEmail.TextChanged += txtEmail_TextChanged;
        toolTip.SetToolTip(txtEmail, "Ihre E-Mail-Adresse, an die der Code geschickt wird");
        // btnSendCode
        btnSendCode.Location = new Point(324, 71);
        btnSendCode.Name = "btnSendCode";
        btnSendCode.Size = new Size(96, 27);
        btnSendCode.TabIndex = 3;
        btnSendCode.Text = "Code &senden";
        btnSendCode.UseVisualStyleBackColor = true;
        btnSendCode.Click += btnSendCode_Click;
        toolTip.SetToolTip(btnSendCode, "Bestätigungscode an diese Adresse schicken");
        // lblCode
        lblCode.AutoSize = true;
        lblCode.Location = new Point(20, 112);
        lblCode.Name = "lblCode";
        lblCode.Size = new Size(38, 15);
        lblCode.TabIndex = 4;
        lblCode.Text = "&Code:";
        // txtCode
        txtCode.Location = new Point(90, 109);
        txtCode.MaxLength = CodeLength;
        txtCode.Name = "txtCode";
        txtCode.Size = new Size(100, 23);
        txtCode.TabIndex = 5;
        txtCode.TextChanged += txtCode_TextChanged;
        toolTip.SetToolTip(txtCode, "Code aus der E-Mail");
        // lblStatus
        lblStatus.ForeColor = SystemColors.GrayText;
        lblStatus.Location = new Point(20, 144);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(400, 40);
        lblStatus.TabIndex = 6;
        lblStatus.UseMnemonic = false;
        // btnConfirm
        btnConfirm.Enabled = false;
        btnConfirm.Location = new Point(236, 196);
        btnConfirm.Name = "btnConfirm";
        btnConfirm.Size = new Size(88, 27);
        btnConfirm.TabIndex = 7;
        btnConfirm.Text = "&Bestätigen";
        btnConfirm.UseVisualStyleBackColor = true;
        btnConfirm.Click += btnConfirm_Click;
        toolTip.SetToolTip(btnConfirm, "Code prüfen und die Adresse bestätigen");
        // btnCancel
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(332, 196);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(88, 27);
        btnCancel.TabIndex = 8;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnCancel, "Schließen, ohne die Adresse zu bestätigen");
        // EmailSignInForm
        AcceptButton = btnConfirm;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(440, 240);
        Controls.Add(lblInfo);
        Controls.Add(lblEmail);
        Controls.Add(txtEmail);
        Controls.Add(btnSendCode);
        Controls.Add(lblCode);
        Controls.Add(txtCode);
        Controls.Add(lblStatus);
        Controls.Add(btnConfirm);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "EmailSignInForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "E-Mail-Adresse bestätigen";
        ResumeLayout(false);
        PerformLayout();
    }
}
