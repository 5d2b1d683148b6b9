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
                new System.Net.Http.Headers.StringWithQualityHeaderValue(culture.Name));
        }
        return base.SendAsync(request, cancellationToken);
    }
}
