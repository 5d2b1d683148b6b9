/*
 * Takes a licence key with its e-mail address and closes with OK only once the licence client
 * activates the key for that address. OK stays disabled until both trimmed fields are non-empty. A
 * rejected key shows a warning and keeps the dialog open.
 */
using System.ComponentModel;
using WelnoTix.Localization;

namespace WelnoTix.AppServices.WinForms;

/// <summary>Eingabe des Lizenzschlüssels mit der E-Mail-Adresse, für die er ausgestellt ist.</summary>
public class LicenseKeyDialog : Form
{
	private readonly WelnoTixServices? _services;

	private IContainer? components;
	private Label lblInfo = null!;
	private Label lblEmail = null!;
	private TextBox txtEmail = null!;
	private Label lblKey = null!;
	private TextBox txtKey = null!;
	private Button btnOk = null!;
	private Button btnCancel = null!;
	private ToolTip toolTip = null!;

	public LicenseKeyDialog()  // Designer
	{
		InitializeComponent();
		WelnoTix.Localization.WinForms.Localizer.Apply(this);
	}

	internal LicenseKeyDialog(WelnoTixServices services, string? email) : this()
	{
		_services = services;
		if (services.Options.Icon is not null)
		{
			Icon = services.Options.Icon;
			ShowIcon = true;
		}
		// A null address gives an empty field; OK still waits for a key.
		txtEmail.Text = email ?? string.Empty;
	}

	private void txt_TextChanged(object? sender, EventArgs e)
		=> btnOk.Enabled = txtEmail.Text.Trim().Length > 0 && txtKey.Text.Trim().Length > 0;

	/// <summary>Nur ein Schlüssel, den die Lizenzprüfung annimmt, schließt den Dialog.</summary>
	private void btnOk_Click(object? sender, EventArgs e)
	{
		if (_services is null) return;
		// Both values are trimmed, so spaces pasted around the key do not count.
		if (_services.RequireLicense().Activate(txtKey.Text.Trim(), txtEmail.Text.Trim()))
		{
			// Setting DialogResult closes the modal dialog; the licence dialog then refreshes its
			// state.
			DialogResult = DialogResult.OK;
			return;
		}
		MessageBox.Show(this, L.T("Der Schlüssel ist ungültig oder nicht für diese E-Mail-Adresse ausgestellt. Bitte prüfen Sie beide Angaben."),
			Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		// Focus returns to the key, the field most likely mistyped.
		txtKey.Focus();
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
		lblKey = new Label();
		txtKey = new TextBox();
		btnOk = new Button();
		btnCancel = new Button();
		SuspendLayout();
		// lblInfo
		lblInfo.Location = new Point(20, 16);
		lblInfo.Name = "lblInfo";
		lblInfo.Size = new Size(440, 34);
		lblInfo.TabIndex = 0;
		lblInfo.Text = "Tragen Sie den Lizenzschlüssel aus Ihrer E-Mail ein, mit der Adresse, für die er ausgestellt ist.";
		lblInfo.UseMnemonic = false;
		// lblEmail
		lblEmail.AutoSize = true;
		lblEmail.Location = new Point(20, 63);
		lblEmail.Name = "lblEmail";
		lblEmail.TabIndex = 1;
		lblEmail.Text = "&E-Mail:";
		// txtEmail
		txtEmail.Location = new Point(110, 60);
		txtEmail.MaxLength = 200;
		txtEmail.Name = "txtEmail";
		txtEmail.Size = new Size(350, 23);
		txtEmail.TabIndex = 2;
		txtEmail.TextChanged += txt_TextChanged;
		// lblKey
		lblKey.AutoSize = true;
		lblKey.Location = new Point(20, 95);
		lblKey.Name = "lblKey";
		lblKey.TabIndex = 3;
		lblKey.Text = "&Schlüssel:";
		// txtKey
		txtKey.Location = new Point(110, 92);
		txtKey.Name = "txtKey";
		txtKey.Size = new Size(350, 23);
		txtKey.TabIndex = 4;
		txtKey.TextChanged += txt_TextChanged;
		toolTip.SetToolTip(txtKey, "Der Lizenzschlüssel, wie Sie ihn erhalten haben");
		// btnOk
		btnOk.Enabled = false;
		btnOk.Location = new Point(276, 134);
		btnOk.Name = "btnOk";
		btnOk.Size = new Size(88, 27);
		btnOk.TabIndex = 5;
		btnOk.Text = "OK";
		btnOk.UseVisualStyleBackColor = true;
		btnOk.Click += btnOk_Click;
		// btnCancel
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(372, 134);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(88, 27);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Abbrechen";
		btnCancel.UseVisualStyleBackColor = true;
		// LicenseKeyDialog
		AcceptButton = btnOk;
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(480, 176);
		Controls.Add(lblInfo);
		Controls.Add(lblEmail);
		Controls.Add(txtEmail);
		Controls.Add(lblKey);
		Controls.Add(txtKey);
		Controls.Add(btnOk);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "LicenseKeyDialog";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Lizenzschlüssel eingeben";
		ResumeLayout(false);
	}
}
