namespace WelnoTix.Feedback.WinForms;

public sealed class FeedbackUiOptions
{
    /// <summary>Überschreibt das Symbol der Dialoge.</summary>
    public System.Drawing.Icon? Icon { get; set; }

    public string DefaultName { get; set; } = "";
    /// <summary>Standardadresse, wenn noch keine bestätigte E-Mail-Adresse bekannt ist.</summary>
    public string DefaultEmail { get; set; } = "";

    public string? SendingDisabledMessage { get; set; }
    /// <summary>Hinweis, wenn der Nachrichtenbereich gerade nicht erreichbar ist.</summary>
    public string? UnavailableMessage { get; set; }

    public Func<System.Windows.Forms.IWin32Window?, FeedbackFallback, Task<bool>>? SubmitFallback { get; set; }

    public Action<string, Exception>? Log { get; set; }

    public bool OfferUpdates { get; set; }

    /// <summary>Status, die der Filter der Liste nicht anbietet (nach Namen); ohne Angabe keiner.</summary>
    public ICollection<string> HiddenStatuses { get; set; } = [];

    public string AppName { get; set; } = "";
    public string Vendor { get; set; } = "WelnoTix.at";
}
