namespace WelnoTix.Feedback.Client;

/// <summary>
/// Which kind of identity proves authorship.
/// </summary>
public enum FeedbackIdentityKind
{
    /// <summary>
    /// Declaration order sets the underlying values 0, 1 and 2, so reordering changes them.
    /// </summary>
    License,
    Email,
    Device
}
