using System.Text.Json.Serialization;

namespace WelnoTix.Feedback.Client;

/// <summary>Einstellungen und Grenzen des Boards.</summary>
public sealed class FeedbackConfig
{
    /// <summary>Ob Abstimmungen angeboten werden.</summary>
    public bool Voting { get; set; }
    public int FilesPerPost { get; set; } = 5;
    public int FileBytes { get; set; } = 5 * 1024 * 1024;
    /// <summary>Ob außer Bildern beliebige Dateien angenommen werden.</summary>
    public bool AcceptsFiles { get; set; }
    public int MaxTextLength { get; set; } = 10000;
    /// <summary>Ob Update-Infos per E-Mail angeboten werden.</summary>
    public bool Updates { get; set; }
}

/// <summary>Ein Status bzw. eine Spalte des Boards.</summary>
public sealed class FeedbackStatus
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>Farbe als „#rrggbb“.</summary>
    public string Color { get; set; } = string.Empty;
    public bool Done { get; set; }
    /// <summary>Der Status neuer Beiträge.</summary>
    public bool IsDefault { get; set; }
}

/// <summary>Ein Beitrag in der Liste.</summary>
public sealed class FeedbackSummary
{
    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public FeedbackStatus Status { get; set; } = new();
    public DateTime CreatedUtc { get; set; }
    public DateTime LastActivityUtc { get; set; }
    public int CommentCount { get; set; }
    public bool Mine { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    /// <summary>Seit dem letzten Öffnen kam etwas dazu.</summary>
    public bool Unread { get; set; }
}

/// <summary>Ein Beitrag mit Verlauf und Anhängen.</summary>
public sealed class FeedbackDetail
{
    public string Id { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public FeedbackStatus Status { get; set; } = new();
    public DateTime CreatedUtc { get; set; }
    public DateTime? DoneUtc { get; set; }
    public bool Mine { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public FeedbackComment[] Comments { get; set; } = [];
    public FeedbackImageInfo[] Attachments { get; set; } = [];
}

/// <summary>Eine Antwort im Verlauf.</summary>
public sealed class FeedbackComment
{
    public string Author { get; set; } = string.Empty;
    public bool FromTeam { get; set; }
    public DateTime CreatedUtc { get; set; }
    public string Text { get; set; } = string.Empty;
    public FeedbackImageInfo[] Images { get; set; } = [];
    public FeedbackImageInfo[] Files { get; set; } = [];
    /// <summary>Bilder, dann Dateien.</summary>
    [JsonIgnore]
    public FeedbackImageInfo[] Attachments => [.. Images, .. Files];
}

/// <summary>Ein Anhang auf dem Server, ohne seinen Inhalt.</summary>
public sealed class FeedbackImageInfo
{
    public string Id { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public long Size { get; set; }
    public bool IsImage { get; set; }
}

/// <summary>Ein neuer Beitrag.</summary>
public sealed class FeedbackSubmission
{
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    /// <summary>Aus welchem Programmfenster gesendet wurde.</summary>
    public string Context { get; set; } = string.Empty;
    public bool IsBug { get; set; }
    public bool SubscribeUpdates { get; set; }
    public List<FeedbackAttachment> Images { get; } = [];
    /// <summary>Nach dem Senden: ob die Update-Infos bestellt sind.</summary>
    public bool UpdatesSubscribed { get; set; }
}

/// <summary>Eine Abstimmung über Vorschläge.</summary>
public sealed class FeedbackVoting
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string[] Options { get; set; } = [];
    public bool Open { get; set; }
    /// <summary>Die eigene Wahl; leer, solange nicht abgestimmt wurde.</summary>
    public string? Mine { get; set; }
}
