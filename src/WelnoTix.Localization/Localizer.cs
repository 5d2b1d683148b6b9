using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelnoTix.Localization;

/// <summary>
/// A supported language: its code, its own name, its culture and its word for «language».
/// </summary>
public sealed record LanguageInfo( string Code, string NativeName, string Culture, string Word );

/// <summary>
/// The preferred language of WelnoTix, set once at startup and consulted by every piece of
/// user-facing text.
///
/// German is the language of the code: every message is written in German and passes through
/// <see cref="Text(string)"/>, and the German stands in whenever German was chosen or no
/// translation exists yet.
/// </summary>
public static class Localizer
{
    /// <summary>
    /// Only manifest resources whose names end with this suffix, compared ignoring case, are read
    /// as catalogues, so several catalogues in one assembly are all loaded.
    /// </summary>
    private const string ResourceSuffix = "Texte.csv";

    /// <summary>
    /// The label of the language menu, naming the current language's own word for «language»
    /// behind it, so that a visitor can find the menu in the language they read.
    /// </summary>
    public static string LanguageMenuText(bool accessKey = false)
    {
        // The ampersand marks «L» as the access key where the label is shown in a menu that
        // honours access keys.
        var prefix = accessKey ? "Sprache / &Language" : "Sprache / Language";
        // "Deutsch" and "English" are already named by the label itself.
        return Language switch
        {
            "de" or "en" => prefix,
            _            => prefix + " / " + Current.Word,
        };
    }

    /// <summary>
    /// The first entry, German, is the fallback wherever a code is not found (Current,
    /// InLanguageFormat, Translator.Culture). Codes must be two lowercase letters, because
    /// Normalize cuts a tag down to its lowercase part before the first '-' or '_'.
    /// </summary>
    public static IReadOnlyList<LanguageInfo> Languages { get; } = new[]
    {
        new LanguageInfo( "de", "Deutsch",      "de-AT", "Sprache" ),
        new LanguageInfo( "en", "English",      "en-GB", "Language" ),
        new LanguageInfo( "fr", "Français",     "fr-FR", "Langue" ),
        new LanguageInfo( "ru", "Русский",      "ru-RU", "Язык" ),
        new LanguageInfo( "zh", "中文（简体）",  "zh-CN", "语言" ),
        new LanguageInfo( "pl", "Polski",       "pl-PL", "Język" ),
        new LanguageInfo( "hu", "Magyar",       "hu-HU", "Nyelv" ),
    };

    // language code → (context + separator + German → translation)
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Catalog = new( StringComparer.Ordinal );
    /// <summary>
    /// Keyed by the assembly's full name, so an assembly seen both by the startup scan and by the
    /// load event, or registered by hand as well, has its rows added only once.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> LoadedAssemblies = new( StringComparer.Ordinal );
    /// <summary>
    /// Used as a set; the value is ignored. It is cleared on each SetLanguage, so it lists only
    /// what the current language lacks.
    /// </summary>
    private static readonly ConcurrentDictionary<string, bool> MissingTexts = new( StringComparer.Ordinal );
    /// <summary>
    /// Stays false until the first lookup, then true, so the load event is hooked only once.
    /// </summary>
    private static bool _initialized;
    private static readonly object InitLock = new();

    /// <summary>The code of the chosen language, one of <see cref="Languages"/> — German if none was chosen.</summary>
    public static string Language { get; private set; } = "de";

    /// <summary>The chosen language — German if none was chosen.</summary>
    public static LanguageInfo Current => Find( Language ) ?? Languages[0];

    /// <summary>Whether the chosen language is German, which needs no translation.</summary>
    public static bool IsGerman => Language == "de";

    /// <summary>Raised when <see cref="SetLanguage"/> has chosen a language.</summary>
    public static event EventHandler LanguageChanged;

    /// <summary>The language for a code or language tag, or <c>null</c> if WelnoTix does not offer it.</summary>
    public static LanguageInfo Find( string code )
    {
        var normalized = Normalize( code );
        return normalized is null ? null : Languages.FirstOrDefault( l => l.Code == normalized );
    }

    /// <summary>
    /// The code of a supported language for a language tag, or <c>null</c> if the tag is empty or names no supported language.
    /// </summary>
    public static string Normalize( string code )
    {
        if ( string.IsNullOrWhiteSpace( code ) ) return null;

        // "DE_at" gives "de" and "zh-Hans-CN" gives "zh". A separator at position 0 is not cut at,
        // so "-de" stays whole and matches nothing.
        var two = code.Trim().ToLowerInvariant();
        var separator = two.IndexOfAny( [ '-', '_' ] ); // "de-AT" → "de"
        if ( separator > 0 ) two = two[ .. separator ];

        return Languages.Any( l => l.Code == two ) ? two : null;
    }

    /// <summary>
    /// Chooses WelnoTix's language and its culture — the given one, or else the one of the installed
    /// user interface, or else English.
    /// </summary>
    public static void SetLanguage( string code )
    {
        // Never null, because "en" is always in Languages. An installed culture such as "de-AT"
        // chooses German.
        var language = Find( code ) ?? Find( CultureInfo.InstalledUICulture.Name ) ?? Find( "en" );
        Language = language.Code;

        // DefaultThreadCurrentUICulture covers threads started later, and CurrentUICulture the
        // calling thread, whose culture is already fixed.
        var culture = CultureInfo.GetCultureInfo( language.Culture );
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;

        // Misses collected for the previous language would be wrong for the new one.
        MissingTexts.Clear();
        // Raised after Language and the cultures are set, so handlers read the new values. The
        // sender is null because the class is static.
        LanguageChanged?.Invoke( null, EventArgs.Empty );
    }

    /// <summary>The text in the chosen language, or the German text if there is no translation.</summary>
    /// <param name="german">The German text, which stands in while no translation exists.</param>
    public static string Text( string german ) => Translate( string.Empty, german );

    /// <summary>
    /// Like <see cref="Text(string)"/>, but hands the finished text to <see cref="string.Format(IFormatProvider, string, object[])"/> afterwards.
    /// </summary>
    /// <param name="german">German format text with <c>{0}</c>, <c>{1}</c> etc.</param>
    public static string TextFormat( string german, params object[] args )
    {
        // The translation and the German share the same arguments. A translated {2} with only two
        // arguments, or an unbalanced brace, makes string.Format throw.
        var translated = Translate( string.Empty, german );
        try
        {
            return string.Format( CultureInfo.CurrentCulture, translated, args );
        }
        catch ( FormatException )
        {
            // The translation's placeholders do not fit the arguments — the German format is used instead.
            return string.Format( CultureInfo.CurrentCulture, german, args );
        }
    }

    /// <summary>
    /// Like <see cref="Text(string)"/>, but looks for a translation made for the given context first,
    /// so that the same German word can be translated differently for different meanings.
    /// </summary>
    /// <param name="context">What the text is about.</param>
    public static string TranslateInContext( string context, string german ) => Translate( context, german );

    /// <summary>
    /// The translation of a text into the chosen language, or <c>null</c> if the chosen language is
    /// German or the catalogue holds no translation.
    /// </summary>
    public static string TryTranslate( string german, string context = "" )
        => IsGerman ? null : TryTranslate( german, context, Language );

    /// <summary>
    /// The text in the given language, or the German text if the language is unknown or there is no translation.
    /// </summary>
    public static string InLanguage( string language, string german )
    {
        var code = Normalize( language );
        return code is null || code == "de" ? german : TryTranslate( german, string.Empty, code ) ?? german;
    }

    /// <summary>
    /// Like <see cref="InLanguage(string, string)"/>, then formatted with the culture of that language.
    /// </summary>
    public static string InLanguageFormat( string language, string german, params object[] args )
    {
        var culture = CultureInfo.GetCultureInfo( ( Find( language ) ?? Languages[ 0 ] ).Culture );
        var format = InLanguage( language, german );
        try
        {
            return string.Format( culture, format, args );
        }
        catch ( FormatException )
        {
            return string.Format( culture, german, args );
        }
    }

    /// <summary>A <see cref="Translator"/> for the given language, German if it is unknown.</summary>
    public static Translator For( string language ) => new( Find( language )?.Code ?? "de" );

    // =====================================================================================

    private static string TryTranslate( string german, string context, string language )
    {
        if ( string.IsNullOrEmpty( german ) ) return null;

        EnsureInitialized();
        // The context's own key is tried first, then the plain key (empty context), so a text
        // asked for in a context still finds its general translation.
        return Catalog.TryGetValue( language, out var texts )
            ? context.Length > 0 && texts.TryGetValue( context + ContextSeparator + german, out var keyed ) ? keyed
              : texts.TryGetValue( ContextSeparator + german, out var plain ) ? plain
              : null
            : null;
    }

    /// <summary>Every text listed for <paramref name="german"/> in the catalogue — the German one among them — to compare a user-entered text against.</summary>
    public static IReadOnlyCollection<string> AllTranslations( string german, string context = "" )
    {
        EnsureInitialized();

        // The German itself is always in the set, even with an empty catalogue. Each language adds
        // at most one text, and the context's text wins over the plain one.
        var all = new HashSet<string>( StringComparer.Ordinal ) { german };
        foreach ( var texts in Catalog.Values )
            if ( context.Length > 0 && texts.TryGetValue( context + ContextSeparator + german, out var keyed ) ) all.Add( keyed );
            else if ( texts.TryGetValue( ContextSeparator + german, out var plain ) ) all.Add( plain );

        return all;
    }

    /// <summary>The German texts that had no translation into the chosen language since it was set.</summary>
    public static IReadOnlyCollection<string> Missing => [ .. MissingTexts.Keys ];

    /// <summary>
    /// Joins context and German into one key. Without a separator, "a"+"bc" and "ab"+"c" would
    /// share a key. Changing it only needs Load and the lookups to agree, since the catalogue files
    /// never hold it.
    /// </summary>
    private const char ContextSeparator = '\u0004';
    private static string Translate( string context, string german )
    {
        // With German chosen, texts are returned unchanged and never recorded as missing. Empty
        // texts are never recorded either.
        if ( IsGerman || string.IsNullOrEmpty( german ) ) return german;
        if ( TryTranslate( german, context ) is { } translated ) return translated;

        MissingTexts.TryAdd( german, true );
        return german;
    }

    /// <summary>Adds a catalogue from an assembly's resources, if it carries one.</summary>
    /// <param name="assembly">Usually the calling one — pass <see cref="Assembly.GetExecutingAssembly"/>.</param>
    public static void Register( Assembly assembly )
    {
        // Dynamic assemblies carry no manifest resources. The assembly is marked before its
        // catalogues are read, so a second call returns at once.
        if ( assembly.IsDynamic || !LoadedAssemblies.TryAdd( assembly.FullName ?? assembly.GetName().Name ?? string.Empty, true ) )
            return;

        foreach ( var name in assembly.GetManifestResourceNames().Where( n => n.EndsWith( ResourceSuffix, StringComparison.OrdinalIgnoreCase ) ) )
        {
            using var stream = assembly.GetManifestResourceStream( name );
            if ( stream is null ) continue;

            // Byte order mark detection also reads UTF-16 files. Without a mark, UTF-8 is assumed.
            using var reader = new StreamReader( stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true );
            Load( reader );
        }
    }

    /// <summary>Adds a catalogue from a file on disk.</summary>
    public static void LoadFile( string path )
    {
        using var reader = new StreamReader( path, Encoding.UTF8, detectEncodingFromByteOrderMarks: true );
        Load( reader );
    }

    /// <summary>Parses a <see cref="TextCatalog"/> into the lookup tables.</summary>
    private static void Load( TextReader reader )
    {
        // A later row or catalogue overwrites an earlier translation of the same key. Empty cells
        // never overwrite, so a blank in one catalogue keeps another's text.
        foreach ( var row in TextCatalog.Read( reader ) )
        {
            // A row without German text has no key to be found by.
            if ( row.German.Length == 0 ) continue;

            // The same key shape TryTranslate and AllTranslations look up; a row without context
            // gives the plain key.
            var key = row.Context + ContextSeparator + row.German;
            foreach ( var (language, translation) in row.Translations )
                if ( translation.Length > 0 )
                    Catalog.GetOrAdd( language, _ => new( StringComparer.Ordinal ) )[ key ] = translation;
        }
    }

    /// <summary>Registers the catalogues of WelnoTix's assemblies, those loaded now and those loaded later — once.</summary>
    private static void EnsureInitialized()
    {
        // The lock makes two threads making their first lookup together register only once, and
        // the second waits until the scan is done. The event is hooked before the scan so an
        // assembly loaded in between is not missed. Seeing it twice is absorbed by LoadedAssemblies.
        lock ( InitLock )
        {
            if ( _initialized ) return;
            _initialized = true;

            AppDomain.CurrentDomain.AssemblyLoad += ( _, e ) => RegisterIfOurs( e.LoadedAssembly );
            foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
                RegisterIfOurs( assembly );
        }
    }

    private static void RegisterIfOurs( Assembly assembly )
    {
        var name = assembly.GetName().Name ?? string.Empty;
        // Only assemblies whose simple names start with these prefixes, ignoring case, are
        // searched for catalogues.
        if ( name.StartsWith( "WelnoTix", StringComparison.OrdinalIgnoreCase ) || name.StartsWith( "DcEmailClient", StringComparison.OrdinalIgnoreCase ) )
            Register( assembly );
    }
}
