using WelnoTix.AppServices.WinForms;
using WelnoTix.Feedback.WinForms;
using WelnoTix.Localization;

namespace WelnoTix.Example;

/// <summary>
/// Ein kurzes Beispiel einer Anwendung, die die WelnoTix-Bibliotheken nutzt: sie legt den Dienst
/// an, baut ihr Hilfe-Menü daraus und zählt den Programmstart. Die Server stehen in der
/// Umgebungsvariable WELNOTIX_SERVER_URL (sonst der Stand-in-Server auf diesem Rechner, Port 5080).
/// </summary>
internal static class Program
{
	[STAThread]
	private static void Main(string[] args)
	{
		// Die Sprache kommt als erstes Argument, z. B. „en“; ohne Angabe Deutsch.
		if (args.Length > 0)
			Localizer.SetLanguage(args[0]);
		var serverUrl = Environment.GetEnvironmentVariable("WELNOTIX_SERVER_URL") is { Length: > 0 } url ? url : "http://127.0.0.1:5080";
		var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelnoTixExample");
		var outbox = Path.Combine(dataFolder, "Postausgang");

		var services = new WelnoTixServices(new WelnoTixServicesOptions
		{
			Product = "WelnoTixExample",
			AppName = "WelnoTix-Beispiel",
			Features = AppFeatures.Feedback | AppFeatures.License,
			ServerUrl = serverUrl,
			SupportUrl = serverUrl,
			DataFolder = dataFolder,
			AppVersion = "1.0",
			FeedbackAccess = FeedbackAccess.Email,
			OfferUpdates = true,
			// Statt eines E-Mail-Programms: die Mail als Datei in den Postausgang.
			SendMailAsync = mail =>
			{
				Directory.CreateDirectory(outbox);
				var path = Path.Combine(outbox, $"mail-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
				File.WriteAllText(path, $"An: {mail.To}\r\nAntwort an: {mail.ReplyToName} <{mail.ReplyToEmail}>\r\nBetreff: {mail.Subject}\r\n"
					+ $"Anhänge: {string.Join(", ", mail.Attachments.Select(a => a.FileName))}\r\n\r\n{mail.Text}");
				Console.WriteLine("Mail in den Postausgang geschrieben: " + path);
				return Task.FromResult<string?>(L.T("den Postausgang ({0})", outbox));
			},
			Log = (text, ex) => Console.WriteLine(text + (ex is null ? "" : ": " + ex.Message)),
		});
		Application.EnableVisualStyles();
		Application.Run(new MainForm(services));
	}
}

/// <summary>Das Hauptfenster: ein Dokument, die Sprachwahl und das Hilfe-Menü aus dem Dienst.</summary>
internal sealed class MainForm : Form, IFeedbackContext
{
	private readonly WelnoTixServices _services;
	private readonly MenuStrip _menu = new();
	private readonly ToolStripMenuItem _language = new();
	private readonly ToolStripMenuItem _help = new();

	public MainForm(WelnoTixServices services)
	{
		_services = services;
		Text = "WelnoTix-Beispiel";
		ClientSize = new Size(640, 400);
		Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = L.T("Ein Beispieldokument.") });
		_menu.Items.AddRange(new ToolStripItem[] { _language, _help });
		foreach (var language in Localizer.Languages)
			_language.DropDownItems.Add(language.NativeName, null, (_, _) => { Localizer.SetLanguage(language.Code); BuildMenus(); });
		Controls.Add(_menu);
		MainMenuStrip = _menu;
		BuildMenus();
	}

	public string FeedbackContext => L.T("Beispieldokument");

	/// <summary>Die Menütexte folgen der gewählten Sprache.</summary>
	private void BuildMenus()
	{
		_language.Text = Localizer.LanguageMenuText(accessKey: true);
		_help.Text = L.T("&Hilfe");
		_help.DropDownItems.Clear();
		_help.DropDownItems.AddRange(_services.CreateHelpMenuItems(this));
		_ = AddVotesAsync();
	}

	private async Task AddVotesAsync()
	{
		if (await _services.IsVotingOfferedAsync() && !IsDisposed)
		{
			_help.DropDownItems.Insert(2, new ToolStripMenuItem(L.T("&Abstimmungen…"), null, (_, _) => _services.ShowVotes(this)));
		}
	}

	protected override async void OnShown(EventArgs e)
	{
		base.OnShown(e);
		// Erinnert alle paar Programmstarts ohne Lizenz an den Lizenz-Dialog.
		if (_services.Start())
			_services.ShowLicense(this);
		await _services.PromptOpenVotesAsync(this);
	}
}
