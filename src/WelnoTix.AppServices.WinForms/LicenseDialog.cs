/*
 * Shows the licence state and lets the user request a licence or enter a key. The services
 * constructor loads the saved licence data into the fields and shows the state. OnShown then fills
 * the plan list from the licence API and, when name and e-mail are empty, a suggested contact. A
 * request first saves the entries, then calls the licence API, and sends an e-mail only when that
 * call throws a network, timeout, state or JSON error. In the demo the request group and key
 * button are disabled, and the constructor and ShowState do not touch the licence client.
 */
using System.ComponentModel;
using System.Net.Mail;
using WelnoTix.Licensing;
using WelnoTix.Localization;

namespace WelnoTix.AppServices.WinForms;

/// <summary>
/// Der Lizenz-Dialog: Stand der Lizenz, Kontaktangaben und Lizenzform, die Lizenz anfordern –
/// über die Lizenz-API oder per E-Mail – und den Schlüssel eingeben.
/// </summary>
public class LicenseDialog : Form
{
	/// <summary>
	/// Null only after the designer constructor; OnShown and the click handlers then return early,
	/// while ShowState and License assume it is set.
	/// </summary>
	private readonly WelnoTixServices? _services;

	private IContainer? components;
	private PictureBox picLogo = null!;
	private Label lblTitle = null!;
	private Label lblState = null!;
	private GroupBox grpRequest = null!;
	private Label lblName = null!;
	private TextBox txtName = null!;
	private Label lblCompany = null!;
	private TextBox txtCompany = null!;
	private Label lblAddress = null!;
	private TextBox txtAddress = null!;
	private Label lblEmail = null!;
	private TextBox txtEmail = null!;
	private Label lblPlan = null!;
	private ComboBox cboPlan = null!;
	private Button btnRequest = null!;
	private Button btnKey = null!;
	private Button btnClose = null!;
	private ToolTip toolTip = null!;

	public LicenseDialog()  // Designer
	{
		InitializeComponent();
		// Runs after InitializeComponent, so it works on the controls and default texts created
		// there.
		WelnoTix.Localization.WinForms.Localizer.Apply(this);
	}

	internal LicenseDialog(WelnoTixServices services) : this()
	{
		_services = services;
		var options = services.Options;
		if (options.Icon is not null)
		{
			Icon = options.Icon;
			ShowIcon = true;
		}
		picLogo.Image = options.Logo;
		picLogo.Visible = options.Logo is not null;
		lblTitle.ForeColor = options.AccentColor;
		lblTitle.Text = L.T("Lizenz für {0}", options.AppName);
		// In der Demo gibt es keine Lizenz: weder anfordern noch eintragen.
		grpRequest.Enabled = btnKey.Enabled = !options.IsDemo;

		var data = options.IsDemo ? new LicenseData() : services.RequireLicense().Load();
		txtName.Text = data.Name;
		txtCompany.Text = data.Company;
		// Makes every stored line break the platform's: "a\r\nb" becomes "a\nb" and then "a" +
		// NewLine + "b"; replacing "\r\n" first keeps it from becoming "\r\r\n".
		txtAddress.Text = data.Address.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
		txtEmail.Text = data.Email;
		ShowState();
	}

	/// <summary>
	/// Calls RequireLicense again on each use and is valid only when _services is set.
	/// </summary>
	private LicenseClient License => _services!.RequireLicense();

	/// <summary>Für wen, welche Lizenzform, bis wann – oder ohne Lizenz mit der Zahl der Programmstarts.</summary>
	private void ShowState()
	{
		if (_services!.Options.IsDemo)
		{
			lblState.Text = L.T("Dies ist die Demo-Fassung. Sie kann nicht lizenziert werden.");
			return;
		}
		var data = License.Load();
		var info = License.KeyInfo(data);
		// A missing ValidUntilUtc means an unlimited licence; the text is worded once for both key
		// cases below.
		var until = info?.ValidUntilUtc is { } end ? L.T("gültig bis {0:d}", end) : L.T("unbefristet");
		// A valid licence gives the licensed line, a key that is readable but not valid gives the
		// expired line, and no key info gives the count of starts without a licence.
		lblState.Text = License.ValidLicense(data) is not null
			? L.T("Lizenziert für {0} – {1}, {2}.", info!.Email, KindText(info.Kind), until)
			: info is not null
				? L.T("Die Lizenz für {0} ist abgelaufen ({1}).", info.Email, until)
				: L.T("Nicht lizenziert – bisher {0} Programmstarts ohne Lizenz.", data.StartCount);
	}

	/// <summary>
	/// Any kind other than Trial, Monthly and Yearly is shown as a purchased licence.
	/// </summary>
	private static string KindText(LicenseKind kind) => kind switch
	{
		LicenseKind.Trial => L.T("Testlizenz"),
		LicenseKind.Monthly => L.T("Monatslizenz"),
		LicenseKind.Yearly => L.T("Jahreslizenz"),
		_ => L.T("Kauflizenz"),
	};

	protected override async void OnShown(EventArgs e)
	{
		base.OnShown(e);
		if (_services is null || _services.Options.IsDemo) return;
		// Ohne eigene Angaben schlägt das System Namen und Anschrift vor.
		if (txtName.Text.Length == 0 && txtEmail.Text.Length == 0 && _services.Options.SuggestContactAsync is { } suggest
			&& await suggest() is { } contact && !IsDisposed)
		{
			// Taken only if both fields were empty before the await and the dialog is still open.
			txtName.Text = contact.Name;
			txtEmail.Text = contact.Email;
		}
		try
		{
			var plans = await License.GetPlansAsync();
			// The dialog may have closed while the plans were loading, so its controls are left
			// alone.
			if (IsDisposed) return;
			cboPlan.Items.Clear();
			cboPlan.Items.AddRange(plans.Cast<object>().ToArray());
			var saved = License.Load().Plan;
			// The saved plan id comes first, then the plan marked as default, then the first plan;
			// an empty list leaves nothing selected.
			cboPlan.SelectedItem = plans.FirstOrDefault(p => p.Id == saved) ?? plans.FirstOrDefault(p => p.IsDefault) ?? plans.FirstOrDefault();
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or System.Text.Json.JsonException)
		{
			// Ohne Lizenz-API bleibt nur die Anfrage per E-Mail, mit der zuletzt gespeicherten Lizenzform.
			_services.Log(L.T("Lizenzformen laden"), ex);
			// With nothing selected, the request keeps the saved plan through the ?? fallback when
			// it is saved.
			cboPlan.Enabled = false;
		}
	}

	/// <summary>Speichert die Angaben und fordert die Lizenz an – über die Lizenz-API, sonst per E-Mail.</summary>
	private async void btnRequest_Click(object? sender, EventArgs e)
	{
		if (_services is null) return;
		var email = txtEmail.Text.Trim();
		// Checked before anything is saved, so an invalid address leaves the stored data
		// unchanged.
		if (!MailAddress.TryCreate(email, out _))
		{
			MessageBox.Show(this, L.T("Bitte geben Sie eine gültige E-Mail-Adresse ein."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			txtEmail.Focus();
			return;
		}
		var data = License.Load();
		data.Name = txtName.Text.Trim();
		data.Company = txtCompany.Text.Trim();
		data.Address = txtAddress.Text.Trim();
		data.Email = email;
		data.Plan = (cboPlan.SelectedItem as LicensePlanInfo)?.Id ?? data.Plan;
		data.RequestedUtc = DateTime.UtcNow;
		// Saved before the network call, so the entries are kept even if the request fails.
		License.Save(data);

		// Disabled for the whole request to block a second click; the finally re-enables it only
		// if the dialog is still open.
		btnRequest.Enabled = false;
		UseWaitCursor = true;
		try
		{
			// An empty plan id is sent as null.
			var result = await License.RequestAsync(data, email, _services.Options.AppVersion, data.Plan.Length > 0 ? data.Plan : null);
			// If the request was not sent, the server's error is shown; if payment is required,
			// the payment notice; otherwise the key is promised to the given address.
			var text = !result.Sent ? L.T("Die Anfrage wurde abgelehnt: ") + result.Error
				: result.PaymentRequired ? L.T("Ihre Anfrage ist eingegangen. Sie erhalten per E-Mail die Angaben zur Zahlung; danach kommt der Lizenzschlüssel.")
				: L.T("Ihre Anfrage ist eingegangen. Den Lizenzschlüssel erhalten Sie per E-Mail an {0}.", email);
			if (!IsDisposed)
				MessageBox.Show(this, text, Text, MessageBoxButtons.OK, result.Sent ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or System.Text.Json.JsonException)
		{
			// Only these four exception types count as the API being unreachable and lead to the
			// request by mail.
			_services.Log(L.T("Lizenz anfordern: Lizenz-API nicht erreichbar"), ex);
			await RequestByMailAsync(data, email);
		}
		finally
		{
			if (!IsDisposed)
			{
				UseWaitCursor = false;
				btnRequest.Enabled = true;
			}
		}
	}

	/// <summary>Die Anfrage als E-Mail an die Anfrage-Adresse, mit dem Text aus <see cref="LicenseClient.RequestText"/>.</summary>
	private async Task RequestByMailAsync(LicenseData data, string email)
	{
		var options = _services!.Options;
		var address = License.Options.RequestAddress;
		// The result names the mail route used; null means the user has to send the request
		// themselves.
		var client = await _services.SendMailAsync(new VendorMail(address, L.T("Lizenzanfrage {0}", options.AppName),
			License.RequestText(data, options.AppVersion), data.Name, email, []));
		if (IsDisposed) return;
		MessageBox.Show(this, client is not null
				? L.T("Die Lizenz-API ist nicht erreichbar. Ihre Anfrage wurde per E-Mail über {0} an {1} gesendet.", client, address)
				: L.T("Die Lizenz-API ist nicht erreichbar. Bitte senden Sie Ihre Anfrage per E-Mail an {0}.", address),
			Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
	}

	private void btnKey_Click(object? sender, EventArgs e)
	{
		if (_services is null) return;
		using var dialog = _services.CreateLicenseKeyDialog(txtEmail.Text.Trim());
		// Only an accepted key refreshes the state line.
		if (dialog.ShowDialog(this) == DialogResult.OK)
			ShowState();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout with German default texts, which Localizer.Apply processes afterwards.
	/// </summary>
	private void InitializeComponent()
	{
		components = new Container();
		toolTip = new ToolTip(components);
		picLogo = new PictureBox();
		lblTitle = new Label();
		lblState = new Label();
		grpRequest = new GroupBox();
		lblName = new Label();
		txtName = new TextBox();
		lblCompany = new Label();
		txtCompany = new TextBox();
		lblAddress = new Label();
		txtAddress = new TextBox();
		lblEmail = new Label();
		txtEmail = new TextBox();
		lblPlan = new Label();
		cboPlan = new ComboBox();
		btnRequest = new Button();
		btnKey = new Button();
		btnClose = new Button();
		((ISupportInitialize)picLogo).BeginInit();
		grpRequest.SuspendLayout();
		SuspendLayout();
		// picLogo
		picLogo.Location = new Point(20, 16);
		picLogo.Name = "picLogo";
		picLogo.Size = new Size(48, 48);
		picLogo.SizeMode = PictureBoxSizeMode.Zoom;
		picLogo.TabStop = false;
		// lblTitle
		lblTitle.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
		lblTitle.Location = new Point(80, 16);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(420, 24);
		lblTitle.TabIndex = 0;
		lblTitle.Text = "Lizenz";
		lblTitle.UseMnemonic = false;
		// lblState
		lblState.Location = new Point(80, 44);
		lblState.Name = "lblState";
		lblState.Size = new Size(420, 36);
		lblState.TabIndex = 1;
		lblState.UseMnemonic = false;
		// grpRequest
		grpRequest.Controls.Add(lblName);
		grpRequest.Controls.Add(txtName);
		grpRequest.Controls.Add(lblCompany);
		grpRequest.Controls.Add(txtCompany);
		grpRequest.Controls.Add(lblAddress);
		grpRequest.Controls.Add(txtAddress);
		grpRequest.Controls.Add(lblEmail);
		grpRequest.Controls.Add(txtEmail);
		grpRequest.Controls.Add(lblPlan);
		grpRequest.Controls.Add(cboPlan);
		grpRequest.Controls.Add(btnRequest);
		grpRequest.Location = new Point(20, 90);
		grpRequest.Name = "grpRequest";
		grpRequest.Size = new Size(480, 262);
		grpRequest.TabIndex = 2;
		grpRequest.TabStop = false;
		grpRequest.Text = "Lizenz anfordern";
		// lblName
		lblName.AutoSize = true;
		lblName.Location = new Point(14, 28);
		lblName.Name = "lblName";
		lblName.TabIndex = 0;
		lblName.Text = "&Name:";
		// txtName
		txtName.Location = new Point(110, 25);
		txtName.MaxLength = 200;
		txtName.Name = "txtName";
		txtName.Size = new Size(354, 23);
		txtName.TabIndex = 1;
		// lblCompany
		lblCompany.AutoSize = true;
		lblCompany.Location = new Point(14, 60);
		lblCompany.Name = "lblCompany";
		lblCompany.TabIndex = 2;
		lblCompany.Text = "&Firma:";
		// txtCompany
		txtCompany.Location = new Point(110, 57);
		txtCompany.MaxLength = 200;
		txtCompany.Name = "txtCompany";
		txtCompany.Size = new Size(354, 23);
		txtCompany.TabIndex = 3;
		// lblAddress
		lblAddress.AutoSize = true;
		lblAddress.Location = new Point(14, 92);
		lblAddress.Name = "lblAddress";
		lblAddress.TabIndex = 4;
		lblAddress.Text = "A&dresse:";
		// txtAddress
		txtAddress.AcceptsReturn = true;
		txtAddress.Location = new Point(110, 89);
		txtAddress.MaxLength = 500;
		txtAddress.Multiline = true;
		txtAddress.Name = "txtAddress";
		txtAddress.Size = new Size(354, 52);
		txtAddress.TabIndex = 5;
		// lblEmail
		lblEmail.AutoSize = true;
		lblEmail.Location = new Point(14, 152);
		lblEmail.Name = "lblEmail";
		lblEmail.TabIndex = 6;
		lblEmail.Text = "&E-Mail:";
		// txtEmail
		txtEmail.Location = new Point(110, 149);
		txtEmail.MaxLength = 200;
		txtEmail.Name = "txtEmail";
		txtEmail.Size = new Size(354, 23);
		txtEmail.TabIndex = 7;
		toolTip.SetToolTip(txtEmail, "An diese Adresse kommt der Lizenzschlüssel");
		// lblPlan
		lblPlan.AutoSize = true;
		lblPlan.Location = new Point(14, 184);
		lblPlan.Name = "lblPlan";
		lblPlan.TabIndex = 8;
		lblPlan.Text = "&Lizenzform:";
		// cboPlan
		cboPlan.DropDownStyle = ComboBoxStyle.DropDownList;
		cboPlan.Location = new Point(110, 181);
		cboPlan.Name = "cboPlan";
		cboPlan.Size = new Size(354, 23);
		cboPlan.TabIndex = 9;
		// btnRequest
		btnRequest.Location = new Point(310, 219);
		btnRequest.Name = "btnRequest";
		btnRequest.Size = new Size(154, 27);
		btnRequest.TabIndex = 10;
		btnRequest.Text = "Lizenz &anfordern";
		btnRequest.UseVisualStyleBackColor = true;
		btnRequest.Click += btnRequest_Click;
		toolTip.SetToolTip(btnRequest, "Die Angaben senden – ist der Server nicht erreichbar, per E-Mail");
		// btnKey
		btnKey.Location = new Point(20, 366);
		btnKey.Name = "btnKey";
		btnKey.Size = new Size(154, 27);
		btnKey.TabIndex = 3;
		btnKey.Text = "&Schlüssel eingeben…";
		btnKey.UseVisualStyleBackColor = true;
		btnKey.Click += btnKey_Click;
		toolTip.SetToolTip(btnKey, "Einen erhaltenen Lizenzschlüssel eintragen");
		// btnClose
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(412, 366);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(88, 27);
		btnClose.TabIndex = 4;
		btnClose.Text = "Schließen";
		btnClose.UseVisualStyleBackColor = true;
		// LicenseDialog
		AutoScaleDimensions = new SizeF(7F, 15F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnClose;
		ClientSize = new Size(520, 410);
		Controls.Add(picLogo);
		Controls.Add(lblTitle);
		Controls.Add(lblState);
		Controls.Add(grpRequest);
		Controls.Add(btnKey);
		Controls.Add(btnClose);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "LicenseDialog";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Lizenz";
		((ISupportInitialize)picLogo).EndInit();
		grpRequest.ResumeLayout(false);
		grpRequest.PerformLayout();
		ResumeLayout(false);
	}
}
