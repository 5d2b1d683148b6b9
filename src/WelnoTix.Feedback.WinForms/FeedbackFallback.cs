/*
 * Data passed to FeedbackUiOptions.SubmitFallback: sender, address, text, images, context.
 */
using WelnoTix.Feedback.Client;

namespace WelnoTix.Feedback.WinForms;

public sealed record FeedbackFallback(string Name, string Email, string Text, IReadOnlyList<FeedbackAttachment> Images, string Context = "");
