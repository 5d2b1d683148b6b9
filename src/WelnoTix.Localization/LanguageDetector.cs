using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTix.Localization;

/// <summary>
/// Recognises the language a text is written in.
///
/// Russian and Chinese are told by their script, the other languages by their function words,
/// which outnumber the nouns in any text. A single matching word is not enough to decide.
/// </summary>
public static class LanguageDetector
{
    /// <summary>
    /// Lowercase words, as Tokens yields them. A word in several lists, such as «de» for Dutch and
    /// Turkish, votes for each, and repeats within one list collapse into the set.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> Words = Build( new Dictionary<string, string>
    {
        [ "de" ] = "der die das und ist nicht ich sie es ein eine zu mit für auf den dem des von im ihr wir bitte danke mich auch wie sind haben wird werden dass oder aber noch nur bei nach über kann können gerne hallo freundliche grüße mir uns einen einem eines sehr dann wenn schon hier wurde",
        [ "en" ] = "the and is are of to in that it for you with this be on not have as at we your will please thank thanks from or by can would hello regards best was were been has had our but all they their there which what about",
        [ "fr" ] = "le la les des et est un une que pour pas vous nous je dans ce qui sur avec ne se au du bonjour merci cordialement être ont sont mais ou où votre notre cette ces très tout aussi plus comme fait",
        [ "ru" ] = "и в не на я что с как это по но мы вы для от из за добрый день спасибо пожалуйста они он она был быть есть все или так его мне нас вас",
        [ "pl" ] = "i w nie na się że z do to jest jak dla czy ale przez proszę dziękuję dzień dobry pozdrawiam jestem są jestem być może jeśli bardzo tylko oraz który",
        [ "hu" ] = "a az és nem hogy is egy van ez meg már csak volt szia köszönöm kérem üdvözlettel vagy mint én te mi ti ők nagyon még lesz kell vagyok",
        [ "es" ] = "el los las que y en un una es por con para no se su al lo como más pero hola gracias saludos buenos días estoy está están muy también todo este esta",
        [ "it" ] = "il lo gli le di che e un una è per con non si su al come più ma ciao grazie saluti cordiali sono questo questa molto anche tutto buongiorno della delle",
        [ "nl" ] = "de het een en van is dat niet ik je te op voor met zijn dan ook maar hallo bedankt groet wij jullie ze dit deze naar nog wel veel",
        [ "pt" ] = "o os as que e em um uma é para com não se por mais mas olá obrigado obrigada cumprimentos você nós está são muito também isso este esta",
        [ "cs" ] = "a je se na že to v s do i ale jak pro ahoj děkuji prosím pozdrav jsem jsme byl být nebo také velmi který tento",
        [ "sv" ] = "och att det är en som på för med inte jag du hej tack vi ni de har var kan till från men också mycket",
        [ "da" ] = "og at det er en som på for med ikke jeg du hej tak vi i de har var kan til fra men også meget",
        [ "tr" ] = "ve bir bu için ile de da ne gibi çok merhaba teşekkür ederim ben sen biz siz var yok daha ama veya",
    } );

    /// <summary>The languages that can be detected.</summary>
    public static IReadOnlyCollection<string> Languages { get; } = [ ..Words.Keys, "zh" ];

    private static Dictionary<string, HashSet<string>> Build( Dictionary<string, string> source )
        => source.ToDictionary( p => p.Key, p => p.Value.Split( ' ', StringSplitOptions.RemoveEmptyEntries ).ToHashSet( StringComparer.Ordinal ) );

    /// <summary>
    /// The language code among <paramref name="candidates"/> the text is written in, or <c>null</c>
    /// if it is not — too short to tell, too mixed, or written in none of them.
    /// </summary>
    public static string Detect( string text, IEnumerable<string> candidates = null )
    {
        if ( string.IsNullOrWhiteSpace( text ) ) return null;

        // Tags such as "de-AT" count as "de". An empty list allows no language at all, unlike
        // null, which allows every one.
        var allowed = candidates?.Select( c => c.Split( '-', '_' )[ 0 ].ToLowerInvariant() ).ToHashSet();

        // Russian and Chinese are told by the letters of their script,
        // the other languages by their function words.
        var (letters, cyrillic, cjk) = ( 0, 0, 0 );
        foreach ( var c in text )
            if ( char.IsLetter( c ) )
            {
                letters++;
                // Only the basic Cyrillic block and the basic CJK ideograph block are counted.
                // Other letters count only toward the total.
                if ( c is >= '\u0400' and <= '\u04FF' ) cyrillic++;
                else if ( c is >= '\u4E00' and <= '\u9FFF' ) cjk++;
            }

        // Counted in letters, so a 7-letter text gives null whatever its script.
        if ( letters < 8 ) return null; // too short to tell a language by
        // More than half the letters: 6 ideographs among 10 letters gives "zh". Chinese has no
        // word list, so its script is its only test.
        if ( cjk * 2 > letters ) return Guess( "zh", allowed );
        if ( cyrillic * 2 > letters ) return Guess( "ru", allowed );

        var votes = new Dictionary<string, int>();
        var words = 0;
        foreach ( var word in Tokens( text ) )
        {
            words++;
            foreach ( var (language, map) in Words )
                if ( map.Contains( word ) && ( allowed is null || allowed.Contains( language ) ) )
                    votes[ language ] = votes.GetValueOrDefault( language ) + 1;
        }

        // Four tokens are needed: "ist das gut so" passes, three words do not.
        if ( words < 4 || votes.Count == 0 ) return null;

        var ranked = votes.OrderByDescending( p => p.Value ).ToList();
        var winner = ranked[ 0 ];
        var runnerUp = ranked.Count > 1 ? ranked[ 1 ].Value : 0;

        // The winner needs two votes and at least 1.3 times the runner-up, compared in integers:
        // 13 against 10 gives 130 ≥ 130 and wins, 12 against 10 gives null, and a tie always gives
        // null.
        return winner.Value < 2 || winner.Value * 10 < runnerUp * 13 ? null : winner.Key;
    }

    private static string Guess( string language, HashSet<string> allowed )
        => allowed is null || allowed.Contains( language ) ? language : null;

    private static IEnumerable<string> Tokens( string text )
    {
        // A run of letters and apostrophes, so that «c'est» stays one word.
        var start = -1;
        for ( var i = 0; i <= text.Length; i++ )
        {
            // The loop runs one past the end so that the last word is closed there. Only the
            // straight apostrophe counts, and a typographic one splits the word.
            var inWord = i < text.Length && ( char.IsLetter( text[ i ] ) || text[ i ] == '\'' );
            if ( inWord && start < 0 ) start = i;
            else if ( !inWord && start >= 0 ) { yield return text[ start..i ].ToLowerInvariant(); start = -1; }
        }
    }
}
