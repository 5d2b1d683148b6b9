/*
 * Holds the user-visible strings for the two feedback boards, suggestions and support, each
 * property set once inside this class through a private init. Suggestions and Support build their
 * set through T and cache it in a slot together with the Language value current at creation. The
 * next access after Language changes builds a fresh set, so the texts follow the active language.
 * For picks the set by board: Support for FeedbackBoard.Support and Suggestions for every other
 * value.
 */
using WelnoTix.Feedback.Client;
using static WelnoTix.Localization.L;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.Feedback.WinForms;

public sealed class FeedbackTexts
{
    public string Caption { get; private init; } = "";
    public string SubmitTitle { get; private init; } = "";
    /// <summary>Beschriftung des Nachrichtenfelds.</summary>
    public string TextLabel { get; private init; } = "";
    /// <summary>Hinweis bei der E-Mail-Adresse.</summary>
    public string EmailHint { get; private init; } = "";
    public string MineLink { get; private init; } = "";
    public string MineTitle { get; private init; } = "";
    /// <summary>
    /// Singular noun; Count uses it only for exactly one item and uses Many for every other number,
    /// including zero.
    /// </summary>
    public string One { get; private init; } = "";
    /// <summary>Ohne Angabe der Anzahl – <see cref="One"/> für die Einzahl.</summary>
    public string Many { get; private init; } = "";
    public string NewButton { get; private init; } = "";
    /// <summary>Überschrift der eigenen Nachricht in einer Unterhaltung.</summary>
    public string Your { get; private init; } = "";
    public string Thanks { get; private init; } = "";
    public string SentByMail { get; private init; } = "";
    public string Rejected { get; private init; } = "";
    public string LoadFailed { get; private init; } = "";
    public string ListEmpty { get; private init; } = "";
    /// <summary>
    /// Composite format with placeholders {0} and {1}, which callers fill in.
    /// </summary>
    public string SubmitInfoFormat { get; private init; } = "";
    /// <summary>
    /// Composite format with a single placeholder {0}.
    /// </summary>
    public string NotSentFormat { get; private init; } = "";

    /// <summary>
    /// One slot per board, null until first access; only the most recent language is kept, so
    /// switching from "de" to "en" and back rebuilds the set twice.
    /// </summary>
    private static (string Language, FeedbackTexts Texts)? _suggestions, _support;

    public static FeedbackTexts Suggestions => Cached(ref _suggestions, CreateSuggestions);
    public static FeedbackTexts Support => Cached(ref _support, CreateSupport);

    private static FeedbackTexts Cached(ref (string Language, FeedbackTexts Texts)? slot, Func<FeedbackTexts> create)
    {
        // A null slot yields a null Language here, so the first access with a non-null Language
        // builds the set; later accesses rebuild only when the stored language differs.
        if (slot?.Language != Language) slot = (Language, create());
        return slot.Value.Texts;
    }

    /// <summary>
    /// T runs when the set is built, so each string reflects the language active at that moment,
    /// not at later use.
    /// </summary>
    private static FeedbackTexts CreateSuggestions() => new()
    {
        Caption = T("Verbesserungsvorschläge"),
        SubmitTitle = T("Vorschlag senden / Fehler melden"),
        TextLabel = T("&Vorschlag:"),
        EmailHint = T("Freiwillig – nur wenn Sie eine Antwort per E-Mail möchten."),
        MineLink = T("&Meine bisherigen Vorschläge…"),
        MineTitle = T("Meine Vorschläge"),
        One = T("Vorschlag"),
        Many = T("Vorschläge"),
        NewButton = T("&Neuer Vorschlag…"),
        Your = T("Ihr Vorschlag:"),
        Thanks = T("Vielen Dank für Ihren Vorschlag!"),
        SentByMail = T("Vielen Dank für Ihren Vorschlag! Er wurde per E-Mail gesendet."),
        Rejected = T("Der Vorschlag wurde abgelehnt: "),
        LoadFailed = T("Der Vorschlag konnte nicht geladen werden: "),
        ListEmpty = T("Noch keine Vorschläge. Mit „Neuer Vorschlag“ reichen Sie einen ein."),
        SubmitInfoFormat = T("Was fehlt Ihnen in {0}, was stört Sie, was könnte besser sein? Ihr Vorschlag geht direkt an {1}."),
        NotSentFormat = T("Der Vorschlag konnte nicht gesendet werden. Er wurde in die Zwischenablage kopiert – bitte senden Sie ihn an {0}.")
    };

    private static FeedbackTexts CreateSupport() => new()
    {
        Caption = T("Supportanfragen"),
        SubmitTitle = T("Supportanfrage stellen"),
        TextLabel = T("&Anfrage:"),
        EmailHint = T("Empfohlen – an diese Adresse schicken wir auch unsere Antwort."),
        MineLink = T("&Meine bisherigen Anfragen…"),
        MineTitle = T("Meine Supportanfragen"),
        One = T("Anfrage"),
        Many = T("Anfragen"),
        NewButton = T("&Neue Anfrage…"),
        Your = T("Ihre Anfrage:"),
        Thanks = T("Vielen Dank – Ihre Anfrage ist eingegangen. Wir melden uns so bald wie möglich."),
        SentByMail = T("Vielen Dank – Ihre Anfrage wurde per E-Mail gesendet."),
        Rejected = T("Die Anfrage wurde abgelehnt: "),
        LoadFailed = T("Die Anfrage konnte nicht geladen werden: "),
        ListEmpty = T("Noch keine Anfragen. Mit „Neue Anfrage“ stellen Sie eine."),
        SubmitInfoFormat = T("Beschreiben Sie Ihr Problem mit {0} möglichst genau: Was haben Sie getan, was ist passiert? Bildschirmfotos helfen. Die Anfrage geht direkt an {1}."),
        NotSentFormat = T("Die Anfrage konnte nicht gesendet werden. Sie wurde in die Zwischenablage kopiert – bitte senden Sie sie an {0}.")
    };

    /// <summary>Anzahl als lesbarer Stand – „3 Vorschläge", „1 Anfrage".</summary>
    public string Count(int count) => count == 1 ? "1 " + One : $"{count} {Many}";

    public static FeedbackTexts For(FeedbackBoard board) => board == FeedbackBoard.Support ? Support : Suggestions;
}
