using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.Feedback.WinForms
{
    /// <summary>
    /// The WinForms <b>view</b> on the feedback: dialogs for submitting, the own
    /// contributions, voting and the update-info subscription. Together with
    /// <see cref="FeedbackClient"/> (the transport) this is the whole feedback UI.
    /// </summary>
    public sealed class FeedbackUi
    {
        public FeedbackUi(FeedbackClient client, FeedbackUiOptions options)
        {
            Client = client;
            this.Options = options;
        }

        /// <summary>The transport this UI talks to.</summary>
        public FeedbackClient Client { get; }

        /// <summary>The dialog options this view was created with.</summary>
        public FeedbackUiOptions Options { get; }

        // ------------------------------------------------------------------ public API

        /// <summary>The domain texts for the client's board.</summary>
        public FeedbackTexts Texts => FeedbackTexts.For(Client.Options.Board);

        /// <summary>Whether the user can be shown their own contributions: available and
        /// any identity known.</summary>
        public bool CanShowMine => Options.UnavailableMessage == null && Client.Identity != null;

        /// <summary>
        /// Shows the submit dialog, modal to <paramref name="owner"/>. Returns
        /// <see cref="DialogResult.Cancel"/> if not available or if the sign-in was cancelled.
        /// </summary>
        public DialogResult ShowSubmit(IWin32Window owner)
        {
            // Availability comes first, so an unavailable board never asks for the e-mail
            // confirmation.
            if (!CheckAvailable(owner)) return DialogResult.Cancel;
            if (!EnsureSignedIn(owner)) return DialogResult.Cancel;
            // The form is disposed after the modal dialog closes. ShowDialog doesn't dispose it by
            // itself.
            using var form = CreateSubmitForm();
            return form.ShowDialog(owner);
        }

        /// <summary>Shows the own-contributions list, modal to <paramref name="owner"/>.</summary>
        public void ShowMine(IWin32Window owner)
        {
            if (!CheckAvailable(owner)) return;
            // Without any identity there is nothing to match earlier contributions against, so
            // this is an information message and not a sign-in.
            if (Client.Identity == null)
            {
                Message(owner,
                    L.T("Ihre bisherigen {0} können hier nicht angezeigt werden.", Texts.Many),
                    MessageBoxIcon.Information);
                return;
            }
            if (!EnsureSignedIn(owner)) return;
            using var form = new SuggestionListForm(this);
            form.ShowDialog(owner);
        }

        /// <summary>Whether the user is allowed to vote: not read-only and identified by
        /// license or by a verified e-mail address.</summary>
        public bool CanVote => Options.UnavailableMessage == null &&
        Client.Identity?.Kind is FeedbackIdentityKind.License or FeedbackIdentityKind.Email;

        /// <summary>
        /// Shows the votings, modal to <paramref name="owner"/>. Voting needs a license or
        /// a confirmed e-mail address.
        /// </summary>
        public void ShowVotes(IWin32Window owner)
        {
            if (!CheckAvailable(owner)) return;
            // Checked before EnsureSignedIn, so a device identity is never asked to confirm an
            // address it can't use for voting.
            if (!CanVote)
            {
                MessageBox.Show(owner,
                    L.T("Abstimmen können Sie mit einer Lizenz oder mit einer bestätigten E-Mail-Adresse."),
                    L.T("Abstimmungen"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!EnsureSignedIn(owner, L.T("Damit Sie abstimmen können, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail.")))
                return;
            using var form = new SuggestionVotesForm(this);
            form.ShowDialog(owner);
        }

        /// <summary>The board settings say whether votings are offered at all.</summary>
        public async Task<bool> IsVotingOfferedAsync()
        {
            try
            {
                // With an unconfigured client the config isn't fetched at all. A FeedbackException
                // from the fetch counts as not offered.
                return Client.IsConfigured && (await Client.GetConfigAsync()).Voting;
            }
            catch (FeedbackException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks whether to vote now if there are open votings the user hasn't voted in yet,
        /// and tells the server the answer. Server errors are only logged.
        /// </summary>
        public async Task PromptOpenVotesAsync(IWin32Window owner)
        {
            try
            {
                // Stops silently when the user can't vote, when the e-mail address isn't confirmed
                // yet (so no sign-in dialog pops up unasked), or when the board doesn't offer
                // votings. IsVotingOfferedAsync already swallows its own FeedbackException and
                // returns false.
                if (!CanVote ||
                    Client.Identity is VerifiedEmailIdentity { IsReady: false } ||
                    !await IsVotingOfferedAsync())
                {
                    return;
                }
                var votes = await Client.GetVotesAsync(true);
                // Only open votings in which the user has no vote yet (Mine null or empty) trigger
                // the question. Closed or already answered ones don't.
                if (!votes.Any(v => v.Open && string.IsNullOrEmpty(v.Mine)))
                    return;
                var yes = MessageBox.Show(owner, L.T("Es gibt offene Abstimmungen. Jetzt abstimmen?"), L.T("Abstimmungen"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                // The answer is sent before the dialog opens. If sending fails, the catch logs it
                // and ShowVotes isn't reached even on Yes.
                await Client.AnswerVotePromptAsync(yes);
                if (yes)
                    ShowVotes(owner);
            }
            catch (FeedbackException ex)
            {
                Options.Log?.Invoke(L.T("Abstimmungen: Server nicht erreichbar"), ex);
            }
        }

        /// <summary>
        /// Update-Infos per E-Mail: newsletter-style confirm dialog, or the unsubscribe
        /// confirmation if the user already subscribes.
        /// </summary>
        public async Task ShowUpdatesAsync(IWin32Window owner)
        {
            var caption = L.T("Update-Infos per E-Mail");
            if (!CheckAvailable(owner)) return;
            if (Options.SendingDisabledMessage is { } disabled)
            {
                MessageBox.Show(owner, disabled, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // A device-only or missing identity has no address to mail to, so update infos are
            // refused before any sign-in is asked for.
            if (Client.Identity?.Kind is not (FeedbackIdentityKind.License or FeedbackIdentityKind.Email))
            {
                MessageBox.Show(owner,
                    L.T("Update-Infos per E-Mail sind in dieser Installation nicht möglich."),
                    caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // An empty AppName falls back to a generic wording, so the texts below always have
            // something to name.
            var app = Options.AppName.Length > 0 ? Options.AppName : L.T("das Programm");
            if (!EnsureSignedIn(owner, L.T("Damit wir Ihnen Update-Infos zu {0} schicken können, bestätigen Sie bitte einmal Ihre E-Mail-Adresse. Sie erhalten dazu einen Code per E-Mail.", app)))
                return;
            try
            {
                var status = await Client.GetUpdatesAsync();
                // When already subscribed, only unsubscribing is offered. Button2 makes No the
                // default so that Enter doesn't cancel the subscription.
                if (status.Subscribed)
                {
                    if (MessageBox.Show(owner,
                            L.T("Sie erhalten Update-Infos zu {0} an {1}.", app, status.Email) + "\n\n" + L.T("Abbestellen?"),
                            caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                        != DialogResult.Yes)
                        return;
                    await Client.UnsubscribeUpdatesAsync();
                    MessageBox.Show(owner,
                        L.T("Abbestellt – Sie erhalten keine Update-Infos zu {0} mehr.", app),
                        caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (MessageBox.Show(owner,
                        L.T("Möchten Sie eine E-Mail an {0} erhalten, wenn es eine neue Version von {1} gibt? Abbestellen können Sie jederzeit – hier oder über den Link in jeder Mail.", status.Email, app),
                        caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
                await Client.SubscribeUpdatesAsync(Options.DefaultName);
                MessageBox.Show(owner,
                    L.T("Danke – Sie erhalten künftig Update-Infos zu {0} an {1}.", app, status.Email),
                    caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (FeedbackException fex)
            {
                // Only unreachable-server errors are logged. Every FeedbackException is still
                // shown to the user with its message.
                if (fex.IsUnreachable)
                    LogError(caption + L.T(": Server nicht erreichbar"), fex);
                MessageBox.Show(owner, fex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // ------------------------------------------------------------------ internals

        /// <summary>The submit dialog itself (not shown), e.g. for embedding.</summary>
        public SuggestionSubmitForm CreateSubmitForm() => new(this);

        /// <summary>
        /// Asks for confirmation of the e-mail address if the submitter is identified by an
        /// e-mail address that isn't confirmed yet. Returns false if that was cancelled.
        /// </summary>
        internal bool EnsureSignedIn(IWin32Window owner, string? info = null)
        {
            // Licensed, device and missing identities need no sign-in, nor does an e-mail identity
            // that is already ready. Only an unconfirmed e-mail identity opens the code dialog,
            // and only OK counts as success.
            if (Client.Identity is not VerifiedEmailIdentity id || id.IsReady)
                return true;
            using var form = new EmailSignInForm(this, info);
            return form.ShowDialog(owner) == DialogResult.OK;
        }

        internal void Prepare(Form form)
        {
            // Without an icon option, forms keep their own icon settings.
            if (Options.Icon != null)
            {
                form.Icon = Options.Icon;
                form.ShowIcon = true;
            }
        }

        internal void LogError(string text, Exception ex) => Options.Log?.Invoke(text, ex);

        /// <summary>
        /// The first form up the owner chain that is not from this library, so that the
        /// feedback dialogs themselves don't end up as the caller's context.
        /// </summary>
        internal static Form? ContextForm(Form? form)
        {
            // Walks up Owner until a form from another assembly or null is reached. A feedback
            // dialog owned by another feedback dialog is skipped twice. A chain made only of this
            // library's forms yields null.
            while (form != null && IsOwnForm(form))
                form = form.Owner;
            return form;
        }

        /// <summary>
        /// Type names of the form, its <see cref="IFeedbackContext"/> name, the active MDI
        /// child and the other visible open forms not from this library, at most 1000 characters.
        /// </summary>
        internal static string DescribeContext(Form? form)
        {
            if (form == null) return string.Empty;
            var names = new List<string> { form.GetType().Name };
            if (form is IFeedbackContext named && named.FeedbackContext is { Length: > 0 } contextName)
                names.Add(contextName);
            var active = form.ActiveMdiChild;
            if (active != null)
            {
                names.Add("aktives Fenster: " + active.GetType().Name);
                if (active is IFeedbackContext activeNamed && activeNamed.FeedbackContext is { Length: > 0 } activeContextName)
                    names.Add(activeContextName);
            }
            // Skips the form itself, its active MDI child (both already named above), hidden forms
            // and this library's own dialogs, so that only the caller's other visible windows are
            // listed.
            var others = Application.OpenForms.Cast<Form>()
                .Where(f => f != form && f != active && f.Visible && !IsOwnForm(f))
                .Select(f => f.GetType().Name).ToList();
            if (others.Count > 0)
                names.Add("weitere Fenster: " + string.Join(", ", others));
            var text = string.Join("; ", names);
            // Cuts by UTF-16 code units, so a surrogate pair at position 999/1000 can be split.
            // Example: a 1200-character text keeps its first 1000 characters.
            return text.Length <= 1000 ? text : text[..1000];
        }

        // a form from this library
        private static bool IsOwnForm(Form form) => form.GetType().Assembly == typeof(FeedbackUi).Assembly;

        internal void Message(IWin32Window owner, string text, MessageBoxIcon icon)
            => MessageBox.Show(owner, text, Texts.Caption, MessageBoxButtons.OK, icon);

        // who the submissions on this device belong to
        internal string IdentityText => Client.Identity switch
        {
            { Kind: FeedbackIdentityKind.License } id => L.T("Ihre {0} zur Lizenz {1}", Texts.Many, id.Email),
            { Kind: FeedbackIdentityKind.Email } id => L.T("Ihre {0} zur Adresse {1}", Texts.Many, id.Email),
            { Kind: FeedbackIdentityKind.Device } => L.T("Die {0}, die von diesem Gerät aus eingereicht wurden", Texts.Many),
            _ => string.Empty
        };

        private bool CheckAvailable(IWin32Window owner)
        {
            // A non-null UnavailableMessage turns every entry point into just this message. Any
            // value, even an empty one, blocks.
            if (Options.UnavailableMessage == null) return true;
            Message(owner, Options.UnavailableMessage, MessageBoxIcon.Information);
            return false;
        }
    }
}
