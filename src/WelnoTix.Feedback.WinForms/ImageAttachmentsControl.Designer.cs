namespace WelnoTix.Feedback.WinForms;

partial class ImageAttachmentsControl
{
    private System.ComponentModel.IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lvImages = new ListView();
        imlThumbs = new ImageList(components);
        btnAdd = new Button();
        btnPaste = new Button();
        btnScreenshot = new Button();
        btnRemove = new Button();
        openFileDialog = new OpenFileDialog();
        toolTip = new ToolTip(components);
        SuspendLayout();
        // 
        // lvImages
        // 
        lvImages.AllowDrop = true;
        lvImages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lvImages.HideSelection = false;
        lvImages.LargeImageList = imlThumbs;
        lvImages.Location = new Point(0, 0);
        lvImages.Name = "lvImages";
        lvImages.ShowItemToolTips = true;
        lvImages.Size = new Size(404, 124);
        lvImages.TabIndex = 0;
        lvImages.UseCompatibleStateImageBehavior = false;
        lvImages.SelectedIndexChanged += lvImages_SelectedIndexChanged;
        lvImages.ItemActivate += lvImages_ItemActivate;
        lvImages.DragDrop += lvImages_DragDrop;
        lvImages.DragEnter += lvImages_DragEnter;
        lvImages.KeyDown += lvImages_KeyDown;
        // 
        // imlThumbs
        // 
        imlThumbs.ColorDepth = ColorDepth.Depth32Bit;
        imlThumbs.ImageSize = new Size(96, 72);
        imlThumbs.TransparentColor = Color.Transparent;
        // 
        // btnAdd
        // 
        btnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnAdd.Location = new Point(412, 0);
        btnAdd.Name = "btnAdd";
        btnAdd.Size = new Size(108, 27);
        btnAdd.TabIndex = 1;
        btnAdd.Text = "&Hinzufügen…";
        toolTip.SetToolTip(btnAdd, "Bilder oder andere Dateien auswählen (auch per Drag & Drop in die Liste)");
        btnAdd.UseVisualStyleBackColor = true;
        btnAdd.Click += btnAdd_Click;
        // 
        // btnPaste
        // 
        btnPaste.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnPaste.Location = new Point(412, 32);
        btnPaste.Name = "btnPaste";
        btnPaste.Size = new Size(108, 27);
        btnPaste.TabIndex = 2;
        btnPaste.Text = "E&infügen";
        toolTip.SetToolTip(btnPaste, "Bild aus der Zwischenablage einfügen (auch Strg+V im Textfeld)");
        btnPaste.UseVisualStyleBackColor = true;
        btnPaste.Click += btnPaste_Click;
        // 
        // btnScreenshot
        // 
        btnScreenshot.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnScreenshot.Location = new Point(412, 64);
        btnScreenshot.Name = "btnScreenshot";
        btnScreenshot.Size = new Size(108, 27);
        btnScreenshot.TabIndex = 3;
        btnScreenshot.Text = "&Bildschirmfoto";
        toolTip.SetToolTip(btnScreenshot, "Bildschirmfoto des Programmfensters aufnehmen");
        btnScreenshot.UseVisualStyleBackColor = true;
        btnScreenshot.Click += btnScreenshot_Click;
        // 
        // btnRemove
        // 
        btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnRemove.Enabled = false;
        btnRemove.Location = new Point(412, 97);
        btnRemove.Name = "btnRemove";
        btnRemove.Size = new Size(108, 27);
        btnRemove.TabIndex = 4;
        btnRemove.Text = "Ent&fernen";
        btnRemove.UseVisualStyleBackColor = true;
        btnRemove.Click += btnRemove_Click;
        toolTip.SetToolTip(btnRemove, "Gewählte Dateien entfernen (Entf)");
        // 
        // openFileDialog
        // 
        openFileDialog.Filter = "Bilder (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp|Alle Dateien (*.*)|*.*";
        openFileDialog.Multiselect = true;
        openFileDialog.Title = "Anhänge hinzufügen";
        // 
        // ImageAttachmentsControl
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(lvImages);
        Controls.Add(btnAdd);
        Controls.Add(btnPaste);
        Controls.Add(btnScreenshot);
        Controls.Add(btnRemove);
        Name = "ImageAttachmentsControl";
        Size = new Size(520, 124);
        ResumeLayout(false);
    }

    private ListView lvImages = null!;
    private ImageList imlThumbs = null!;
    private Button btnAdd = null!;
    private Button btnPaste = null!;
    private Button btnScreenshot = null!;
    private Button btnRemove = null!;
    private OpenFileDialog openFileDialog = null!;
    private ToolTip toolTip = null!;
}
