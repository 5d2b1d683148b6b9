namespace WelnoTix.Localization;

/// <summary>
/// The short form of <see cref="Localizer"/> that the dialogs use, as <c>L.T("…")</c> or with
/// <c>using static WelnoTix.Localization.L</c>.
/// </summary>
public static class L
{
    /// <summary>The text in the chosen language — see <see cref="Localizer.Text(string)"/>.</summary>
    public static string T( string german ) => Localizer.Text( german );

    /// <summary>The text in the chosen language, formatted — see <see cref="Localizer.TextFormat"/>.</summary>
    public static string T( string german, params object[] args ) => Localizer.TextFormat( german, args );

    /// <summary>Whether the chosen language is German.</summary>
    public static bool IsGerman => Localizer.IsGerman;

    /// <summary>The code of the chosen language.</summary>
    public static string Language => Localizer.Language;

    /// <summary>The translation into the chosen language, or <c>null</c> — see <see cref="Localizer.TryTranslate(string, string)"/>.</summary>
    public static string TryTranslate( string german ) => Localizer.TryTranslate( german );
}
