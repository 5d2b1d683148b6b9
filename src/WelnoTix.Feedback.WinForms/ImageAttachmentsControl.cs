using System.ComponentModel;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.Feedback.WinForms;

/// <summary>
/// Liste der Anhänge des Feedbacks: Dateien, die Zwischenablage oder ein Bildschirmfoto.
/// Enthält eine Vorschau (verkleinerte Darstellung), die per Doppelklick die Vollbildansicht
/// öffnet. Für das Bildschirmfoto wird der eigene Dialog vom Bildschirm geschoben, damit er
/// nicht im Bild ist; aufgenommen wird das <see cref="CaptureWindow">Capture-Fenster</see>.
/// </summary>
public partial class ImageAttachmentsControl : UserControl
{
    private readonly List<FeedbackAttachment> _attachments = [];
    private int _screenshots;

    public ImageAttachmentsControl()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>
    /// Höchstzahl der Anhänge.
    /// </summary>
    [DefaultValue(5)]
    public int MaxImages { get; set; } = 5;

    /// <summary>Größenlimit einer einzelnen Datei in Bytes.</summary>
    [DefaultValue(5 * 1024 * 1024)]
    public int MaxBytes { get; set; } = 5 * 1024 * 1024;

    /// <summary>
    /// Nimmt per Schaltfläche und Drag&amp;Drop beliebige Dateien an, nicht nur
    /// Bilder. Bilder werden aus der Zwischenablage und als Bildschirmfoto in
    /// jedem Fall angenommen.
    /// </summary>
    [DefaultValue(false)]
    public bool AcceptFiles { get; set; }

    /// <summary>
    /// Fenster, das für das Bildschirmfoto aufgenommen wird
    /// (ohne Angabe das Besitzerfenster des umschließenden Dialogs).
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Form? CaptureWindow { get; set; }

    /// <summary>Angehängte Dateien.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<FeedbackAttachment> Attachments => _attachments;

    /// <summary>Tritt bei jeder Änderung der Anhänge ein.</summary>
    public event EventHandler? AttachmentsChanged;

    /// <summary>Entfernt alle Anhänge.</summary>
    public void Clear()
    {
        _attachments.Clear();
        lvImages.Items.Clear();
        DisposeThumbs();
        OnChanged();
    }

    /// <summary>
    /// Fügt das Bild oder die kopierten Dateien aus der Zwischenablage ein
    /// (auch für <c>Strg+V</c> in den eigenen Eingabefeldern gedacht).
    /// </summary>
    public bool PasteFromClipboard()
    {
        // A file list on the clipboard takes precedence over an image.
        if (Clipboard.ContainsFileDropList())
        {
            var files = Clipboard.GetFileDropList().Cast<string>()
                .Where(f => AcceptFiles ? File.Exists(f) : ImageTools.IsImageFile(f))
                .ToList();

            // Returning false lets the paste button show its message.
            if (files.Count == 0) return false;

            AddFiles(files);
            return true;
        }

        if (!Clipboard.ContainsImage() || Clipboard.GetImage() is not { } image)
            return false;

        using (image)
        {
            Add(ImageTools.FromImage(image,
                $"bildschirmfoto-{DateTime.Now:yyyyMMdd-HHmmss}", MaxBytes));
        }

        return true;
    }

    private void AddFiles(IEnumerable<string> paths)
    {
        var errors = new List<string>();

        foreach (var path in paths)
        {
            // Non-image files go through FromAnyFile only when AcceptFiles is set; every other
            // path goes through FromFile with the size limit.
            var (attachment, error) = !ImageTools.IsImageFile(path) && AcceptFiles ? ImageTools.FromAnyFile(path, MaxBytes) : ImageTools.FromFile(path, MaxBytes);
            // An image-named file that FromFile rejects is retried as a plain file when
            // AcceptFiles is set, so it can still be attached without a preview.
            if (attachment is null && AcceptFiles && ImageTools.IsImageFile(path))
                (attachment, error) = ImageTools.FromAnyFile(path, MaxBytes);

            if (attachment is not null)
            {
                // Add returns false once the limit is reached and has already shown its own
                // message, so the loop stops instead of showing it again for every remaining file.
                if (!Add(attachment)) break;
            }
            else
            {
                errors.Add(error!);
            }
        }

        // All load errors are collected into a single message box.
        if (errors.Count > 0)
            MessageBox.Show(this, string.Join(Environment.NewLine, errors), L.T("Anhänge"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private bool Add(FeedbackAttachment attachment)
    {
        // The limit counts attachments from every source together.
        if (_attachments.Count >= MaxImages)
        {
            MessageBox.Show(this,
                L.T("Höchstens {0} Anhänge auf einmal.", MaxImages),
                L.T("Anhänge"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        _attachments.Add(attachment);

        // The decoded image is only needed to draw the thumbnail; non-images get a file-type icon
        // instead.
        using (var image = attachment.IsImage ? ImageTools.Load(attachment.Data) : null)
        {
            var thumb = image is null
                ? ImageTools.FileThumbnail(attachment.FileName, imlThumbs.ImageSize)
                : ImageTools.Thumbnail(image, imlThumbs.ImageSize);
            imlThumbs.Images.Add(thumb);
        }

        // Each Add appends exactly one thumbnail, so the newest entry in the image list is this
        // item's image.
        var item = new ListViewItem(attachment.FileName, imlThumbs.Images.Count - 1)
        {
            Tag = attachment,
            ToolTipText = $"{attachment.FileName} ({FeedbackAttachments.SizeText(attachment.Data.Length)})"
        };
        lvImages.Items.Add(item);
        OnChanged();
        return true;
    }

    private void OnChanged()
    {
        btnRemove.Enabled = lvImages.SelectedItems.Count > 0;
        AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void RemoveSelected()
    {
        // The selection is copied first because removing items changes SelectedItems while it is
        // being enumerated.
        foreach (ListViewItem item in lvImages.SelectedItems.Cast<ListViewItem>().ToList())
        {
            _attachments.Remove((FeedbackAttachment)item.Tag!);
            lvImages.Items.Remove(item);
        }
        OnChanged();
    }

    private void DisposeThumbs()
    {
        foreach (var thumb in imlThumbs.Images.Cast<Image>())
            thumb.Dispose();
        imlThumbs.Images.Clear();
    }

    // --- Ereignisbehandler --------------------------------------------------

    private void btnAdd_Click(object sender, EventArgs e)
    {
        // FilterIndex is 1-based: 1 is the image filter, 2 is "all files".
        openFileDialog.FilterIndex = AcceptFiles ? 2 : 1;
        if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            AddFiles(openFileDialog.FileNames);
    }

    private void btnPaste_Click(object sender, EventArgs e)
    {
        if (!PasteFromClipboard())
            MessageBox.Show(this, L.T("In der Zwischenablage ist kein Bild."),
                L.T("Bilder"), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private async void btnScreenshot_Click(object sender, EventArgs e)
    {
        var dialog = FindForm();
        // Without CaptureWindow, the owner of the hosting dialog is captured.
        var window = CaptureWindow ?? dialog?.Owner;

        // Hiding a modal dialog would end its ShowDialog; it is moved off the screen instead.
        var location = dialog?.Location ?? Point.Empty;
        if (dialog is not null)
            dialog.Location = new Point(-32000, -32000);
        try
        {
            await Task.Delay(400); // Fenster sicher aus dem Bild entfernen

            using var screenshot = ImageTools.Capture(window);
            // The counter keeps names apart when shots fall within the same second: the third
            // screenshot gets the suffix "-3", the first none.
            _screenshots++;
            Add(ImageTools.FromImage(screenshot,
                $"bildschirmfoto-{DateTime.Now:yyyyMMdd-HHmmss}"
                + (_screenshots > 1 ? "-" + _screenshots : ""), MaxBytes));
        }
        finally
        {
            // The dialog may have been closed during the delay, so it is put back only if it
            // still exists; finally restores it even when the capture throws.
            if (dialog is not null && !dialog.IsDisposed)
            {
                dialog.Location = location;
                dialog.Activate();
            }
        }
    }

    private void btnRemove_Click(object sender, EventArgs e) => RemoveSelected();

    private void lvImages_SelectedIndexChanged(object sender, EventArgs e)
        => btnRemove.Enabled = lvImages.SelectedItems.Count > 0;

    private void lvImages_ItemActivate(object sender, EventArgs e)
    {
        // Only images open the viewer; for other files activation does nothing.
        if (lvImages.SelectedItems.Count > 0
            && lvImages.SelectedItems[0].Tag is FeedbackAttachment { IsImage: true } attachment)
            ImageViewerForm.Show(this, attachment.FileName, attachment.Data);
    }

    private void lvImages_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            RemoveSelected();
            e.Handled = true;
        }
        else if (e.KeyData == (Keys.Control | Keys.V))
        {
            PasteFromClipboard();
            e.Handled = true;
        }
    }

    private void lvImages_DragEnter(object sender, DragEventArgs e)
        => e.Effect = e.Data?.GetDataPresent(DataFormats.FileDrop) == true
            ? DragDropEffects.Copy : DragDropEffects.None;

    private void lvImages_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data?.GetData(DataFormats.FileDrop) is string[] paths)
            AddFiles(paths);
    }
}
