using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Feedback.Client;
using WelnoTix.Feedback.WinForms;
using WelnoTix.Licensing;
using WelnoTix.Localization;

namespace WelnoTix.AppServices.WinForms;

/// <summary>
/// Ein E-Mail mit vollständiger Adresse, wie es der Anbieter für eine Supportanfrage braucht –
/// die Bausteine, aus denen die Anwendung es zusammensetzt.
/// </summary>
public sealed record VendorMail(
	string To,
	string Subject,
	string Text,
	string ReplyToName,
	string ReplyToEmail,
	IReadOnlyList<FeedbackAttachment> Attachments);

/// <summary>
/// Was der zentrale Dienst von der Anwendung braucht.
/// </summary>
public sealed class WelnoTixServicesOptions
{
	/// <summary>Die Kennung der Anwendung: Lizenz und Rückmeldungen.</summary>
	public string Product { get; set; } = "";

	/// <summary>Der Anzeigename der Anwendung – in Fenstern, Berichten und E-Mails.</summary>
	public string AppName { get; set; } = "";

	/// <summary>Welche Angebote die Anwendung erhält.</summary>
	public AppFeatures Features { get; set; } = AppFeatures.Feedback;

	/// <summary>Der Dienst, der Lizenzen ausstellt und prüft – bei Bedarf auch ein eigener.</summary>
	public string ServerUrl { get; set; } = "https://lizenz.vendor.example";

	/// <summary>Der Dienst für Rückmeldungen und Supportanfragen.</summary>
	public string SupportUrl { get; set; } = "https://support.vendor.example";

	/// <summary>Der Datenordner der Anwendung: hier liegt die Lizenz.</summary>
	public string DataFolder { get; set; } = "";

	/// <summary>Die Version der Anwendung – wird zu jeder Rückmeldung mitgesendet.</summary>
	public string AppVersion { get; set; } = "";

	/// <summary>Der Veröffentlicher der Anwendung.</summary>
	public string Vendor { get; set; } = "vendor.example";

	/// <summary>Die Anschrift des Anbieters: an sie gehen Lizenzanfragen und Rückmeldungen per E-Mail.</summary>
	public string VendorAddress { get; set; } = "support@vendor.example";

	/// <summary>Die zum Anwendungslogo passende Akzentfarbe der Dialoge.</summary>
	public Color AccentColor { get; set; } = Color.FromArgb(0, 84, 78);

	/// <summary>Die Optionen der Lizenzprüfung; leere Angaben werden aus diesen Optionen ergänzt.</summary>
	public LicenseClientOptions License { get; set; } = new();

	/// <summary>Wie sich Absender von Rückmeldungen ohne gültige Lizenz ausweisen.</summary>
	public FeedbackAccess FeedbackAccess { get; set; }

	/// <summary>Ob Update-Infos per E-Mail angeboten werden.</summary>
	public bool OfferUpdates { get; set; }

	//───────────────  von der Anwendung vorgegebene Teile  ───────────────

	/// <summary>Das Logo der Anwendung, passend zum Fenstersymbol.</summary>
	public Image? Logo { get; set; }

	/// <summary>Das Fenstersymbol der Anwendung, auch in Nachrichten-Dialogen.</summary>
	public Icon? Icon { get; set; }

	/// <summary>Die Demo-Fassung. In der Demo gibt es keine Lizenz und nichts wird gesendet.</summary>
	public bool IsDemo { get; set; }

	/// <summary>
	/// Fragt das Betriebssystem nach Namen und Anschrift des Absenders.
	/// </summary>
	public Func<Task<(string Name, string Email)?>>? SuggestContactAsync { get; set; }

	/// <summary>
	/// Sendet eine E-Mail über das E-Mail-Programm des Systems: liefert den Namen des genutzten
	/// Programms, sonst null.
	/// </summary>
	public Func<VendorMail, Task<string?>>? SendMailAsync { get; set; }

	/// <summary>Schreibt im Protokoll der Anwendung.</summary>
	public Action<string, Exception?>? Log { get; set; }
}

/// <summary>
/// Der zentrale Dienst: er verbindet die Lizenz, die kostenlose Unterstützung und die Mitgestaltung
/// und bietet der Anwendung alles aus einer einzigen Quelle, samt der WinForms-Oberfläche des Feedbacks.
/// </summary>
public sealed class WelnoTixServices
{
	/// <summary>Legt den Dienst aus den Optionen an.</summary>
	/// <exception cref="ArgumentException">Die Kennung des Produkts oder der Datenordner fehlt.</exception>
	public WelnoTixServices(WelnoTixServicesOptions options)
	{
		if (String.IsNullOrWhiteSpace(options.Product)) throw new ArgumentException(L.T("Die Kennung der Anwendung (Product) fehlt."), nameof(options));
		if (String.IsNullOrWhiteSpace(options.DataFolder)) throw new ArgumentException(L.T("Der Datenordner (DataFolder) fehlt."), nameof(options));
		Options = options;

		// Ohne Lizenz-Angebot entsteht keine Lizenzprüfung.
		if (Options.Features.HasFlag(AppFeatures.License))
		{
			var license = Options.License;
			if (license.Product.Length == 0) license.Product = options.Product;
			if (license.AppName.Length == 0) license.AppName = options.AppName;
			if (license.ServerUrl == LicenseClientOptions.DefaultServerUrl) license.ServerUrl = options.ServerUrl;
			if (license.DataFolder.Length == 0) license.DataFolder = options.DataFolder;
			license.RequestAddress = options.VendorAddress;
			license.Log ??= options.Log;
			License = new LicenseClient(license);
		}
	}

	/// <summary>Die bei der Erstellung des Dienstes angegebenen Optionen.</summary>
	public WelnoTixServicesOptions Options { get; }

	/// <summary>Die Lizenzprüfung der Anwendung; ohne Angebot ist sie nicht gesetzt.</summary>
	public LicenseClient? License { get; }

	/// <summary>Ob die Anwendung das Angebot nutzt.</summary>
	public bool Has(AppFeatures feature) => (Options.Features & feature) == feature;

	/// <summary>Ob eine gültige Lizenz vorliegt — in der Demo nie.</summary>
	public bool IsLicensed => !Options.IsDemo && (License?.IsLicensed ?? false);

	/// <summary>Zählt den Programmstart und frischt die Lizenz im Hintergrund auf.</summary>
	public bool Start()
	{
		if (License is null || Options.IsDemo) return false;
		var started = License.CountStart();
		_ = Task.Run(() => License.RefreshAsync());
		return started;
	}

	//───────────────  die Angebote  ───────────────

	/// <summary>Zeigt den Lizenz-Dialog.</summary>
	public void ShowLicense(IWin32Window owner)
	{
		using var dialog = CreateLicenseDialog();
		dialog.ShowDialog(owner);
	}

	/// <summary>Legt den Lizenz-Dialog der Anwendung an (<see cref="LicenseDialog"/>).</summary>
	public LicenseDialog CreateLicenseDialog() => new(this);

	/// <summary>Der Dialog zur Eingabe des Lizenzschlüssels (<see cref="LicenseKeyDialog"/>).</summary>
	public LicenseKeyDialog CreateLicenseKeyDialog(string? email) => new(this, email);

	/// <summary>
	/// Die Lizenzprüfung, sofern die Anwendung das Angebot Lizenz nutzt.
	/// </summary>
	/// <exception cref="InvalidOperationException">Die Anwendung nutzt keine Lizenz.</exception>
	internal LicenseClient RequireLicense() => License
		?? throw new InvalidOperationException(L.T("Die Anwendung nutzt keine Lizenz (AppFeatures.License)."));

	/// <summary>Der Dialog zum Senden eines Vorschlags, zur Fehlerkunde oder zur Support-Anfrage.</summary>
	public void ShowSubmit(IWin32Window owner, FeedbackBoard board = FeedbackBoard.Suggestions)
		=> CreateFeedbackUi(board).ShowSubmit(owner);

	/// <summary>Zeigt die eigenen Vorschläge und ihren Antworttext.</summary>
	public void ShowMine(IWin32Window owner, FeedbackBoard board = FeedbackBoard.Suggestions)
		=> CreateFeedbackUi(board).ShowMine(owner);

	/// <summary>Zeigt die Abstimmung über Vorschläge.</summary>
	public void ShowVotes(IWin32Window owner)
		=> CreateFeedbackUi().ShowVotes(owner);

	/// <summary>Ob eine Abstimmung über Vorschläge angeboten wird — in der Demo und ohne Vorschläge nie.</summary>
	public Task<bool> IsVotingOfferedAsync()
		=> !Options.IsDemo && Has(AppFeatures.Suggestions) ? CreateFeedbackUi().IsVotingOfferedAsync() : Task.FromResult(false);

	/// <summary>Weist auf offene Abstimmungen hin — in der Demo und ohne Vorschläge nicht.</summary>
	public Task PromptOpenVotesAsync(IWin32Window owner)
		=> !Options.IsDemo && Has(AppFeatures.Suggestions) ? CreateFeedbackUi().PromptOpenVotesAsync(owner) : Task.CompletedTask;

	/// <summary>
	/// Fragt nach der E-Mail-Adresse für Update-Meldungen und meldet sie beim zentralen Dienst an.
	/// </summary>
	public Task ShowUpdatesAsync(IWin32Window owner) => CreateFeedbackUi().ShowUpdatesAsync(owner);

	/// <summary>
	/// Die Rückmeldeoberfläche aus den Optionen — für Fälle, für die die grundlegenden Methoden
	/// (<see cref="ShowSubmit"/> usw.) nicht ausreichen.
	/// </summary>
	public FeedbackUi CreateFeedbackUi(FeedbackBoard board = FeedbackBoard.Suggestions)
	{
		// In der Demo oder ohne Lizenz-Angebot gibt es keine Lizenzdaten.
		var license = License is not null && !Options.IsDemo ? License.Load() : new LicenseData();
		var identity = CreateFeedbackIdentity();
		var client = new FeedbackClient(new FeedbackClientOptions
		{
			ServerUrl = Options.SupportUrl,
			Product = Options.Product,
			Identity = identity,
			Board = board,
			AppVersion = Options.AppVersion,
		});

		var texts = FeedbackTexts.For(board);
		// Name und E-Mail werden aus der Lizenz voreingetragen.
		var options = new FeedbackUiOptions
		{
			AppName = Options.AppName,
			Vendor = Options.Vendor,
			Icon = Options.Icon,
			DefaultName = license.Name.Length > 0 ? license.Name : license.Company,
			DefaultEmail = license.Email,

			// in der Demo wird zwar nichts gesendet, der Dialog bleibt aber benutzbar.
			SendingDisabledMessage = Options.IsDemo ? L.T("In der Demo wird nichts gesendet.") : null,
			UnavailableMessage = identity is null && !Options.IsDemo
				? L.T("{0} sind in dieser Installation nur mit Lizenz möglich.", texts.Caption) +
				  (License is not null ? L.T(" Den Lizenzschlüssel tragen Sie unter „Hilfe → Lizenz“ ein.") : null)
				: null,
			SubmitFallback = Options.SendMailAsync is null ? null :
				async (_, fallback) => await SendFeedbackByMailAsync(fallback, texts),
			Log = Options.Log,

			OfferUpdates = Options.OfferUpdates,
		};
		return new FeedbackUi(client, options);
	}

	/// <summary>
	/// Wie <see cref="CreateFeedbackUi"/>: die Anmeldung für Vorschläge und Rückmeldungen aus den Optionen.
	/// </summary>
	public FeedbackIdentity? CreateFeedbackIdentity()
	{
		var license = License is not null && !Options.IsDemo ? License.Load() : new LicenseData();
		var key = License is not null && !Options.IsDemo ? License.ValidLicense(license) : null;
		if (key is not null)
			return FeedbackIdentity.License(key.Value.Info.Email, key.Value.Key);

		return Options.FeedbackAccess switch
		{
			FeedbackAccess.Email => FeedbackIdentity.VerifiedEmail(Options.DataFolder, Options.Product),
			FeedbackAccess.License => null,
			_ => FeedbackIdentity.Device(Options.DataFolder),
		};
	}

	/// <summary>
	/// Sendet eine Rückmeldung per E-Mail an den Anbieter, wenn der Dienst sie nicht annimmt — mit der
	/// vollständigen Absender-Anschrift. Die Nachricht ist dieselbe wie über den Dienst.
	/// </summary>
	private async Task<bool> SendFeedbackByMailAsync(FeedbackFallback fallback, FeedbackTexts texts)
	{
		if (Options.IsDemo) return false;
		var kind = ReferenceEquals(texts, FeedbackTexts.Support) ? L.T("Supportanfrage") : L.T("Vorschlag");
		var subject = $"{kind} {Options.AppName} – {(fallback.Name.Length > 0 ? fallback.Name : fallback.Email.Length > 0 ? fallback.Email : "anonym")}";
		var text = string.Join(Environment.NewLine,
			"Name: " + fallback.Name,
			"E-Mail: " + fallback.Email,
			L.T("Version: ") + Options.AppVersion,
			"Programmfenster: " + fallback.Context,
			"",
			fallback.Text);

		var client = await SendMailAsync(new VendorMail(
			Options.VendorAddress, subject, text, fallback.Name, fallback.Email, fallback.Images));
		if (client is not null)
			Log(L.T("{0} per E-Mail über {1} gesendet", kind, client), null);
		return client is not null;
	}

	/// <summary>Die WelnoTix-Menüpunkte für das Hilfe-Menü der Anwendung (Angebote nach <see cref="WelnoTixServicesOptions.Features"/>).</summary>
	public ToolStripItem[] CreateHelpMenuItems(IWin32Window owner)
	{
		var items = new List<ToolStripItem>();
		if (Has(AppFeatures.Suggestions))
		{
			items.Add(new ToolStripMenuItem(L.T("&Vorschlag senden / Fehler melden…"), null, (_, _) => ShowSubmit(owner)));
			items.Add(new ToolStripMenuItem(L.T("&Meine Vorschläge…"), null, (_, _) => ShowMine(owner)));
		}

		if (Has(AppFeatures.Support))
		{
			if (items.Count > 0)
				items.Add(new ToolStripSeparator());
			items.Add(new ToolStripMenuItem(L.T("&Supportanfrage stellen…"), null,
				(_, _) => ShowSubmit(owner, FeedbackBoard.Support)));
			items.Add(new ToolStripMenuItem(L.T("Meine Supp&ortanfragen…"), null,
				(_, _) => ShowMine(owner, FeedbackBoard.Support)));
		}

		if (Options.OfferUpdates)
		{
			if (items.Count > 0)
				items.Add(new ToolStripSeparator());
			items.Add(new ToolStripMenuItem(L.T("&Update-Infos per E-Mail…"), null, async (_, _) => await ShowUpdatesAsync(owner)));
		}

		if (Has(AppFeatures.License))
		{
			if (items.Count > 0)
				items.Add(new ToolStripSeparator());
			// Hier wird nur der Lizenz-Dialog geöffnet.
			items.Add(new ToolStripMenuItem(L.T("&Lizenz…"), null, (_, _) => ShowLicense(owner)));
		}
		return [.. items];
	}

	internal async Task<string?> SendMailAsync(VendorMail mail)
		=> Options.SendMailAsync is null || Options.IsDemo ? null : await Options.SendMailAsync(mail);

	internal void Log(string text, Exception? ex)
		=> Options.Log?.Invoke(text, ex);
}
