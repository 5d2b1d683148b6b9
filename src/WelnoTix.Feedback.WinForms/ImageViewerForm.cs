using System.ComponentModel;

namespace WelnoTix.Feedback.WinForms;

/// <summary>Zeigt ein Bild in einem eigenen Fenster, auf die Fenstergröße eingepasst.</summary>
public class ImageViewerForm : Form
{
    private IContainer? components;
    private PictureBox picture = null!;

    public ImageViewerForm()
    {
        InitializeComponent();
        Localizer.Apply(this);
    }

    /// <summary>Öffnet das Bild neben <paramref name="owner"/>; Daten, die kein Bild sind, öffnen nichts.</summary>
    public static void Show(IWin32Window owner, string fileName, byte[] data)
    {
        var image = ImageTools.Load(data);
        if (image is null) return;
        var form = new ImageViewerForm { Text = fileName };
        form.picture.Image = image;
        // At most four fifths of the screen, never larger than the image itself.
        var screen = Screen.FromPoint(Cursor.Position).WorkingArea;
        form.ClientSize = new Size(Math.Min(image.Width, screen.Width * 4 / 5), Math.Min(image.Height, screen.Height * 4 / 5));
        form.FormClosed += (_, _) => { image.Dispose(); form.Dispose(); };
        form.Show((owner as Control)?.FindForm() ?? owner);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        picture = new PictureBox();
        ((ISupportInitialize)picture).BeginInit();
        SuspendLayout();
        // picture
        picture.BackColor = SystemColors.ControlDark;
        picture.Dock = DockStyle.Fill;
        picture.Name = "picture";
        picture.SizeMode = PictureBoxSizeMode.Zoom;
        picture.TabIndex = 0;
        picture.TabStop = false;
        // ImageViewerForm
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(640, 480);
        Controls.Add(picture);
        KeyPreview = true;
        MinimizeBox = false;
        MinimumSize = new Size(200, 150);
        Name = "ImageViewerForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Bild";
        ((ISupportInitialize)picture).EndInit();
        ResumeLayout(false);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape closes the viewer, as in the other dialogs.
        if (e.KeyCode == Keys.Escape) Close();
        base.OnKeyDown(e);
    }
}
