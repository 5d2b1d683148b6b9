/*
 * Shows one suggestion loaded through the feedback client. When the form is shown, the server
 * config sets the reply limits, then the column list fills the move dropdown, then the detail
 * fills the status badge, meta line, suggestion text, comment thread and attachment list. Sending
 * a reply or moving the suggestion calls the client and then reloads the whole detail, so the view
 * shows the server's state after the change. Most awaits are followed by an IsDisposed check,
 * because the user can close the form while a request is still running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.Feedback.WinForms;

/// <summary>
/// Shows one suggestion of the requester: reply thread with images and files, plus reply
/// sending with pasted images.
/// </summary>
public partial class SuggestionDetailForm : Form
{
    /// <summary>Preview cap for a single image.</summary>
    private const int PreviewBytes = 10 * 1024 * 1024;

    /// <summary>
    /// Stays null when the designer constructor is used; the entry points check for null before any
    /// client call.
    /// </summary>
    private readonly FeedbackUi _ui;
    private readonly string _id = string.Empty;
    /// <summary>
    /// Id of the column the suggestion sat in at the last load; the move button is enabled only for
    /// a different column.
    /// </summary>
    private string _columnId = string.Empty;
    /// <summary>
    /// Bold font for author names, built on first use from the thread font, reused across reloads
    /// and disposed together with the form.
    /// </summary>
    private Font? _bold;

    /// <summary>For visual designer.</summary>
    public SuggestionDetailForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// Chains to the designer constructor so the controls exist before Prepare runs and before the
    /// texts below are set.
    /// </summary>
    internal SuggestionDetailForm(FeedbackUi ui, string id) : this()
    {
        _ui = ui;
        _id = id;
        ui.Prepare(this);
        Text = ui.Texts.One;
        lblSuggestion.Text = ui.Texts.Your;
        Disposed += (_, _) => _bold?.Dispose();
    }

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (_ui is null)
        {
            return;
        }

        try
        {
            var config = await _ui.Client.GetConfigAsync();
            attachments.MaxImages = config.FilesPerPost;
            attachments.MaxBytes = config.FileBytes;
            attachments.AcceptFiles = config.AcceptsFiles;
            txtReply.MaxLength = config.MaxTextLength;
        }
        catch (FeedbackException)
        {
            // The designer defaults stay in effect.
        }

        // Columns must be loaded before the detail, because ShowColumn looks up the current status
        // among the dropdown items and hides the move controls if it finds none.
        await LoadColumnsAsync();
        await LoadDetailAsync();
    }

    private async Task LoadColumnsAsync()
    {
        IReadOnlyList<FeedbackStatus> columns;
        try
        {
            columns = await _ui.Client.GetColumnsAsync();
            // The user may have closed the form while the request was running.
            if (IsDisposed)
            {
                return;
            }
        }
        catch (FeedbackException error) when (error.StatusCode != HttpStatusCode.NotFound)
        {
            // Other failures are logged and the dropdown stays empty, so ShowColumn later hides
            // the move controls.
            _ui.LogError(_ui.Texts.Caption + ": Spalten laden", error);
            return;
        }
        catch (FeedbackException)
        {
            // 404: server without columns – the dropdown just stays hidden.
            return;
        }

        cboColumn.Items.Clear();
        foreach (FeedbackStatus column in columns)
        {
            // ColumnItem supplies the display text, so the dropdown shows the column name and a
            // check mark for done columns.
            cboColumn.Items.Add(new ColumnItem(column));
        }
    }

    /// <summary>The current column stays selectable, but it is no target of a move.</summary>
    private void ShowColumn(FeedbackStatus status)
    {
        _columnId = status.Id;
        // If the status is missing from the list, for example after a failed column load, current
        // is null and nothing gets selected.
        ColumnItem? current = cboColumn.Items.Cast<ColumnItem>().FirstOrDefault(i => i.Column.Id == status.Id);
        cboColumn.SelectedItem = current;

        bool visible = current is not null;
        // The label sits 4 pixels left of the dropdown; its auto-sized width depends on the
        // localized text.
        lblMove.Left = cboColumn.Left - lblMove.Width - 4;
        lblMove.Visible = cboColumn.Visible = btnMove.Visible = visible;
        // _columnId is set before SelectedItem, so a raised change event already compares with the
        // new column; this reset covers the case where no event fires.
        btnMove.Enabled = false;
    }

    private async Task LoadDetailAsync()
    {
        if (_ui is null)
        {
            return;
        }

        // The wait cursor is reset in finally only while the form still exists.
        UseWaitCursor = true;
        try
        {
            var detail = await _ui.Client.GetAsync(_id);
            if (IsDisposed)
            {
                return;
            }

            ShowDetail(detail);
            // Thumbnails load after the text is shown, so the thread is readable while images
            // download.
            await LoadImagesAsync(detail);
        }
        catch (FeedbackException error)
        {
            if (!IsDisposed)
            {
                // A load failure is shown in the meta line rather than in a dialog.
                lblMeta.Text = _ui.Texts.LoadFailed + error.Message;
            }
        }
        finally
        {
            if (!IsDisposed)
            {
                UseWaitCursor = false;
            }
        }
    }

    private void ShowDetail(FeedbackDetail detail)
    {
        Text = _ui.Texts.One + " vom " + detail.CreatedUtc.ToLocalTime().ToString("g");
        lblStatus.Text = detail.Status.Name + (detail.Status.Done ? " ✓" : string.Empty);
        lblStatus.BackColor = SuggestionListForm.ColorOf(detail.Status.Color);
        ShowColumn(detail.Status);
        // Must run after ShowColumn, because for a foreign suggestion it hides the move controls
        // that ShowColumn may have shown.
        ShowReadOnly(!detail.Mine);

        // The status label auto-sizes to its name, so the meta line is moved 12 pixels to its
        // right and shrunk to keep a 20-pixel right margin.
        lblMeta.Left = lblStatus.Right + 12;
        lblMeta.Width = ClientSize.Width - lblMeta.Left - 20;
        // Parts are appended only when they apply: the submitter only for foreign suggestions, the
        // version only if non-empty, the done date only when DoneUtc is set.
        lblMeta.Text = L.T("Eingereicht am {0:g}", detail.CreatedUtc.ToLocalTime())
            + (detail.Mine ? string.Empty : L.T(" von {0}", Submitter(detail)))
            + (detail.Version.Length > 0 ? L.T(" mit Version {0}", detail.Version) : string.Empty)
            + (detail.DoneUtc is { } done ? $" · erledigt am {done.ToLocalTime():d}" : string.Empty);

        // CRLF is first reduced to LF so that the second replace does not produce doubled carriage
        // returns.
        txtSuggestion.Text = detail.Text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

        _bold ??= new Font(rtbThread.Font, FontStyle.Bold);
        rtbThread.Clear();
        // Placeholder for an empty thread; the loop below then adds nothing.
        if (detail.Comments.Length == 0)
        {
            rtbThread.SelectionColor = SystemColors.GrayText;
            rtbThread.AppendText(L.T("Noch keine Antworten. Sobald es eine gibt, sehen Sie sie hier."));
        }

        foreach (FeedbackComment comment in detail.Comments)
        {
            // A blank line separates comments, but none goes before the first one.
            if (rtbThread.TextLength > 0)
            {
                rtbThread.AppendText(Environment.NewLine + Environment.NewLine);
            }

            // Selection font and color are set before each AppendText, so the appended text takes
            // that formatting.
            rtbThread.SelectionFont = _bold;
            rtbThread.SelectionColor = comment.FromTeam ? SystemColors.HotTrack : SystemColors.WindowText;
            // Team comments show the team author, own comments show the localized "you", foreign
            // ones the submitter.
            rtbThread.AppendText(comment.FromTeam ? comment.Author : detail.Mine ? L.T("Sie") : Submitter(detail));
            rtbThread.SelectionFont = rtbThread.Font;
            rtbThread.SelectionColor = SystemColors.GrayText;
            rtbThread.AppendText("  " + comment.CreatedUtc.ToLocalTime().ToString("g")
                + (comment.Images.Length + comment.Files.Length > 0 ? L.T(" · {0} Anhang/Anhänge", comment.Images.Length + comment.Files.Length) : string.Empty)
                + Environment.NewLine);
            rtbThread.SelectionColor = SystemColors.WindowText;
            rtbThread.AppendText(comment.Text.Replace("\r\n", "\n"));
        }

        // Moves the caret to the end so the newest comment is in view.
        rtbThread.SelectionStart = rtbThread.TextLength;
        rtbThread.ScrollToCaret();
    }

    private static string Submitter(FeedbackDetail detail)
        => detail.Name.Length > 0 ? detail.Name : detail.Email.Length > 0 ? detail.Email : "?";

    /// <summary>The requester may reply and move only on their own suggestions.</summary>
    private void ShowReadOnly(bool readOnly)
    {
        lblSuggestion.Text = readOnly ? _ui.Texts.One : _ui.Texts.Your;
        // Read-only suggestions disable the reply box, which in turn keeps the send button
        // disabled in txtReply_TextChanged.
        lblReply.Enabled = txtReply.Enabled = attachments.Enabled = !readOnly;
        if (readOnly)
        {
            lblMove.Visible = cboColumn.Visible = btnMove.Visible = false;
            btnSend.Enabled = false;
        }
    }

    // ---------- images ----------

    private async Task LoadImagesAsync(FeedbackDetail detail)
    {
        // List items go first so that no item points at a thumbnail index that is about to vanish.
        lvImages.Items.Clear();
        foreach (Image image in imlThumbs.Images)
        {
            image.Dispose();
        }

        imlThumbs.Images.Clear();

        // The suggestion's own attachments come first, labeled with the suggestion text; comment
        // attachments follow in thread order, labeled with author and local date.
        var images = detail.Attachments.Select(i => (Info: i, Label: _ui.Texts.One))
            .Concat(detail.Comments.SelectMany(c => c.Attachments.Select(i => (Info: i, Label: (c.FromTeam ? c.Author : detail.Mine ? L.T("Sie") : Submitter(detail)) + " " + c.CreatedUtc.ToLocalTime().ToString("d")))))
            .ToList();
        lblImages.Text = images.Count == 0 ? L.T("Anhänge: keine") : L.T("Anhänge (Doppelklick öffnet bzw. speichert):");

        foreach ((FeedbackImageInfo info, string label) in images)
        {
            byte[]? data = null;
            // Only images up to PreviewBytes (10 MiB) are fetched here; files and larger images
            // get no data and are downloaded when activated.
            if (info.IsImage && info.Size <= PreviewBytes)
            {
                try
                {
                    data = await _ui.Client.GetImageAsync(detail.Id, info.Id);
                }
                catch (FeedbackException error)
                {
                    // One missing thumbnail must not hide the rest of the thread.
                    _ui.LogError(_ui.Texts.Caption + ": Bild laden", error);
                }

                if (IsDisposed)
                {
                    return;
                }
            }

            using Image? image = data is null ? null : ImageTools.Load(data);
            // Files without data get a file-type thumbnail; images without data still go to
            // Thumbnail with a null image. The decoded full-size image is disposed by the using
            // after the thumbnail is made.
            imlThumbs.Images.Add(image is null && !info.IsImage
                ? ImageTools.FileThumbnail(info.FileName, imlThumbs.ImageSize)
                : ImageTools.Thumbnail(image, imlThumbs.ImageSize));
            // Count - 1 links the item to the thumbnail just added; images are captioned with
            // their label, files with their name.
            lvImages.Items.Add(new ListViewItem(info.IsImage ? label : info.FileName, imlThumbs.Images.Count - 1)
            {
                Tag = new LoadedImage(detail.Id, info, data),
                ToolTipText = $"{info.FileName} ({FeedbackAttachments.SizeText(info.Size)}) · {label}",
            });
        }
    }

    private async void lvImages_ItemActivate(object? sender, EventArgs e)
    {
        if (_ui is null || lvImages.SelectedItems.Count == 0 || lvImages.SelectedItems[0].Tag is not LoadedImage loaded)
        {
            return;
        }

        // Only preloaded images open in the viewer; files, oversized images and failed previews go
        // to the save dialog and download.
        byte[]? data = loaded.Data;
        if (data is not null && loaded.Info.IsImage)
        {
            ImageViewerForm.Show(this, loaded.Info.FileName, data);
            return;
        }

        saveFileDialog.FileName = loaded.Info.FileName;
        string extension = Path.GetExtension(loaded.Info.FileName);
        // Example: for "report.pdf" the extension ".pdf" yields a "PDF" filter for *.pdf followed
        // by the all-files filter.
        saveFileDialog.Filter = extension.Length > 0
            ? L.T("{0}-Datei (*{1})|*{1}|Alle Dateien (*.*)|*.*", extension.TrimStart('.').ToUpperInvariant(), extension)
            : L.T("Alle Dateien (*.*)|*.*");
        if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        string path = saveFileDialog.FileName;
        UseWaitCursor = true;
        try
        {
            using FileStream target = File.Create(path);
            // The using declaration closes the file when the try block exits, before the catch
            // runs, so TryDelete can remove it.
            await _ui.Client.DownloadAsync(loaded.SuggestionId, loaded.Info.Id, target);
        }
        catch (Exception error) when (error is FeedbackException or IOException or UnauthorizedAccessException)
        {
            // A half-written file has no value and must not block a retry.
            if (error is FeedbackException)
            {
                // Only a failed download deletes; on an IO error the file may never have been
                // created.
                TryDelete(path);
            }

            if (!IsDisposed)
            {
                MessageBox.Show(this, L.T("Der Anhang konnte nicht gespeichert werden: ") + error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        finally
        {
            if (!IsDisposed)
            {
                UseWaitCursor = false;
            }
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A leftover half-written file is harmless.
        }
    }

    private sealed record ColumnItem(FeedbackStatus Column)
    {
        /// <summary>
        /// Supplies the dropdown text for the column.
        /// </summary>
        public override string ToString() => Column.Name + (Column.Done ? " ✓" : string.Empty);
    }

    /// <summary>A loaded item keeps id and data together, so double click cannot mix them up.</summary>
    private sealed record LoadedImage(string SuggestionId, FeedbackImageInfo Info, byte[]? Data);

    private async void btnMove_Click(object? sender, EventArgs e)
    {
        if (_ui is null || cboColumn.SelectedItem is not ColumnItem target)
        {
            return;
        }

        // A non-null message blocks moves just like sends.
        if (_ui.Options.SendingDisabledMessage is { } blocked)
        {
            MessageBox.Show(this, blocked, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        btnMove.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // On success the reload calls ShowColumn, which disables the button again for the new
            // current column.
            await _ui.Client.MoveAsync(_id, target.Column.Id);
            await LoadDetailAsync();
        }
        catch (FeedbackException error)
        {
            if (!IsDisposed)
            {
                MessageBox.Show(this, L.T("Das Verschieben ist fehlgeschlagen: ") + error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Recomputes the button state for the still-selected column after the failure.
                cboColumn_SelectedIndexChanged(cboColumn, EventArgs.Empty);
            }
        }
        finally
        {
            if (!IsDisposed)
            {
                UseWaitCursor = false;
            }
        }
    }

    private void cboColumn_SelectedIndexChanged(object? sender, EventArgs e)
        => btnMove.Enabled = cboColumn.SelectedItem is ColumnItem item && item.Column.Id != _columnId;

    private void txtReply_TextChanged(object? sender, EventArgs e)
        => btnSend.Enabled = txtReply.Enabled && txtReply.Text.Trim().Length > 0;

    private void txtReply_KeyDown(object? sender, KeyEventArgs e)
    {
        // Image-only clipboard: paste the image instead of swallowing Strg+V.
        if (e.KeyData == (Keys.Control | Keys.V) && !Clipboard.ContainsText() && attachments.PasteFromClipboard())
        {
            // Stops the text box from also handling the key once the image was pasted.
            e.SuppressKeyPress = true;
        }
    }

    private async void btnSend_Click(object? sender, EventArgs e)
    {
        if (_ui is null)
        {
            return;
        }

        if (_ui.Options.SendingDisabledMessage is { } blocked)
        {
            // The detail form is already open – only the new send is refused.
            MessageBox.Show(this, blocked, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        btnSend.Enabled = false;
        UseWaitCursor = true;
        try
        {
            // The trimmed text is sent with the options' default name and the attachments
            // collected in the control.
            await _ui.Client.CommentAsync(_id, _ui.Options.DefaultName, txtReply.Text.Trim(), attachments.Attachments);
            // Cleared only after success, so a failed send keeps the text and images for a retry.
            txtReply.Clear();
            attachments.Clear();
            await LoadDetailAsync();
        }
        catch (FeedbackException error)
        {
            if (!IsDisposed)
            {
                MessageBox.Show(this, L.T("Der Kommentar konnte nicht gesendet werden: ") + error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        finally
        {
            if (!IsDisposed)
            {
                UseWaitCursor = false;
                // After success the box is empty and the button stays off; after a failure the
                // kept text re-enables it.
                btnSend.Enabled = txtReply.Text.Trim().Length > 0;
            }
        }
    }
}
