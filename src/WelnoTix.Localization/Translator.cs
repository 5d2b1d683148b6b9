using System.Globalization;

namespace WelnoTix.Localization;

/// <summary>
/// Translates texts into a language chosen for them — rather than into the language chosen
/// with <see cref="Localizer.SetLanguage"/> for the whole program.
///
/// Unknown codes give the German text, German being the language of the code.
/// </summary>
public readonly struct Translator
{
    /// <param name="language">A language code such as <c>en</c>, <c>fr</c> or <c>de-AT</c>.</param>
    public Translator( string language ) => Language = language;

    /// <summary>
    /// Kept as given, not normalised. A default Translator has a null Language and so gives the
    /// German texts and culture.
    /// </summary>
    public string Language { get; }

    /// <summary>The culture of the language — that of German for an unknown code.</summary>
    public CultureInfo Culture => CultureInfo.GetCultureInfo( ( Localizer.Find( Language ) ?? Localizer.Languages[ 0 ] ).Culture );

    /// <summary>Whether the language is German, which needs no translation.</summary>
    public bool IsGerman => Language == "de";

    // =====================================================================================

    /// <summary>The text translated into the language, or the German text if there is no translation.</summary>
    public string Text( string german ) => Localizer.InLanguage( Language, german );

    /// <summary>Like <see cref="Text(string)"/>, then formatted with the culture of the language.</summary>
    public string TextFormat( string german, params object[] args ) => Localizer.InLanguageFormat( Language, german, args );
}
