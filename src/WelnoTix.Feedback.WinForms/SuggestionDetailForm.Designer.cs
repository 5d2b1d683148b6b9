namespace WelnoTix.Feedback.WinForms;

partial class SuggestionDetailForm
{
    private System.ComponentModel.IContainer components = null!;
    private System.Windows.Forms.Label lblStatus = null!;
    private System.Windows.Forms.Label lblMeta = null!;
    private System.Windows.Forms.Label lblSuggestion = null!;
    private System.Windows.Forms.TextBox txtSuggestion = null!;
    private System.Windows.Forms.Label lblMove = null!;
    private System.Windows.Forms.ComboBox cboColumn = null!;
    private System.Windows.Forms.Button btnMove = null!;
    private System.Windows.Forms.Label lblThread = null!;
    private System.Windows.Forms.RichTextBox rtbThread = null!;
    private System.Windows.Forms.Label lblImages = null!;
    private System.Windows.Forms.ListView lvImages = null!;
    private System.Windows.Forms.ImageList imlThumbs = null!;
    private System.Windows.Forms.Label lblReply = null!;
    private System.Windows.Forms.TextBox txtReply = null!;
    private ImageAttachmentsControl attachments = null!;
    private System.Windows.Forms.Button btnSend = null!;
    private System.Windows.Forms.Button btnClose = null!;
    private System.Windows.Forms.SaveFileDialog saveFileDialog = null!;
    private System.Windows.Forms.ToolTip toolTip = null!;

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
        toolTip = new System.Windows.Forms.ToolTip(components);
        lblStatus = new System.Windows.Forms.Label();
        lblMeta = new System.Windows.Forms.Label();
        lblSuggestion = new System.Windows.Forms.Label();
        txtSuggestion = new System.Windows.Forms.TextBox();
        lblMove = new System.Windows.Forms.Label();
        cboColumn = new System.Windows.Forms.ComboBox();
        btnMove = new System.Windows.Forms.Button();
        lblThread = new System.Windows.Forms.Label();
        rtbThread = new System.Windows.Forms.RichTextBox();
        lblImages = new System.Windows.Forms.Label();
        lvImages = new System.Windows.Forms.ListView();
        imlThumbs = new System.Windows.Forms.ImageList(components);
        lblReply = new System.Windows.Forms.Label();
        txtReply = new System.Windows.Forms.TextBox();
        attachments = new ImageAttachmentsControl();
        btnSend = new System.Windows.Forms.Button();
        btnClose = new System.Windows.Forms.Button();
        saveFileDialog = new System.Windows.Forms.SaveFileDialog();
        SuspendLayout();
        //
        // lblStatus
        //
        lblStatus.AutoSize = true;
        lblStatus.BackColor = System.Drawing.Color.Gray;
        lblStatus.ForeColor = System.Drawing.Color.White;
        lblStatus.Location = new System.Drawing.Point(20, 14);
        lblStatus.Name = "lblStatus";
        lblStatus.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
        lblStatus.Size = new System.Drawing.Size(66, 19);
        lblStatus.TabIndex = 0;
        lblStatus.Text = "Status";
        lblStatus.UseMnemonic = false;
        //
        // lblMeta
        //
        lblMeta.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lblMeta.AutoEllipsis = true;
        lblMeta.ForeColor = System.Drawing.SystemColors.GrayText;
        lblMeta.Location = new System.Drawing.Point(180, 16);
        lblMeta.Name = "lblMeta";
        lblMeta.Size = new System.Drawing.Size(520, 18);
        lblMeta.TabIndex = 1;
        lblMeta.Text = "Wird geladen …";
        lblMeta.UseMnemonic = false;
        //
        // lblSuggestion
        //
        lblSuggestion.AutoSize = true;
        lblSuggestion.Location = new System.Drawing.Point(20, 44);
        lblSuggestion.Name = "lblSuggestion";
        lblSuggestion.Size = new System.Drawing.Size(86, 15);
        lblSuggestion.TabIndex = 2;
        lblSuggestion.Text = "Ihr Vorschlag:";
        //
        // txtSuggestion
        //
        txtSuggestion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtSuggestion.BackColor = System.Drawing.SystemColors.Window;
        txtSuggestion.Location = new System.Drawing.Point(20, 62);
        txtSuggestion.Multiline = true;
        txtSuggestion.Name = "txtSuggestion";
        txtSuggestion.ReadOnly = true;
        txtSuggestion.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        txtSuggestion.Size = new System.Drawing.Size(680, 70);
        txtSuggestion.TabIndex = 3;
        toolTip.SetToolTip(txtSuggestion, "Text des Vorschlags");
        //
        // lblMove
        //
        lblMove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        lblMove.AutoSize = true;
        lblMove.Location = new System.Drawing.Point(355, 40);
        lblMove.Name = "lblMove";
        lblMove.Size = new System.Drawing.Size(107, 15);
        lblMove.TabIndex = 13;
        lblMove.Text = "Verschieben &nach:";
        lblMove.Visible = false;
        //
        // cboColumn
        //
        cboColumn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        cboColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        cboColumn.FormattingEnabled = true;
        cboColumn.Location = new System.Drawing.Point(466, 36);
        cboColumn.Name = "cboColumn";
        cboColumn.Size = new System.Drawing.Size(140, 23);
        cboColumn.TabIndex = 14;
        cboColumn.Visible = false;
        cboColumn.SelectedIndexChanged += cboColumn_SelectedIndexChanged;
        toolTip.SetToolTip(cboColumn, "Spalte, in die der Vorschlag verschoben wird");
        //
        // btnMove
        //
        btnMove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        btnMove.Enabled = false;
        btnMove.Location = new System.Drawing.Point(612, 35);
        btnMove.Name = "btnMove";
        btnMove.Size = new System.Drawing.Size(88, 25);
        btnMove.TabIndex = 15;
        btnMove.Text = "&Verschieben";
        btnMove.UseVisualStyleBackColor = true;
        btnMove.Visible = false;
        btnMove.Click += btnMove_Click;
        toolTip.SetToolTip(btnMove, "Vorschlag in die gewählte Spalte verschieben");
        //
        // lblThread
        //
        lblThread.AutoSize = true;
        lblThread.Location = new System.Drawing.Point(20, 142);
        lblThread.Name = "lblThread";
        lblThread.Size = new System.Drawing.Size(49, 15);
        lblThread.TabIndex = 4;
        lblThread.Text = "Verlauf:";
        //
        // rtbThread
        //
        rtbThread.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        rtbThread.BackColor = System.Drawing.SystemColors.Window;
        rtbThread.Location = new System.Drawing.Point(20, 160);
        rtbThread.Name = "rtbThread";
        rtbThread.ReadOnly = true;
        rtbThread.Size = new System.Drawing.Size(680, 160);
        rtbThread.TabIndex = 5;
        rtbThread.Text = "";
        toolTip.SetToolTip(rtbThread, "Bisherige Nachrichten zu diesem Vorschlag");
        //
        // lblImages
        //
        lblImages.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        lblImages.AutoSize = true;
        lblImages.Location = new System.Drawing.Point(20, 328);
        lblImages.Name = "lblImages";
        lblImages.Size = new System.Drawing.Size(262, 15);
        lblImages.TabIndex = 6;
        lblImages.Text = "Anhänge (Doppelklick öffnet bzw. speichert):";
        //
        // lvImages
        //
        lvImages.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        lvImages.HideSelection = false;
        lvImages.LargeImageList = imlThumbs;
        lvImages.Location = new System.Drawing.Point(20, 346);
        lvImages.MultiSelect = false;
        lvImages.Name = "lvImages";
        lvImages.ShowItemToolTips = true;
        lvImages.Size = new System.Drawing.Size(680, 96);
        lvImages.TabIndex = 7;
        lvImages.UseCompatibleStateImageBehavior = false;
        lvImages.ItemActivate += lvImages_ItemActivate;
        //
        // saveFileDialog
        //
        saveFileDialog.Title = "Anhang speichern";
        //
        // imlThumbs
        //
        imlThumbs.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
        imlThumbs.ImageSize = new System.Drawing.Size(96, 72);
        imlThumbs.TransparentColor = System.Drawing.Color.Transparent;
        //
        // lblReply
        //
        lblReply.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        lblReply.AutoSize = true;
        lblReply.Location = new System.Drawing.Point(20, 452);
        lblReply.Name = "lblReply";
        lblReply.Size = new System.Drawing.Size(150, 15);
        lblReply.TabIndex = 8;
        lblReply.Text = "&Antwort oder Ergänzung:";
        //
        // txtReply
        //
        txtReply.AcceptsReturn = true;
        txtReply.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        txtReply.Location = new System.Drawing.Point(20, 470);
        txtReply.MaxLength = 10000;
        txtReply.Multiline = true;
        txtReply.Name = "txtReply";
        txtReply.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        txtReply.Size = new System.Drawing.Size(680, 60);
        txtReply.TabIndex = 9;
        txtReply.TextChanged += txtReply_TextChanged;
        txtReply.KeyDown += txtReply_KeyDown;
        toolTip.SetToolTip(txtReply, "Ihre Antwort – Bilder lassen sich mit Strg+V einfügen");
        //
        // attachments
        //
        attachments.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        attachments.Location = new System.Drawing.Point(20, 538);
        attachments.Name = "attachments";
        attachments.Size = new System.Drawing.Size(680, 124);
        attachments.TabIndex = 10;
        //
        // btnSend
        //
        btnSend.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnSend.Enabled = false;
        btnSend.Location = new System.Drawing.Point(516, 672);
        btnSend.Name = "btnSend";
        btnSend.Size = new System.Drawing.Size(88, 27);
        btnSend.TabIndex = 11;
        btnSend.Text = "&Senden";
        btnSend.UseVisualStyleBackColor = true;
        btnSend.Click += btnSend_Click;
        toolTip.SetToolTip(btnSend, "Antwort mit den Anhängen senden");
        //
        // btnClose
        //
        btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(612, 672);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(88, 27);
        btnClose.TabIndex = 12;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        //
        // SuggestionDetailForm
        //
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new System.Drawing.Size(720, 712);
        Controls.Add(lblStatus);
        Controls.Add(lblMeta);
        Controls.Add(lblSuggestion);
        Controls.Add(txtSuggestion);
        Controls.Add(lblMove);
        Controls.Add(cboColumn);
        Controls.Add(btnMove);
        Controls.Add(lblThread);
        Controls.Add(rtbThread);
        Controls.Add(lblImages);
        Controls.Add(lvImages);
        Controls.Add(lblReply);
        Controls.Add(txtReply);
        Controls.Add(attachments);
        Controls.Add(btnSend);
        Controls.Add(btnClose);
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(620, 680);
        Name = "SuggestionDetailForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Vorschlag";
        ResumeLayout(false);
        PerformLayout();
    }
}
