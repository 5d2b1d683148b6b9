using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelnoTix.Feedback.Client;

public enum FeedbackBoard
{
    /// <summary>Feature ideas.</summary>
    Suggestions,
    /// <summary>Questions / issues.</summary>
    Support
}

public sealed class UpdateStatus
{
    public bool Subscribed { get; set; }
    public string Email { get; set; } = string.Empty;
}

/// <summary>
/// Failure from the feedback API. <see cref="IsUnreachable"/> marks infrastructure failures.
/// </summary>
public sealed class FeedbackException : Exception
{
    public FeedbackException(string message, HttpStatusCode? statusCode, Exception? inner = null)
        : base(message, inner)
    {
        StatusCode = statusCode;
    }

    /// <summary>
    /// Null when no HTTP response arrived; IsUnreachable treats that the same as a 5xx status.
    /// </summary>
    public HttpStatusCode? StatusCode { get; }

    /// <summary>No response or a server error.</summary>
    public bool IsUnreachable => StatusCode is null || (int)StatusCode.Value >= 500;

    public bool IsUnauthorized => StatusCode == HttpStatusCode.Unauthorized;
}

/// <summary>
/// Stamps the UI language as <c>Accept-Language</c> on every request so the server can
/// localize error messages for the caller. An explicitly chosen header is never overridden.
/// </summary>
internal sealed class UiLanguageHandler : DelegatingHandler
{
    public UiLanguageHandler() : base(new HttpClientHandler()) { }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Read on every send, so a UI language change applies to the next request without
        // rebuilding the client.
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        // The invariant culture has an empty name, so no header is sent for it; an Accept-Language
        // value already on the request is kept.
        if (request.Headers.AcceptLanguage.Count == 0 && !string.IsNullOrEmpty(culture.Name))
        {
            request.Headers.AcceptLanguage.Add(
                new StringWithQualityHeaderValue(culture.Name));
        }
        return base.SendAsync(request, cancellationToken);
    }
}

public sealed class FeedbackClientOptions
{
    /// <summary>Adresse der Rückmelde-API; die Aufrufe liegen unter /api/{Product}/feedback/{Board}/.</summary>
    public string ServerUrl { get; set; } = string.Empty;
    public string Product { get; set; } = string.Empty;
    /// <summary>Wer sendet; ohne Angabe anonym.</summary>
    public FeedbackIdentity? Identity { get; set; }
    public FeedbackBoard Board { get; set; }
    /// <summary>Wird mit jedem Beitrag gesendet.</summary>
    public string AppVersion { get; set; } = string.Empty;
}

/// <summary>
/// Talks to the feedback API for one product and board as one identity. Every failure comes as
/// <see cref="FeedbackException"/>, with a null status when no answer arrived.
/// </summary>
public sealed class FeedbackClient
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly Uri? _base;

    public FeedbackClient(FeedbackClientOptions options)
    {
        Options = options;
        // As in LicenseClient: an unparsable ServerUrl leaves _base null, so IsConfigured is false.
        if (Uri.TryCreate(options.ServerUrl.TrimEnd('/') + "/", UriKind.Absolute, out var uri))
        {
            _base = new Uri(uri, "api/" + Uri.EscapeDataString(options.Product.Trim().ToLowerInvariant())
                + "/feedback/" + options.Board.ToString().ToLowerInvariant() + "/");
        }
        _http = new HttpClient(new UiLanguageHandler()) { Timeout = TimeSpan.FromSeconds(20) };
    }

    public FeedbackClientOptions Options { get; }
    public FeedbackIdentity? Identity => Options.Identity;
    public bool IsConfigured => _base is not null;

    public Task<FeedbackConfig> GetConfigAsync(CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackConfig>("config", cancellationToken);

    /// <summary>Alle Status des Boards, für den Filter.</summary>
    public Task<FeedbackStatus[]> ListStatusesAsync(CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackStatus[]>("statuses", cancellationToken);

    /// <summary>Die Spalten, in die ein eigener Beitrag verschoben werden kann.</summary>
    public Task<FeedbackStatus[]> GetColumnsAsync(CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackStatus[]>("columns", cancellationToken);

    /// <summary>Die eigenen Beiträge, mit <paramref name="all"/> die aller.</summary>
    public Task<FeedbackSummary[]> ListAsync(bool all, CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackSummary[]>("entries?all=" + (all ? "true" : "false"), cancellationToken);

    public Task<FeedbackDetail> GetAsync(string id, CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackDetail>("entries/" + Uri.EscapeDataString(id), cancellationToken);

    /// <summary>Sendet den Beitrag; danach ist <see cref="FeedbackSubmission.UpdatesSubscribed"/> gesetzt.</summary>
    public async Task SubmitAsync(FeedbackSubmission submission, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "entries", new
        {
            submission.Name,
            submission.Email,
            submission.Text,
            submission.Context,
            submission.IsBug,
            submission.SubscribeUpdates,
            Version = Options.AppVersion,
            Files = submission.Images.Select(a => new { a.FileName, a.Data })
        }, cancellationToken);
        var answer = await ReadAsync<SubmitAnswer>(response, cancellationToken);
        submission.UpdatesSubscribed = answer.UpdatesSubscribed;
    }

    public async Task CommentAsync(string id, string name, string text, IReadOnlyList<FeedbackAttachment> attachments,
        CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "entries/" + Uri.EscapeDataString(id) + "/comments",
            new { Name = name, Text = text, Files = attachments.Select(a => new { a.FileName, a.Data }) }, cancellationToken);
    }

    /// <summary>Verschiebt einen eigenen Beitrag in eine andere Spalte.</summary>
    public async Task MoveAsync(string id, string columnId, CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "entries/" + Uri.EscapeDataString(id) + "/move", new { ColumnId = columnId }, cancellationToken);
    }

    public async Task<byte[]> GetImageAsync(string id, string imageId, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Get, FilePath(id, imageId), null, cancellationToken);
        return await Guard(() => response.Content.ReadAsByteArrayAsync());
    }

    /// <summary>Lädt eine angehängte Datei in <paramref name="target"/>.</summary>
    public async Task DownloadAsync(string id, string fileId, Stream target, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Get, FilePath(id, fileId), null, cancellationToken);
        await Guard(() => response.Content.CopyToAsync(target));
    }

    /// <summary>Die Abstimmungen mit der eigenen Wahl, mit <paramref name="openOnly"/> nur die offenen.</summary>
    public Task<FeedbackVoting[]> GetVotesAsync(bool openOnly, CancellationToken cancellationToken = default)
        => GetJsonAsync<FeedbackVoting[]>("votes?openOnly=" + (openOnly ? "true" : "false"), cancellationToken);

    /// <summary>Stimmt in einer offenen Abstimmung für eine ihrer Möglichkeiten.</summary>
    public async Task VoteAsync(string votingId, string option, CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "votes/" + Uri.EscapeDataString(votingId), new { Option = option }, cancellationToken);
    }

    /// <summary>Die Antwort auf die Frage „Jetzt abstimmen?“.</summary>
    public async Task AnswerVotePromptAsync(bool yes, CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "votes/prompt", new { Yes = yes }, cancellationToken);
    }

    public Task<UpdateStatus> GetUpdatesAsync(CancellationToken cancellationToken = default)
        => GetJsonAsync<UpdateStatus>("updates", cancellationToken);

    public async Task SubscribeUpdatesAsync(string name, CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "updates", new { Name = name }, cancellationToken);
    }

    public async Task UnsubscribeUpdatesAsync(CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Delete, "updates", null, cancellationToken);
    }

    /// <summary>Lässt einen Bestätigungscode an die Adresse schicken.</summary>
    public async Task RequestEmailCodeAsync(string email, CancellationToken cancellationToken = default)
    {
        using var _ = await SendAsync(HttpMethod.Post, "email/code", new { Email = email }, cancellationToken);
    }

    /// <summary>Bestätigt die Adresse mit dem Code; eine <see cref="VerifiedEmailIdentity"/> merkt sich Adresse und Anmeldung.</summary>
    public async Task ConfirmEmailAsync(string email, string code, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "email/confirm", new { Email = email, Code = code }, cancellationToken);
        var answer = await ReadAsync<ConfirmAnswer>(response, cancellationToken);
        (Identity as VerifiedEmailIdentity)?.Confirm(email, answer.Token);
    }

    private static string FilePath(string id, string fileId) => "entries/" + Uri.EscapeDataString(id) + "/files/" + Uri.EscapeDataString(fileId);

    private async Task<T> GetJsonAsync<T>(string path, CancellationToken cancellationToken)
    {
        using var response = await SendAsync(HttpMethod.Get, path, null, cancellationToken);
        return await ReadAsync<T>(response, cancellationToken);
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        => await Guard(() => response.Content.ReadFromJsonAsync<T>(Json, cancellationToken))
           ?? throw new FeedbackException("Leere Antwort des Servers.", response.StatusCode);

    /// <summary>Sends with the identity's headers; a non-success status throws with the server's error text.</summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        if (_base is null)
        {
            throw new FeedbackException("Es ist kein Server für Rückmeldungen eingestellt.", null);
        }
        using var request = new HttpRequestMessage(method, new Uri(_base, path));
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, options: Json);
        }
        if (Identity is { } identity)
        {
            request.Headers.Add("X-Feedback-Identity", identity.Kind.ToString());
            request.Headers.Add("X-Feedback-Email", identity.Email);
            request.Headers.Add("X-Feedback-Token", identity.Token);
        }
        var response = await Guard(() => _http.SendAsync(request, cancellationToken));
        if (response.IsSuccessStatusCode)
        {
            return response;
        }
        using (response)
        {
            string? error = null;
            try
            {
                error = (await response.Content.ReadFromJsonAsync<ErrorAnswer>(Json, cancellationToken))?.Error;
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException or HttpRequestException)
            {
                // No JSON error text: the status alone is reported.
            }
            // The server no longer knows the confirmed address's sign-in, so it must be confirmed again.
            if (response.StatusCode == HttpStatusCode.Unauthorized && Identity is VerifiedEmailIdentity verified)
            {
                verified.Forget();
            }
            throw new FeedbackException(error ?? $"{(int)response.StatusCode} {response.ReasonPhrase}", response.StatusCode);
        }
    }

    /// <summary>No answer, a broken connection or a timeout becomes a FeedbackException without status.</summary>
    private static async Task<T> Guard<T>(Func<Task<T>> call)
    {
        try
        {
            return await call();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException or JsonException)
        {
            throw new FeedbackException("Der Server ist nicht erreichbar: " + ex.Message, null, ex);
        }
    }

    private static Task Guard(Func<Task> call) => Guard(async () => { await call(); return true; });

    private sealed class ErrorAnswer
    {
        public string? Error { get; set; }
    }

    private sealed class SubmitAnswer
    {
        public bool UpdatesSubscribed { get; set; }
    }

    private sealed class ConfirmAnswer
    {
        public string Token { get; set; } = string.Empty;
    }
}
