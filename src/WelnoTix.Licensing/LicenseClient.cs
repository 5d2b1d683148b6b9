/*
 * Keeps license state in a JSON file under a data folder and decides which key counts: the key
 * stored in that file is tried first, then the machine key from the options. Each key is checked
 * offline, through LicenseKey's signed format or the optional legacy reader, against an email, and
 * it is accepted only while it has not expired past the grace days. Every state query calls Load
 * again, and every change follows the order Load, modify, Save. Over HTTP it lists plans, sends
 * key requests and renews time-limited keys, all below the base address api/{product}/ that the
 * constructor builds.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelnoTix.Licensing;

/// <summary>
/// Settings read by LicenseClient; Product and DataFolder must be non-blank, or the constructor
/// throws.
/// </summary>
public sealed class LicenseClientOptions
{
    public const string DefaultServerUrl = "https://lizenz.example";

    /// <summary>Kennung der Anwendung, liegt unter /api/{Product}/.</summary>
    public string Product { get; set; } = string.Empty;

    /// <summary>
    /// Appears only in the first line of RequestText.
    /// </summary>
    public string AppName { get; set; } = string.Empty;
    /// <summary>
    /// If this does not form an absolute URI, the client stays unconfigured: plan and request calls
    /// throw, and RefreshAsync returns false.
    /// </summary>
    public string ServerUrl { get; set; } = DefaultServerUrl;
    public string DataFolder { get; set; } = string.Empty;
    /// <summary>
    /// Combined with DataFolder to give FilePath.
    /// </summary>
    public string FileName { get; set; } = "license.json";

    /// <summary>Öffentlicher Verifizierungsschlüssel.</summary>
    public LicensePublicKeys? PublicKeys { get; set; }

    /// <summary>Liest alte Schlüssel weiter ein.</summary>
    public Func<string, LicenseKeyInfo?>? LegacyKeyReader { get; set; }

    /// <summary>
    /// Handed to LicenseKey to read and recognise signed keys.
    /// </summary>
    public string KeyPrefix { get; set; } = "DCL";

    /// <summary>Code des Partners, beim Anfordern angegeben.</summary>
    public string PartnerCode { get; set; } = string.Empty;

    /// <summary>Schlüssel dieses Computers.</summary>
    public string MachineKey { get; set; } = string.Empty;

    /// <summary>E-Mail-Adresse zum Schlüssel dieses Computers.</summary>
    public string MachineEmail { get; set; } = string.Empty;

    /// <summary>Tage, die eine abgelaufene Lizenz noch gilt.</summary>
    public int GraceDays { get; set; } = 14;
    /// <summary>
    /// CountStart signals a reminder on every Nth unlicensed start; zero or a negative value turns
    /// reminders off.
    /// </summary>
    public int ReminderInterval { get; set; } = 10;
    public string RequestAddress { get; set; } = "anfrage@lizenz.example";
    /// <summary>
    /// Applied to the HttpClient created in the constructor.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Receives a text and an optional exception; when null, log output is dropped.
    /// </summary>
    public Action<string, Exception?>? Log { get; set; }
}

/// <summary>
/// Verbindet sich mit der Lizenz-API und pflegt die Lizenzdaten in einer lokalen Datei.
/// </summary>
public sealed class LicenseClient
{
    private readonly HttpClient _http;
    /// <summary>
    /// Null when ServerUrl is not an absolute URI; IsConfigured and Url depend on it.
    /// </summary>
    private readonly Uri? _base;

    public LicenseClient(LicenseClientOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.Product))
        {
            throw new ArgumentException("Die Kennung der Anwendung (Product) fehlt.", nameof(options));
        }
        if (string.IsNullOrWhiteSpace(options.DataFolder))
        {
            throw new ArgumentException("Der Datenordner (DataFolder) fehlt.", nameof(options));
        }
        Options = options;

        // A trailing slash is needed because relative resolution replaces the last segment:
        // "server/x" plus "api/p/" gives "server/api/p/", but "server/x/" gives "server/x/api/p/".
        // TrimEnd first collapses repeated slashes.
        if (Uri.TryCreate(options.ServerUrl.TrimEnd('/') + "/", UriKind.Absolute, out var uri))
        {
            // The normalized product is escaped as one path segment, and its closing slash keeps
            // "plans", "requests" and "refresh" below it.
            _base = new Uri(uri, "api/" + Uri.EscapeDataString(LicenseKey.NormalizeProduct(options.Product)) + "/");
        }
        _http = new HttpClient(new UiLanguageHandler()) { Timeout = options.Timeout };
    }

    public LicenseClientOptions Options { get; }
    public bool IsConfigured => _base is not null;
    public string FilePath => Path.Combine(Options.DataFolder, Options.FileName);

    /// <summary>
    /// A missing file, an unreadable file or invalid JSON yields an empty LicenseData, as does a
    /// JSON null; only the listed exception types are caught and logged.
    /// </summary>
    public LicenseData Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                return JsonSerializer.Deserialize<LicenseData>(File.ReadAllText(FilePath)) ?? new LicenseData();
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Log("Lizenzdaten laden", ex);
        }
        return new LicenseData();
    }

    /// <summary>
    /// The folder is created on demand, and write failures are only logged, so callers cannot tell
    /// whether the data persisted.
    /// </summary>
    public void Save(LicenseData data)
    {
        try
        {
            Directory.CreateDirectory(Options.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(data, JsonOptions));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log("Lizenzdaten speichern", ex);
        }
    }

    /// <summary>Liefert die Angaben zu einem Schlüssel, ohne Internet.</summary>
    public bool TryRead(string key, string email, out LicenseKeyInfo info)
    {
        // Assigned so the out value is set on the false paths; callers must ignore it whenever the
        // method returns false.
        info = default!;
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(email))
        {
            return false;
        }
        // The signed format is tried first; the legacy reader is asked only when this fails.
        if (LicenseKey.TryReadSigned(key, Options.Product, email, Options.KeyPrefix, out info, Options.PublicKeys))
        {
            return true;
        }
        var legacy = Options.LegacyKeyReader?.Invoke(key);
        // The legacy email is compared with ordinal equality against the normalized input, so the
        // reader must return normalized addresses.
        if (legacy is not null && legacy.Email == LicenseKey.NormalizeEmail(email))
        {
            info = legacy;
            return true;
        }
        return false;
    }

    /// <summary>Liegt der Text in der Form eines Schlüssels vor?</summary>
    public bool LooksLikeKey(string key)
        => LicenseKey.IsSignedFormat(key, Options.KeyPrefix) || (key is not null && Options.LegacyKeyReader?.Invoke(key) is not null);

    /// <summary>Für welche E-Mail-Adresse wurde der Text ausgestellt?</summary>
    public string? EmailInKey(string key) => key is null ? null : Options.LegacyKeyReader?.Invoke(key)?.Email;

    /// <summary>Gültiger Schlüssel und seine Angaben, der eigene vor dem des Geräts.</summary>
    public (string Key, LicenseKeyInfo Info)? ValidLicense(LicenseData data)
    {
        // The file's own key wins over the machine key when both are current; null when neither
        // is.
        if (IsCurrent(data.Key, OwnEmail(data), out var own))
        {
            return (data.Key, own);
        }
        if (IsCurrent(Options.MachineKey, MachineEmail, out var device))
        {
            return (Options.MachineKey, device);
        }
        return null;
    }

    /// <summary>Gültiger Schlüssel, der eigene vor dem des Geräts.</summary>
    public string? ValidKey(LicenseData data) => ValidLicense(data)?.Key;

    /// <summary>E-Mail-Adresse der gültigen Lizenz.</summary>
    public string? LicensedEmail(LicenseData data) => ValidLicense(data)?.Info.Email;

    /// <summary>Angaben des wirksamen Schlüssels, auch abgelaufen.</summary>
    public LicenseKeyInfo? KeyInfo(LicenseData data)
    {
        // Falls back to the own key, then the machine key, even if expired, so an expired key's
        // data can still be shown.
        if (ValidLicense(data) is { Info: var info })
        {
            return info;
        }
        // OwnEmail may be null; TryRead then returns false through its blank check instead of
        // throwing.
        if (TryRead(data.Key, OwnEmail(data)!, out var own))
        {
            return own;
        }
        return TryRead(Options.MachineKey, MachineEmail!, out var device) ? device : null;
    }

    /// <summary>
    /// Reads the file on every access.
    /// </summary>
    public bool IsLicensed => ValidLicense(Load()) is not null;

    /// <summary>
    /// Per IsExpired, a key valid until day D stays current through D plus GraceDays; with 14 days,
    /// an end on the 1st expires at midnight starting the 16th.
    /// </summary>
    private bool IsCurrent(string key, string? email, out LicenseKeyInfo info)
        => TryRead(key, email!, out info) && !info.IsExpired(DateTime.UtcNow, Options.GraceDays);

    /// <summary>
    /// An email taken from a legacy key takes precedence over the stored KeyEmail; an empty
    /// KeyEmail counts as none.
    /// </summary>
    private string? OwnEmail(LicenseData data) => EmailInKey(data.Key) ?? (data.KeyEmail.Length > 0 ? data.KeyEmail : null);

    /// <summary>
    /// The configured email comes first; otherwise it is read from the machine key via the legacy
    /// reader.
    /// </summary>
    private string? MachineEmail => Options.MachineEmail.Length > 0 ? Options.MachineEmail : EmailInKey(Options.MachineKey);

    /// <summary>Zählt einen Programmstart ohne Lizenz; true, wenn eine Erinnerung fällig ist.</summary>
    public bool CountStart()
    {
        var data = Load();
        // Licensed starts are neither counted nor saved.
        if (ValidLicense(data) is not null)
        {
            return false;
        }
        data.StartCount++;
        Save(data);
        // With an interval of 10, the 10th, 20th and 30th unlicensed starts return true.
        return Options.ReminderInterval > 0 && data.StartCount % Options.ReminderInterval == 0;
    }

    /// <summary>Übernimmt einen Schlüssel.</summary>
    public bool Activate(string key, string email)
    {
        // Validation comes before Load, so a rejected key leaves the file untouched.
        if (!TryRead(key, email, out var info))
        {
            return false;
        }
        var data = Load();
        data.Key = key.Trim();
        data.KeyEmail = LicenseKey.NormalizeEmail(email);
        // The contact email is filled in only if it is still empty.
        if (data.Email.Length == 0)
        {
            data.Email = data.KeyEmail;
        }
        data.ActivatedUtc = DateTime.UtcNow;
        data.StartCount = 0;
        Save(data);
        Log("Lizenzschlüssel eingetragen für " + data.Email, null);
        return true;
    }

    /// <summary>Verlängerten Schlüssel aus dem Portal übernehmen.</summary>
    public bool TakeRefreshed(LicenseData data, string key)
    {
        // Only the data object is changed; the caller has to Save. The new key is read with the
        // current key's email and accepted only if the current key is time-limited and the new one
        // is unlimited or ends later.
        string? email = OwnEmail(data);
        if (!(TryRead(data.Key, email!, out var current) && TryRead(key, current.Email, out var renewed)
            && current.ValidUntilUtc is not null
            && (renewed.ValidUntilUtc is null || renewed.ValidUntilUtc > current.ValidUntilUtc)))
        {
            return false;
        }
        data.Key = key.Trim();
        data.KeyEmail = current.Email;
        data.StartCount = 0;
        return true;
    }

    /// <summary>Fertiger Text für die Lizenzanfrage per E-Mail.</summary>
    public string RequestText(LicenseData data, string version)
    {
        // CRLF is replaced before LF, so Windows breaks become ", " and the remaining LF breaks
        // become spaces.
        string[] lines =
        [
            "Bitte senden Sie mir einen Lizenzschlüssel für " + Options.AppName + ".",
            string.Empty,
            "Name: " + data.Name,
            "Firma: " + data.Company,
            "Adresse: " + data.Address.Replace("\r\n", ", ").Replace('\n', ' '),
            "E-Mail: " + data.Email,
            "Version: " + version,
            "Programmstarts: " + data.StartCount,
            "Lizenzform: " + (data.Plan.Length > 0 ? data.Plan : "Standard"),
            string.IsNullOrWhiteSpace(Options.PartnerCode) ? string.Empty : "Partner: " + Options.PartnerCode.Trim()
        ];
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>Fragt die Lizenzformen des Produkts ab.</summary>
    public async Task<List<LicensePlanInfo>> GetPlansAsync(CancellationToken cancellationToken = default)
    {
        // Url throws when unconfigured, and a non-success status throws as well; a JSON null
        // becomes an empty list.
        var plans = await _http.GetFromJsonAsync<List<LicensePlanInfo>>(Url("plans"), cancellationToken);
        return plans ?? [];
    }

    /// <summary>Fordert einen Lizenzschlüssel an.</summary>
    public async Task<LicenseRequestResult> RequestAsync(LicenseData data, string email, string version,
        string? plan = null, CancellationToken cancellationToken = default)
    {
        // The anonymous object is serialized with System.Text.Json's web defaults, so its property
        // names are sent in camelCase.
        var body = new
        {
            data.Name,
            data.Company,
            data.Address,
            Email = email,
            Version = version,
            Starts = data.StartCount,
            Plan = plan,
            PartnerCode = string.IsNullOrWhiteSpace(Options.PartnerCode) ? null : Options.PartnerCode.Trim(),
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
        };
        using var response = await _http.PostAsJsonAsync(Url("requests"), body, cancellationToken);
        if (response.IsSuccessStatusCode)
        {
            var answer = await response.Content.ReadFromJsonAsync<RequestBody>(cancellationToken);
            Log("Lizenz über die Lizenz-API angefordert für " + email, null);
            // Payment is flagged only for the exact status "PaymentRequired"; an empty answer
            // means none.
            return new LicenseRequestResult(true, answer?.Status == "PaymentRequired", null);
        }
        // A 400 is returned as a result with the server's error text or a fallback message, not
        // thrown.
        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            var problem = await response.Content.ReadFromJsonAsync<ErrorBody>(cancellationToken);
            return new LicenseRequestResult(false, false, problem?.Error ?? "Die Angaben wurden abgelehnt.");
        }
        // Any other status throws, with the status code in the message.
        throw new HttpRequestException($"Lizenz-API: {(int)response.StatusCode} {response.ReasonPhrase}");
    }

    /// <summary>Verlängert den Schlüssel. Liefert true, wenn ein neuer übernommen wurde.</summary>
    public async Task<bool> RefreshAsync(bool force = false, CancellationToken cancellationToken = default)
    {
        if (!IsConfigured)
        {
            return false;
        }
        var data = Load();
        // Only the file's own time-limited key is renewed; the machine key and keys without an end
        // date are never sent.
        if (!(TryRead(data.Key, OwnEmail(data)!, out var info)) || info.ValidUntilUtc is null)
        {
            return false;
        }
        // At most one attempt per day unless forced; a null RefreshedUtc compares as false, so the
        // first attempt proceeds.
        if (!force && data.RefreshedUtc > DateTime.UtcNow.AddDays(-1))
        {
            return false;
        }
        try
        {
            using var response = await _http.PostAsJsonAsync(Url("refresh"),
                new { info.Email, data.Key }, cancellationToken);
            // Reloads after the await so that the file is not overwritten with data read before
            // the request.
            data = Load();
            // Stamped even for an error status, so a rejected renewal also waits a day.
            data.RefreshedUtc = DateTime.UtcNow;
            var changed = false;
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<RefreshBody>(cancellationToken);
                if (result is { Key.Length: > 0 } && TakeRefreshed(data, result.Key))
                {
                    changed = true;
                    Log("Verlängerten Lizenzschlüssel übernommen für " + info.Email, null);
                }
            }
            Save(data);
            return changed;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // The timestamp is not saved on this path, so the next call retries right away.
            Log("Lizenzschlüssel verlängern", ex);
            return false;
        }
    }

    /// <summary>
    /// Relative paths resolve beneath _base because _base ends in a slash.
    /// </summary>
    private Uri Url(string path)
        => _base is null ? throw new InvalidOperationException("Es ist keine Lizenz-API eingestellt.") : new Uri(_base, path);

    private void Log(string text, Exception? ex) => Options.Log?.Invoke(text, ex);

    /// <summary>
    /// Used only when writing the license file.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Read only from a 400 response; the web defaults match property names case-insensitively.
    /// </summary>
    private sealed class ErrorBody
    {
        public string? Error { get; set; }
    }

    private sealed class RequestBody
    {
        public string? Status { get; set; }
    }

    private sealed class RefreshBody
    {
        public string? Key { get; set; }
    }
}
