namespace WelnoTix.Licensing;

/// <summary>Lizenzform, die ein Schlüssel trägt; die Namen sind die Lizenzformen des Portals (<see cref="LicensePlanInfo.Kind"/>).</summary>
public enum LicenseKind
{
    Trial,
    Monthly,
    Yearly,
    Perpetual
}
