namespace WelnoTix.AppServices.WinForms;

/// <summary>Die Angebote, die die Anwendung nutzt.</summary>
[Flags]
public enum AppFeatures
{
	/// <summary>Vorschläge senden und Fehler melden.</summary>
	Suggestions = 1,
	/// <summary>Supportanfragen.</summary>
	Support = 2,
	/// <summary>Die Lizenzprüfung mit dem Lizenz-Dialog.</summary>
	License = 4,
	/// <summary>Beide Rückmeldewege – der Standard.</summary>
	Feedback = Suggestions | Support,
}

/// <summary>Wie sich Absender von Rückmeldungen ohne gültige Lizenz ausweisen.</summary>
public enum FeedbackAccess
{
	/// <summary>Über dieses Gerät – der Standard.</summary>
	Device,
	/// <summary>Mit einer per Code bestätigten E-Mail-Adresse.</summary>
	Email,
	/// <summary>Nur mit Lizenz.</summary>
	License,
}
