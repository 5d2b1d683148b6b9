using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelnoTix.Localization;

/// <summary>
/// One text of WelnoTix: its German — the language of the code, and the fallback for every
/// text without a translation — its translations into the other languages of <c>Localizer</c>, and a
/// hint for its translator.
/// </summary>
public sealed class TextRow
{
    /// <summary>
    /// What the text is <i>about</i>: the same German text may take another translation for
    /// another meaning, and a context says which.
    /// </summary>
    public string Context { get; set; } = string.Empty;

    /// <summary>
    /// The text as the code writes it, in German — the key a translation is looked up by.
    /// </summary>
    public string German { get; set; } = string.Empty;

    /// <summary>
    /// Read puts an entry here for every language column present, empty where the cell is blank.
    /// Write takes a missing entry as empty.
    /// </summary>
    public Dictionary<string, string> Translations { get; } = new( StringComparer.Ordinal ); // language → text

    /// <summary>For the translator: where the text shows itself. Not used by the program.</summary>
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Reads and writes «Texte.csv», the catalogue of WelnoTix's texts.
///
/// Semicolon-separated, as a spreadsheet with German settings saves it.
///
/// Within the German text and its translations, <c>\n</c> is a line break, <c>\r</c> a carriage
/// return, <c>\t</c> a tabulator and <c>\\</c> a backslash. A field is put in double quotes where
/// it needs to be, with its own double quotes doubled.
/// </summary>
public static class TextCatalog
{
    /// <summary>Every language the program is translated into — in the order of the columns that are written.</summary>
    public static readonly string[] TranslationLanguages = [ "en", "fr", "ru", "zh", "pl", "hu" ];

    /// <summary>
    /// A constant, so it can be a case label in ParseRecords.
    /// </summary>
    private const char Separator = ';';

    /// <summary>
    /// Reads a catalogue, finding its columns by the header rather than by position — a column may
    /// be added, moved or missing.
    /// </summary>
    public static List<TextRow> Read( TextReader reader )
    {
        var rows = new List<TextRow>();

        var records = ParseRecords( reader ).ToList();
        if ( records.Count == 0 ) return rows;

        // Names are trimmed and lowercased, so "Kontext" and " DE" are found. With a repeated
        // name, the first column wins.
        var header = records[ 0 ].Select( h => h.Trim().ToLowerInvariant() ).ToList();
        int Column( string name ) => header.IndexOf( name );
        int context = Column( "kontext" ), german = Column( "de" ), note = Column( "hinweis" );
        // Only the languages of TranslationLanguages are read. Any other column is dropped, and so
        // lost on writing back.
        var languages = TranslationLanguages.Select( l => (code: l, column: Column( l )) ).Where( x => x.column >= 0 ).ToList();
        if ( german < 0 ) throw new FormatException( "Texte.csv: Spalte „de“ fehlt." ); // a broken file must not be taken for an empty catalogue

        foreach ( var record in records.Skip( 1 ) )
        {
            // Short rows give empty fields rather than throwing.
            string Field( int column ) => column < 0 || column >= record.Count ? string.Empty : record[ column ];

            // Context and Note stay as written: only German and the translations are unescaped,
            // just as Write escapes only those.
            var row = new TextRow { Context = Field( context ), German = Unescape( Field( german ) ), Note = Field( note ) };
            foreach ( var (code, column) in languages )
                row.Translations[ code ] = Unescape( Field( column ) );

            rows.Add( row );
        }

        return rows;
    }

    public static void Write( TextWriter writer, IEnumerable<TextRow> rows )
    {
        // The order written is Kontext, de, the languages, Hinweis. Read finds columns by name, so
        // this order is a convention only.
        writer.Write( string.Join( Separator, new[] { "Kontext", "de" }.Concat( TranslationLanguages ).Append( "Hinweis" ) ) );
        // CRLF always, rather than WriteLine's platform newline. ParseRecords ignores the \r.
        writer.Write( "\r\n" );

        foreach ( var row in rows )
        {
            var fields = new List<string> { row.Context, Escape( row.German ) };
            fields.AddRange( TranslationLanguages.Select( l => Escape( row.Translations.GetValueOrDefault( l ) ?? string.Empty ) ) );
            fields.Add( row.Note );

            writer.Write( string.Join( Separator, fields.Select( Quote ) ) );
            writer.Write( "\r\n" );
        }
    }

    public static void WriteFile( string path, IEnumerable<TextRow> rows )
    {
        // The byte order mark lets readers recognise UTF-8, and ReadFile's mark detection accepts
        // it.
        using var writer = new StreamWriter( path, append: false, new UTF8Encoding( encoderShouldEmitUTF8Identifier: true ) );
        Write( writer, rows );
    }

    public static List<TextRow> ReadFile( string path )
    {
        using var reader = new StreamReader( path, Encoding.UTF8, detectEncodingFromByteOrderMarks: true );
        return Read( reader );
    }

    // =====================================================================================

    private static string Escape( string text )
        => text.Replace( "\\", @"\\" ).Replace( "\r", @"\r" ).Replace( "\n", @"\n" ).Replace( "\t", @"\t" );

    private static string Unescape( string text )
    {
        // Without a backslash there is nothing to undo.
        if ( !text.Contains( '\\' ) ) return text; // the common case

        var sb = new StringBuilder( text.Length );
        for ( var i = 0; i < text.Length; i++ )
            if ( text[ i ] == '\\' && i + 1 < text.Length )
            {
                // Any other escaped character stands for itself: "\\" gives one backslash, and
                // "\;" gives ";".
                sb.Append( text[ ++i ] switch { 'n' => '\n', 'r' => '\r', 't' => '\t', var c => c } );
            }
            else
                sb.Append( text[ i ] );

        return sb.ToString();
    }

    /// <summary>
    /// A field as Excel expects it: in double quotes when it holds a <see cref="Separator"/>,
    /// a quote of its own, a line break — or spaces at either end, which Excel would otherwise trim away.
    /// </summary>
    private static string Quote( string field )
    {
        if ( field.IndexOfAny( [ Separator, '"', '\r', '\n' ] ) < 0 && !field.StartsWith( ' ' ) && !field.EndsWith( ' ' ) )
            return field;

        // Example: say "hi" is written as "say ""hi""" inside the outer quotes.
        return '"' + field.Replace( "\"", "\"\"" ) + '"';
    }

    /// <summary>Fields and records, with quoted fields — which may hold separators and line breaks — taken whole.</summary>
    private static IEnumerable<List<string>> ParseRecords( TextReader reader )
    {
        var record = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        var started = false;

        int next;
        while ( ( next = reader.Read() ) >= 0 )
        {
            var c = ( char )next;
            started = true;

            if ( quoted )
                if ( c == '"' )
                {
                    // Inside quotes, a doubled quote is a literal quote and a single one ends the
                    // quoting. Characters after it still go into the same field.
                    if ( reader.Peek() == '"' ) { reader.Read(); field.Append( '"' ); }
                    else quoted = false;
                }
                else
                    field.Append( c );

            else
                switch ( c )
                {
                    // A quote opens quoting anywhere outside quotes, also in the middle of a
                    // field.
                    case '"':  quoted = true; break;
                    case Separator: record.Add( field.ToString() ); field.Clear(); break;
                    case '\r': break; // the \n that follows ends the record
                    // A blank line, a single empty field, is skipped. A line of separators alone
                    // is kept as a record of empty fields, and a line break inside quotes stays in
                    // its field.
                    case '\n': record.Add( field.ToString() ); field.Clear(); if ( record.Count > 1 || record[ 0 ].Length > 0 ) yield return record; record = []; started = false; break;
                    default:   field.Append( c ); break;
                }
        }

        // The last record, if the file does not end with a line break.
        if ( started ) { record.Add( field.ToString() ); if ( record.Count > 1 || record[ 0 ].Length > 0 ) yield return record; }
    }
}
