/*
 * Lists the votings from the feedback client with their state and the user's own choice, and lets
 * the user vote on an open one. Loading starts when the form is first shown. Selecting a row
 * refills the option box, and the option box's selection decides whether the vote button is
 * enabled. After a successful vote the list is reloaded with the same voting selected again. A
 * form built with the parameterless constructor has no FeedbackUi, so it loads nothing and cannot
 * vote.
 */
using System.ComponentModel;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Die Abstimmungen über Vorschläge: offene und beendete, die eigene Wahl, und abstimmen.</summary>
public class SuggestionVotesForm : Form
{
    private readonly FeedbackUi? _ui;

    private IContainer? components;
    private Label lblInfo = null!;
    private ListView lvVotes = null!;
    private ColumnHeader colTitle = null!;
    private ColumnHeader colState = null!;
    private ColumnHeader colMine = null!;
    private Label lblDescription = null!;
    private Label lblOption = null!;
    private ComboBox cboOption = null!;
    private Button btnVote = null!;
    private Label lblStatus = null!;
    private Button btnClose = null!;
    private ToolTip toolTip = null!;

    public SuggestionVotesForm()  // Designer
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// The program uses this constructor; this() has already built and localized the controls
    /// before ui.Prepare runs.
    /// </summary>
    internal SuggestionVotesForm(FeedbackUi ui) : this()
    {
        _ui = ui;
        ui.Prepare(this);
    }

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        await LoadVotesAsync();
    }

    private async Task LoadVotesAsync(string? select = null)
    {
        if (_ui is null) return;
        lblStatus.Text = L.T("Wird geladen …");
        UseWaitCursor = true;
        try
        {
            var votes = await _ui.Client.GetVotesAsync(false);
            // The form may have been closed during the request, so the result is dropped instead
            // of touching its controls.
            if (IsDisposed) return;
            lvVotes.Items.Clear();
            foreach (var voting in votes)
            {
                var item = new ListViewItem(voting.Title) { Tag = voting, ToolTipText = voting.Description };
                item.SubItems.Add(voting.Open ? L.T("offen") : L.T("beendet"));
                item.SubItems.Add(voting.Mine ?? string.Empty);
                lvVotes.Items.Add(item);
                // After a vote, the voting's id is passed in here so its row becomes selected
                // again, which refreshes the description and options; with null, no row is
                // selected.
                item.Selected = voting.Id == select;
            }
            lblStatus.Text = votes.Length == 0 ? L.T("Derzeit gibt es keine Abstimmungen.")
                : L.T("{0} offen, {1} beendet", votes.Count(v => v.Open), votes.Count(v => !v.Open));
        }
        catch (FeedbackException ex)
        {
            if (!IsDisposed)
                lblStatus.Text = L.T("Die Abstimmungen konnten nicht geladen werden: ") + ex.Message;
        }
        finally
        {
            if (!IsDisposed)
                UseWaitCursor = false;
        }
    }

    /// <summary>
    /// Each Tag is the FeedbackVoting stored by LoadVotesAsync, so the cast holds for every row.
    /// </summary>
    private FeedbackVoting? Selected => lvVotes.SelectedItems.Count > 0 ? (FeedbackVoting)lvVotes.SelectedItems[0].Tag! : null;

    /// <summary>Only an open voting offers its options; the own choice is preselected.</summary>
    private void lvVotes_SelectedIndexChanged(object? sender, EventArgs e)
    {
        var voting = Selected;
        lblDescription.Text = voting?.Description ?? string.Empty;
        cboOption.Items.Clear();
        if (voting is not null)
            cboOption.Items.AddRange(voting.Options.Cast<object>().ToArray());
        // With Mine null, the box shows no selection.
        cboOption.SelectedItem = voting?.Mine;
        cboOption.Enabled = voting is { Open: true };
        // Called directly so the vote button always follows the newly selected voting.
        cboOption_SelectedIndexChanged(cboOption, EventArgs.Empty);
    }

    /// <summary>
    /// Enabled only for an open voting with a chosen option that differs from the current vote: if
    /// Mine is "A" and "A" is chosen, the button stays disabled.
    /// </summary>
    private void cboOption_SelectedIndexChanged(object? sender, EventArgs e)
        => btnVote.Enabled = Selected is { Open: true } voting && cboOption.SelectedItem is string option && option != voting.Mine;

    private async void btnVote_Click(object? sender, EventArgs e)
    {
        if (_ui is null || Selected is not { } voting || cboOption.SelectedItem is not string option) return;
        // A configured block message stops the vote before any request is sent.
        if (_ui.Options.SendingDisabledMessage is { } blocked)
        {
            MessageBox.Show(this, blocked, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        btnVote.Enabled = false;
        UseWaitCursor = true;
        try
        {
            await _ui.Client.VoteAsync(voting.Id, option);
            // The reload shows the new choice in its column and reselects the voting, which
            // disables the button again because the option now equals Mine.
            await LoadVotesAsync(voting.Id);
        }
        catch (FeedbackException ex)
        {
            if (!IsDisposed)
            {
                MessageBox.Show(this, L.T("Die Stimme konnte nicht abgegeben werden: ") + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Recomputes the button state, which was disabled before the request.
                cboOption_SelectedIndexChanged(cboOption, EventArgs.Empty);
            }
        }
        finally
        {
            if (!IsDisposed)
                UseWaitCursor = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        lblInfo = new Label();
        lvVotes = new ListView();
        colTitle = new ColumnHeader();
        colState = new ColumnHeader();
        colMine = new ColumnHeader();
        lblDescription = new Label();
        lblOption = new Label();
        cboOption = new ComboBox();
        btnVote = new Button();
        lblStatus = new Label();
        btnClose = new Button();
        SuspendLayout();
        // lblInfo
        lblInfo.Location = new Point(20, 16);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(520, 34);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Stimmen Sie ab, welche Vorschläge als Nächstes umgesetzt werden. Ihre Wahl können Sie ändern, solange die Abstimmung offen ist.";
        lblInfo.UseMnemonic = false;
        // lvVotes
        lvVotes.Columns.AddRange(new[] { colTitle, colState, colMine });
        lvVotes.FullRowSelect = true;
        lvVotes.HideSelection = false;
        lvVotes.Location = new Point(20, 56);
        lvVotes.MultiSelect = false;
        lvVotes.Name = "lvVotes";
        lvVotes.ShowItemToolTips = true;
        lvVotes.Size = new Size(520, 160);
        lvVotes.TabIndex = 1;
        lvVotes.UseCompatibleStateImageBehavior = false;
        lvVotes.View = View.Details;
        lvVotes.SelectedIndexChanged += lvVotes_SelectedIndexChanged;
        // colTitle
        colTitle.Text = "Abstimmung";
        colTitle.Width = 260;
        // colState
        colState.Text = "Stand";
        colState.Width = 80;
        // colMine
        colMine.Text = "Ihre Wahl";
        colMine.Width = 160;
        // lblDescription
        lblDescription.Location = new Point(20, 224);
        lblDescription.Name = "lblDescription";
        lblDescription.Size = new Size(520, 34);
        lblDescription.TabIndex = 2;
        lblDescription.UseMnemonic = false;
        // lblOption
        lblOption.AutoSize = true;
        lblOption.Location = new Point(20, 269);
        lblOption.Name = "lblOption";
        lblOption.Size = new Size(60, 15);
        lblOption.TabIndex = 3;
        lblOption.Text = "Ihre &Wahl:";
        // cboOption
        cboOption.DropDownStyle = ComboBoxStyle.DropDownList;
        cboOption.Enabled = false;
        cboOption.Location = new Point(110, 266);
        cboOption.Name = "cboOption";
        cboOption.Size = new Size(334, 23);
        cboOption.TabIndex = 4;
        cboOption.SelectedIndexChanged += cboOption_SelectedIndexChanged;
        toolTip.SetToolTip(cboOption, "Wofür Sie stimmen");
        // btnVote
        btnVote.Enabled = false;
        btnVote.Location = new Point(452, 264);
        btnVote.Name = "btnVote";
        btnVote.Size = new Size(88, 27);
        btnVote.TabIndex = 5;
        btnVote.Text = "&Abstimmen";
        btnVote.UseVisualStyleBackColor = true;
        btnVote.Click += btnVote_Click;
        toolTip.SetToolTip(btnVote, "Ihre Stimme abgeben");
        // lblStatus
        lblStatus.ForeColor = SystemColors.GrayText;
        lblStatus.Location = new Point(20, 306);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(420, 30);
        lblStatus.TabIndex = 6;
        lblStatus.UseMnemonic = false;
        // btnClose
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(452, 306);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 7;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        // SuggestionVotesForm
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(560, 350);
        Controls.Add(lblInfo);
        Controls.Add(lvVotes);
        Controls.Add(lblDescription);
        Controls.Add(lblOption);
        Controls.Add(cboOption);
        Controls.Add(btnVote);
        Controls.Add(lblStatus);
        Controls.Add(btnClose);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SuggestionVotesForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Abstimmungen";
        ResumeLayout(false);
    }
}
