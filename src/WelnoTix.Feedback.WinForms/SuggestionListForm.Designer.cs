namespace WelnoTix.Feedback.WinForms;

partial class SuggestionListForm
{
    private System.ComponentModel.IContainer components = null!;
    private Label lblInfo = null!;
    private CheckBox chkAll = null!;
    private Label lblFilter = null!;
    private ComboBox cboStatus = null!;
    private ListView lvSuggestions = null!;
    private ColumnHeader colText = null!;
    private ColumnHeader colStatus = null!;
    private ColumnHeader colCreated = null!;
    private ColumnHeader colActivity = null!;
    private ColumnHeader colComments = null!;
    private ColumnHeader colFrom = null!;
    private Label lblStatus = null!;
    private Button btnNew = null!;
    private Button btnRefresh = null!;
    private Button btnOpen = null!;
    private Button btnClose = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolTip = new ToolTip(components);
        lblInfo = new Label();
        chkAll = new CheckBox();
        lblFilter = new Label();
        cboStatus = new ComboBox();
        lvSuggestions = new ListView();
        colText = new ColumnHeader();
        colStatus = new ColumnHeader();
        colCreated = new ColumnHeader();
        colActivity = new ColumnHeader();
        colComments = new ColumnHeader();
        colFrom = new ColumnHeader();
        lblStatus = new Label();
        btnNew = new Button();
        btnRefresh = new Button();
        btnOpen = new Button();
        btnClose = new Button();
        SuspendLayout();
        // 
        // lblInfo
        // 
        lblInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblInfo.AutoEllipsis = true;
        lblInfo.Location = new Point(20, 16);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(330, 18);
        lblInfo.TabIndex = 0;
        lblInfo.Text = "Ihre Vorschläge";
        lblInfo.UseMnemonic = false;
        // 
        // chkAll
        // 
        chkAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        chkAll.AutoSize = true;
        chkAll.Location = new Point(364, 14);
        chkAll.Name = "chkAll";
        chkAll.Size = new Size(97, 19);
        chkAll.TabIndex = 7;
        chkAll.Text = "&alle anzeigen";
        chkAll.UseVisualStyleBackColor = true;
        chkAll.Visible = false;
        chkAll.CheckedChanged += chkAll_CheckedChanged;
        toolTip.SetToolTip(chkAll, "Vorschläge aller Benutzer anzeigen, nicht nur Ihre eigenen");
        // 
        // lblFilter
        // 
        lblFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        lblFilter.AutoSize = true;
        lblFilter.Location = new Point(486, 16);
        lblFilter.Name = "lblFilter";
        lblFilter.Size = new Size(42, 15);
        lblFilter.TabIndex = 8;
        lblFilter.Text = "&Status:";
        // 
        // cboStatus
        // 
        cboStatus.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cboStatus.DropDownStyle = ComboBoxStyle.DropDownList;
        cboStatus.FormattingEnabled = true;
        cboStatus.Location = new Point(534, 12);
        cboStatus.Name = "cboStatus";
        cboStatus.Size = new Size(206, 23);
        cboStatus.TabIndex = 9;
        cboStatus.SelectedIndexChanged += cboStatus_SelectedIndexChanged;
        toolTip.SetToolTip(cboStatus, "Vorschläge nach Bearbeitungsstand filtern");
        // 
        // lvSuggestions
        // 
        lvSuggestions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lvSuggestions.Columns.AddRange(new ColumnHeader[] { colText, colStatus, colCreated, colActivity, colComments, colFrom });
        lvSuggestions.FullRowSelect = true;
        lvSuggestions.HideSelection = false;
        lvSuggestions.Location = new Point(20, 42);
        lvSuggestions.MultiSelect = false;
        lvSuggestions.Name = "lvSuggestions";
        lvSuggestions.ShowItemToolTips = true;
        lvSuggestions.Size = new Size(720, 316);
        lvSuggestions.TabIndex = 1;
        lvSuggestions.UseCompatibleStateImageBehavior = false;
        lvSuggestions.View = View.Details;
        lvSuggestions.ItemActivate += lvSuggestions_ItemActivate;
        lvSuggestions.SelectedIndexChanged += lvSuggestions_SelectedIndexChanged;
        // 
        // colText
        // 
        colText.Text = "Vorschlag";
        colText.Width = 280;
        // 
        // colStatus
        // 
        colStatus.Text = "Status";
        colStatus.Width = 110;
        // 
        // colCreated
        // 
        colCreated.Text = "Eingereicht";
        colCreated.Width = 110;
        // 
        // colActivity
        // 
        colActivity.Text = "Letzte Änderung";
        colActivity.Width = 110;
        // 
        // colComments
        // 
        colComments.Text = "Kommentare";
        colComments.TextAlign = HorizontalAlignment.Right;
        colComments.Width = 90;
        // 
        // colFrom
        // 
        colFrom.Text = "Von";
        colFrom.Width = 0;
        // 
        // lblStatus
        // 
        lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblStatus.AutoEllipsis = true;
        lblStatus.ForeColor = SystemColors.GrayText;
        lblStatus.Location = new Point(20, 366);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(720, 18);
        lblStatus.TabIndex = 2;
        lblStatus.UseMnemonic = false;
        // 
        // btnNew
        // 
        btnNew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnNew.Location = new Point(20, 394);
        btnNew.Name = "btnNew";
        btnNew.Size = new Size(130, 27);
        btnNew.TabIndex = 3;
        btnNew.Text = "&Neuer Vorschlag…";
        btnNew.UseVisualStyleBackColor = true;
        btnNew.Click += btnNew_Click;
        toolTip.SetToolTip(btnNew, "Neuen Vorschlag oder neue Fehlermeldung schreiben");
        // 
        // btnRefresh
        // 
        btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnRefresh.Location = new Point(158, 394);
        btnRefresh.Name = "btnRefresh";
        btnRefresh.Size = new Size(100, 27);
        btnRefresh.TabIndex = 4;
        btnRefresh.Text = "&Aktualisieren";
        btnRefresh.UseVisualStyleBackColor = true;
        btnRefresh.Click += btnRefresh_Click;
        toolTip.SetToolTip(btnRefresh, "Liste neu vom Server laden");
        // 
        // btnOpen
        // 
        btnOpen.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOpen.Enabled = false;
        btnOpen.Location = new Point(556, 394);
        btnOpen.Name = "btnOpen";
        btnOpen.Size = new Size(88, 27);
        btnOpen.TabIndex = 5;
        btnOpen.Text = "Ö&ffnen";
        btnOpen.UseVisualStyleBackColor = true;
        btnOpen.Click += btnOpen_Click;
        toolTip.SetToolTip(btnOpen, "Gewählten Vorschlag mit allen Antworten öffnen");
        // 
        // btnClose
        // 
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(652, 394);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(88, 27);
        btnClose.TabIndex = 6;
        btnClose.Text = "Schließen";
        btnClose.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnClose, "Fenster schließen");
        // 
        // SuggestionListForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(760, 436);
        Controls.Add(lblInfo);
        Controls.Add(chkAll);
        Controls.Add(lblFilter);
        Controls.Add(cboStatus);
        Controls.Add(lvSuggestions);
        Controls.Add(lblStatus);
        Controls.Add(btnNew);
        Controls.Add(btnRefresh);
        Controls.Add(btnOpen);
        Controls.Add(btnClose);
        MinimizeBox = false;
        MinimumSize = new Size(560, 320);
        Name = "SuggestionListForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Meine Vorschläge";
        ResumeLayout(false);
    }
}
