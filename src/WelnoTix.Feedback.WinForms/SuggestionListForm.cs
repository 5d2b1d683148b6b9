/*
 * Shows a user's suggestions and bug reports in a list view, filtered by status, and opens one in
 * a detail dialog. When the form is shown, it loads the status filter first and then the list. The
 * fetched list is cached in _list, so changing the filter only re-renders it locally, while the
 * "all" checkbox, refresh, closing the detail dialog and a successful new submission reload it
 * from the server. The selected entry's Id is passed through each reload so the selection
 * survives. Only the constructor taking FeedbackUi makes the form work; with the designer
 * constructor _ui stays null.
 */
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Listet die Vorschläge und Fehlermeldungen eines Benutzers und öffnet sie zum Ansehen und Antworten.</summary>
public partial class SuggestionListForm : Form
{
    /// <summary>Ein Eintrag des Status-Filters.</summary>
    private sealed record StatusItem(FeedbackStatus? Column)
    {
        /// <summary>
        /// A null Column is the "(alle)" entry; the combo box shows this text, with a check mark
        /// for done statuses.
        /// </summary>
        public override string ToString() => Column == null ? L.T("(alle)") : Column.Name + (Column.Done ? " ✓" : string.Empty);
        /// <summary>Ob ein angezeigter Status zu diesem Eintrag gehört.</summary>
        public bool Matches(FeedbackStatus status) => Column is null ? true
            : Column.Id.Length > 0 && status.Id.Length > 0 ? Column.Id == status.Id
            : Column.Name == status.Name;
    }

    /// <summary>
    /// Used for the "Von" column only while chkAll is checked; otherwise its width is set to 0,
    /// which hides it.
    /// </summary>
    private const int FromWidth = 160;

    /// <summary>
    /// Null only when the designer constructor was used.
    /// </summary>
    private readonly FeedbackUi? _ui;
    /// <summary>
    /// Created lazily in Fill and disposed together with the form.
    /// </summary>
    private Font? _bold;
    /// <summary>
    /// Last list returned by the server; starts empty.
    /// </summary>
    private IReadOnlyList<FeedbackSummary> _list = [];

    /// <summary>Wird vom Designer benötigt.</summary>
    public SuggestionListForm()
    {
        InitializeComponent();
        WelnoTix.Localization.WinForms.Localizer.Apply(this);
    }

    internal SuggestionListForm(FeedbackUi ui) : this()
    {
        _ui = ui;
        // Runs after the chained constructor, so these texts replace those set by the designer and
        // Localizer.Apply.
        ui.Prepare(this);
        Text = ui.Texts.MineTitle;
        colText.Text = ui.Texts.One;
        btnNew.Text = ui.Texts.NewButton;
        // The app name is appended in parentheses only when it is non-empty.
        lblInfo.Text = ui.IdentityText + (ui.Options.AppName.Length > 0 ? " (" + ui.Options.AppName + ")" : string.Empty);
        Disposed += (_, _) => _bold?.Dispose();
    }

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // The filter is filled first, so ShowList already applies the chosen status when the list
        // arrives.
        await LoadFilterAsync();
        await LoadListAsync();
    }

    /// <summary>Die konfigurierten Status als Filter-Einträge holen; fällt die Auflistung aus, bleibt „(alle)“.</summary>
    private async Task LoadFilterAsync()
    {
        // Remembers the current choice by name, so reloading the statuses keeps it.
        var chosen = cboStatus.SelectedItem is StatusItem current ? current.Column?.Name : null;
        // "(alle)" always comes first; if ListStatusesAsync throws FeedbackException, it is the
        // only entry.
        var items = new List<StatusItem> { new(null) };
        try
        {
            var statuses = await _ui!.Client.ListStatusesAsync();
            items.AddRange(statuses.Select(s => new StatusItem(s)));
        }
        catch (FeedbackException) { /* ohne Status keine Filterliste */ }
        // The form may have been closed while the request ran.
        if (IsDisposed)
            return;
        // Hidden statuses are matched by name, and the "(alle)" entry is never removed.
        var offered = items.Where(i => i.Column is null || !_ui.Options.HiddenStatuses.Contains(i.Column.Name)).ToList();
        // Der Standard-Status ist der Standard-Filter der Liste – nur ohne eigene Auswahl.
        string? preferred = chosen == null
            ? offered.FirstOrDefault(i => i.Column?.IsDefault == true)?.Column?.Name
                ?? offered.FirstOrDefault(i => i.Column?.Name == "Eingang")?.Column?.Name
            : null;
        cboStatus.Items.Clear();
        cboStatus.Items.AddRange(offered.Cast<object>().ToArray());
        // FindIndex returns -1 when nothing matches; Math.Max turns that into 0, the "(alle)"
        // entry. Setting the index fires cboStatus_SelectedIndexChanged, which re-renders the
        // list.
        cboStatus.SelectedIndex = Math.Max(0, offered.FindIndex(i => chosen == null
            ? preferred != null && preferred == i.Column?.Name
            : i.Column?.Name == chosen));
    }

    private async Task LoadListAsync(string? select = null)
    {
        if (_ui is null || IsDisposed)
            return;
        // Without an explicit Id, the currently selected entry is kept.
        select ??= lvSuggestions.SelectedItems.Count > 0 ? ((FeedbackSummary)lvSuggestions.SelectedItems[0].Tag!).Id : null;
        lblStatus.Text = L.T("Wird geladen …");
        UseWaitCursor = true;
        // Refresh stays disabled until the finally block re-enables it.
        btnRefresh.Enabled = false;
        try
        {
            var list = await _ui.Client.ListAsync(chkAll.Checked);
            // The form may have been closed while the request ran.
            if (IsDisposed)
                return;
            _list = list;
            ShowList(select);
        }
        catch (FeedbackException ex)
        {
            if (!IsDisposed)
                lblStatus.Text = L.T("Die {0} konnten nicht geladen werden: ", _ui.Texts.Many) + ex.Message;
            // For an email identity that was rejected, the list is loaded again with the same
            // selection once EnsureSignedIn returns true.
            if (ex.IsUnauthorized && _ui.Client.Identity is VerifiedEmailIdentity && !IsDisposed && _ui.EnsureSignedIn(this))
                await LoadListAsync(select);
        }
        finally
        {
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                btnRefresh.Enabled = true;
            }
        }
    }

    /// <summary>Die zwischengespeicherte Liste (Filter) anzeigen; „Von“-Spalte nur mit „alle anzeigen“.</summary>
    private void ShowList(string? select)
    {
        if (_ui is null)
            return;
        var filter = cboStatus.SelectedItem as StatusItem;
        // Matches compares by Id when both Ids are non-empty and falls back to the status name
        // otherwise.
        var shown = _list.Where(s => filter is null || filter.Matches(s.Status)).ToList();
        colFrom.Width = chkAll.Checked ? FromWidth : 0;
        Fill(shown, select);
        var unread = shown.Count(s => s.Unread);
        // Example: 3 of 10 shown, 1 unread, gives Count(3) + " (von 10)" + ", 1 mit Neuigkeiten
        // (fett)" + the double-click hint; an empty server list shows ListEmpty instead.
        lblStatus.Text = _list.Count == 0 ? _ui.Texts.ListEmpty
            : _ui.Texts.Count(shown.Count) + (shown.Count != _list.Count ? L.T(" (von {0})", _list.Count) : string.Empty) + (unread > 0 ? L.T(", {0} mit Neuigkeiten (fett)", unread) : string.Empty) + L.T(" – Doppelklick öffnet Verlauf und Antworten.");
    }

    private void Fill(IReadOnlyList<FeedbackSummary> list, string? select)
    {
        _bold ??= new Font(lvSuggestions.Font, FontStyle.Bold);
        // BeginUpdate and EndUpdate suspend redrawing while all rows are replaced.
        lvSuggestions.BeginUpdate();
        lvSuggestions.Items.Clear();
        foreach (var s in list)
        {
            // Only the first line is shown and the full text is in the tooltip;
            // UseItemStyleForSubItems must be false for the per-cell colour and font to take
            // effect.
            var item = new ListViewItem(s.Text.Split('\n')[0].Trim()) { Tag = s, ToolTipText = s.Text, UseItemStyleForSubItems = false };
            item.SubItems.Add(s.Status.Name + (s.Status.Done ? " ✓" : string.Empty), ColorOf(s.Status.Color), lvSuggestions.BackColor, lvSuggestions.Font);
            // "g" is the culture's short date plus short time.
            item.SubItems.Add(s.CreatedUtc.ToLocalTime().ToString("g"));
            item.SubItems.Add(s.LastActivityUtc.ToLocalTime().ToString("g"));
            // A count of zero leaves the cell blank.
            item.SubItems.Add(s.CommentCount > 0 ? s.CommentCount.ToString() : string.Empty);
            // Own entries show "Sie"; otherwise the name with the email in angle brackets, or the
            // email alone when there is no name.
            item.SubItems.Add(s.Mine ? L.T("Sie") : s.Name.Length > 0 ? s.Name + (s.Email.Length > 0 ? " <" + s.Email + ">" : string.Empty) : s.Email);
            if (s.Unread)
                foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                    sub.Font = _bold;
            lvSuggestions.Items.Add(item);
            // Re-selecting also raises SelectedIndexChanged, which enables btnOpen.
            if (s.Id == select)
                item.Selected = true;
        }
        lvSuggestions.EndUpdate();
    }

    /// <summary>Die vom Server gelieferte Status-Farbe (#rrggbb) für die Zeile; ungültige Werte bleiben neutral.</summary>
    internal static Color ColorOf(string hex)
    {
        // The server colour is slightly darkened; a value that cannot be parsed falls back to the
        // normal window text colour.
        try { return ControlPaint.Dark(ColorTranslator.FromHtml(hex), 0.1f); }
        catch (Exception ex) when (ex is ArgumentException or FormatException) { return SystemColors.WindowText; }
    }

    private async Task OpenSelectedAsync()
    {
        if (_ui is null || lvSuggestions.SelectedItems.Count == 0)
            return;
        var summary = (FeedbackSummary)lvSuggestions.SelectedItems[0].Tag!;
        using (var dlg = new SuggestionDetailForm(_ui, summary.Id))
            dlg.ShowDialog(this);
        // After the dialog closes, the list is reloaded with this entry still selected, so changes
        // made there appear.
        await LoadListAsync(summary.Id);
    }

    /// <summary>
    /// ItemActivate is raised for the selected row, for example by a double-click.
    /// </summary>
    private async void lvSuggestions_ItemActivate(object? sender, EventArgs e) => await OpenSelectedAsync();

    private void lvSuggestions_SelectedIndexChanged(object? sender, EventArgs e) => btnOpen.Enabled = lvSuggestions.SelectedItems.Count > 0;

    private async void btnOpen_Click(object? sender, EventArgs e) => await OpenSelectedAsync();

    private async void btnRefresh_Click(object? sender, EventArgs e) => await LoadListAsync();

    private async void chkAll_CheckedChanged(object? sender, EventArgs e) => await LoadListAsync();

    /// <summary>
    /// Only re-renders the cached list; the server is not asked again.
    /// </summary>
    private void cboStatus_SelectedIndexChanged(object? sender, EventArgs e)
        => ShowList(lvSuggestions.SelectedItems.Count > 0 ? ((FeedbackSummary)lvSuggestions.SelectedItems[0].Tag!).Id : null);

    private async void btnNew_Click(object? sender, EventArgs e)
    {
        if (_ui is null)
            return;
        using (var dlg = _ui.CreateSubmitForm())
        {
            dlg.HideMineLink();
            // The list is reloaded only after a successful submission.
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
        }
        await LoadListAsync();
    }
}
