/*
 * Holds the state LicenseClient persists in the license file, the plan descriptions the portal
 * returns, and the outcome of a key request.
 */
namespace WelnoTix.Licensing;

public sealed class LicenseData
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Company { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    /// <summary>
    /// Contact address used in requests; KeyEmail is the address the key was checked against.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public string KeyEmail { get; set; } = string.Empty;
    public DateTime? RequestedUtc { get; set; }
    public DateTime? ActivatedUtc { get; set; }
    public string Plan { get; set; } = string.Empty;
    /// <summary>
    /// Reset on activation and renewal.
    /// </summary>
    public int StartCount { get; set; }
    /// <summary>
    /// Null until the first renewal attempt.
    /// </summary>
    public DateTime? RefreshedUtc { get; set; }
}

/// <summary>Lizenzform aus dem Portal.</summary>
public sealed class LicensePlanInfo
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public decimal? Price { get; set; }
    public string PriceText { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int TrialDays { get; set; }
    public bool IsDefault { get; set; }
    /// <summary>
    /// Any other Kind counts as free.
    /// </summary>
    public bool RequiresPayment => Kind is "Monthly" or "Yearly" or "Perpetual";
    public override string ToString() => PriceText.Length > 0 ? Name + " – " + PriceText : Name;
}

/// <summary>
/// Sent is false only after a 400, with Error set.
/// </summary>
public sealed record LicenseRequestResult(bool Sent, bool PaymentRequired, string? Error);
