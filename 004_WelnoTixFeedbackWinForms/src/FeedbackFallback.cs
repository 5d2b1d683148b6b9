using static WelnoTix.Localization.L;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using System.Net.Mail;
using static System.Windows.Forms.Keys;

namespace WelnoTix.Feedback.WinForms;

using System.Collections.Generic;

public sealed record FeedbackFallback(string Name, string Email, string Text, IReadOnlyList<WelnoTix.Feedback.Client.FeedbackAttachment> Images, string Context = "");
