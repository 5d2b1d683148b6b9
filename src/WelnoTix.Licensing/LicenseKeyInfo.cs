namespace WelnoTix.Licensing;

/// <summary>Angaben, die im Lizenzschlüssel abgelegt sind.</summary>
public sealed record LicenseKeyInfo(string Email, DateTime IssuedUtc, LicenseKind Kind, DateTime? ValidUntilUtc)
{
    /// <summary>Ist die zeitlich begrenzte Lizenz wirklich abgelaufen?</summary>
    public bool IsExpired(DateTime nowUtc, int graceDays = 0)
        => ValidUntilUtc is not null && nowUtc >= ValidUntilUtc.Value.AddDays(1 + graceDays);
}
