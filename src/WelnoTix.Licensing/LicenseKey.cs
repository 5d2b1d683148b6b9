using System.Globalization;
using System.Text;

namespace WelnoTix.Licensing;

/// <summary>
/// Signierte Lizenzschlüssel: Präfix, Bindestrich, Angaben, Punkt und Signatur,
/// z. B. <c>DCL-{Angaben}.{Signatur}</c>. Die Angaben (Produkt|E-Mail|ausgestellt|Lizenzform|gültig bis)
/// und die Signatur stehen in Base64url. Hier wird nur gelesen und geprüft, nie ein Schlüssel erzeugt.
/// </summary>
public static class LicenseKey
{
    public static string NormalizeProduct(string product) => (product ?? string.Empty).Trim().ToLowerInvariant();

    public static string NormalizeEmail(string email) => (email ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>Hat der Text die Form eines signierten Schlüssels (ohne Prüfung der Signatur)?</summary>
    public static bool IsSignedFormat(string key, string prefix) => Split(key, prefix) is not null;

    /// <summary>Liest einen signierten Schlüssel, wenn seine Signatur stimmt und er für Produkt und Adresse ausgestellt ist.</summary>
    public static bool TryReadSigned(string key, string product, string email, string prefix, out LicenseKeyInfo info,
        LicensePublicKeys? publicKeys)
    {
        info = default!;
        if (publicKeys is null || Split(key, prefix) is not var (payload, signature))
        {
            return false;
        }
        if (!publicKeys.Verify(payload, signature))
        {
            return false;
        }
        var fields = Encoding.UTF8.GetString(payload).Split('|');
        if (fields.Length != 5
            || fields[0] != NormalizeProduct(product)
            || fields[1] != NormalizeEmail(email)
            || !DateTime.TryParseExact(fields[2], "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var issued)
            || !Enum.TryParse<LicenseKind>(fields[3], out var kind))
        {
            return false;
        }
        DateTime? validUntil = null;
        if (fields[4].Length > 0)
        {
            if (!DateTime.TryParseExact(fields[4], "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var until))
            {
                return false;
            }
            validUntil = until;
        }
        info = new LicenseKeyInfo(fields[1], issued, kind, validUntil);
        return true;
    }

    private static (byte[] Payload, byte[] Signature)? Split(string key, string prefix)
    {
        var text = (key ?? string.Empty).Trim();
        if (!text.StartsWith(prefix + "-", StringComparison.OrdinalIgnoreCase)
            || text[(prefix.Length + 1)..].Split('.') is not { Length: 2 } parts)
        {
            return null;
        }
        return FromBase64Url(parts[0]) is { Length: > 0 } payload && FromBase64Url(parts[1]) is { Length: > 0 } signature
            ? (payload, signature)
            : null;
    }

    private static byte[]? FromBase64Url(string text)
    {
        var base64 = text.Replace('-', '+').Replace('_', '/');
        base64 += new string('=', (4 - base64.Length % 4) % 4);
        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
