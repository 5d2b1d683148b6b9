namespace WelnoTix.Feedback.WinForms;

/// <summary>
/// Ein Programmfenster, das sich für Rückmeldungen selbst benennt – z. B. mit dem geöffneten
/// Dokument. Der Name geht mit jeder Meldung aus diesem Fenster mit.
/// </summary>
public interface IFeedbackContext
{
    string? FeedbackContext { get; }
}
