/*
 * Dialog that shows the rows of a TagSelection's table in a grid and lets the user pick one or
 * more of them by serial. The caller must call SetPageSource before the form loads, because the
 * Load handler binds the grid to GetPageSource().GetTable(). Clicking OK, pressing Enter or
 * double-clicking a data row writes the chosen serials back through SetSelectedTags and sets
 * DialogResult.OK. Cancel or Esc sets DialogResult.Cancel and leaves the tags as they were. The OK
 * button is enabled only while the bound source holds at least one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

///=========================================================================================================================================================
/// <summary>
/// 取引停止銘柄選択リスト
/// </summary>
///=========================================================================================================================================================
internal sealed class SelectionForm : Form {
    private BindingSource bindingSource;
    private System.ComponentModel.IContainer components;
    private ToolStrip toolStrip;
    private ToolStripButton okButton;
    private ToolStripButton cancelButton;
    private LcdGrid.LCGrid grid;
    private ToolStripButton selectAllButton;
    private ToolStripButton unselectAllButton;
    private Panel infoPanel;
    private Label infoLabel;

    /// <summary>
    /// Set by the caller through SetPageSource, then read by SetupForm at load time and by
    /// UpdateData on OK.
    /// </summary>
    private TagSelection pageSource;

    //=====================================================================================================
    // エントリ
    //=====================================================================================================
    public SelectionForm() {
        InitializeComponent();
    }

    public TagSelection GetPageSource() {
        return pageSource;
    }
    public void SetPageSource(TagSelection value) {
        pageSource = value;
    }

    //=====================================================================================================
    // イベント
    //=====================================================================================================
    /************************************************************************************************
    * [イベント] ロード完了処理
    ************************************************************************************************/
    private void SelectionForm_Load(object sender, EventArgs e) {
        // Setup runs on Load rather than in the constructor, so the page source set after
        // construction is already in place.
        SetupForm();
    }

    /************************************************************************************************
    * フォームデータ初期化
    ************************************************************************************************/
    private void SetupForm() {
        grid.InterlockingSignal = "7";

        grid.SetGridSimpleColors();
        grid.UseSimpleBackColor = true;
        // Turns on row selection and space-bar selection, overriding the false values
        // InitializeComponent gave them, and switches to simple back colours.
        grid.AllowSelectRows = true;
        grid.AllowSpaceBarKeyForSelectRows = true;

        grid.dgwMain.BorderStyle       = System.Windows.Forms.BorderStyle.None;
        // The grid takes the form's font, which InitializeComponent sets to ＭＳ ゴシック at 9 points.
        grid.dgwMain.Font              = this.Font;
        grid.dgwMain.RowTemplate.Height = 22;

        // Columns are bound by name, so the table from GetTable must have symbol and serial
        // columns. Serial also matches PrimaryGUIDKeyName, which InitializeComponent sets.
        grid.AddColumn("symbol", "銘柄", true, 300);
        grid.AddColumn("serial", "番号", true, 120);
        grid.dgwMain.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        grid.dgwMain.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(grid_CellMouseDoubleClick);
        // Each ScrollDataChanged event re-checks whether OK should be enabled.
        grid.ScrollDataChanged += new EventHandler(grid_ScrollDataChanged);

        bindingSource = new BindingSource();
        bindingSource.DataSource = GetPageSource().GetTable();

        grid.dgwMain.DataSource = bindingSource;
        grid.SortColumn("symbol", ListSortDirection.Ascending);

        // MoveFirst makes the first sorted row current, and UpdateData falls back to that row when
        // nothing is selected.
        bindingSource.MoveFirst();
        UpdateInformation();
    }

    /************************************************************************************************
    * 選択データ設定
    ************************************************************************************************/
    private bool UpdateData() {
        // Builds the list in grid.SelectedRows order, separated by semicolons. For example,
        // serials 12 and 40 give "12;40", the separator BuildSelectionText splits on.
        if(grid.SelectedCount > 0) {
            // Clearing the tags first means a new selection replaces the earlier one instead of
            // adding to it. The emptiness check then skips the separator before the first serial.
            GetPageSource().SetSelectedTags(string.Empty);
            foreach(DataRow data in grid.SelectedRows) {
                if(!string.IsNullOrEmpty(GetPageSource().GetSelectedTags())) {
                    GetPageSource().SetSelectedTags(GetPageSource().GetSelectedTags() + ";");
                }
                GetPageSource().SetSelectedTags(GetPageSource().GetSelectedTags() + data["serial"].ToString());
            }
        }
        else {
            // With no selected rows, the serial of bindingSource's current row becomes the whole
            // selection, for example "12" on its own.
            GetPageSource().SetSelectedTags(((DataRowView)bindingSource.Current).Row["serial"].ToString());
        }
        // Always returns true, so the check in DoOK never keeps the dialog open.
        return true;
    }

    private void grid_ScrollDataChanged(object sender, EventArgs e) {
        UpdateInformation();
    }

    /************************************************************************************************
    * 操作ボタン状態更新
    ************************************************************************************************/
    private void UpdateInformation() {
        // Depends only on the row count, not on the selection, so an empty table disables OK even
        // when rows were selected before.
        bool enabled = bindingSource.Count > 0;
        okButton.Enabled = enabled;
    }

    /************************************************************************************************
    * [イベント] 「行」ダブルクリック処理
    ************************************************************************************************/
    private void grid_CellMouseDoubleClick(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e) {
        // RowIndex is -1 for the column header, so double-clicking the header does not confirm the
        // dialog.
        if(e.RowIndex == -1) return;
        DoOK();
    }
    private void okButton_Click(object sender, EventArgs e) {
        DoOK();
    }
    private void DoOK() {
        if(!UpdateData()) return;
        // Setting DialogResult on a form shown with ShowDialog closes it and returns this value to
        // the caller.
        DialogResult = DialogResult.OK;
    }

    /************************************************************************************************
    * [イベント] 「キャンセル」クリック処理
    ************************************************************************************************/
    private void cancelButton_Click(object sender, EventArgs e) {
        DoCancel();
    }
    private void DoCancel() {
        // Does not touch the TagSelection, so its tags stay as they were before the dialog opened.
        DialogResult = DialogResult.Cancel;
    }

    /************************************************************************************************
    * [イベント] 「全て選択」クリック処理
    ************************************************************************************************/
    private void SelectAll_Click(object sender, EventArgs e) {
        DoSelectAll();
    }
    private void DoSelectAll() {
        // LCGrid keeps the selection state itself, and UpdateData reads it back through
        // SelectedCount and SelectedRows.
        grid.SelectAll();
    }

    /************************************************************************************************
    * [イベント] 「全て解除」クリック処理
    ************************************************************************************************/
    private void UnSelectAll_Click(object sender, EventArgs e) {
        DoUnSelectAll();
    }
    private void DoUnSelectAll() {
        grid.UnSelectAll();
    }

    /************************************************************************************************
    * [イベント] ホットキー押下処理(OK=[Enter]、CANCEL=[Esc])
    ************************************************************************************************/
    private void SelectionForm_KeyDown(object sender, KeyEventArgs e) {
        // Enter and Esc reach the form first because KeyPreview is true, and they go through the
        // buttons so the same handlers run.
        if(e.KeyValue == (int) Keys.Enter) okButton.PerformClick();
        if(e.KeyValue == (int) Keys.Escape) cancelButton.PerformClick();
    }

    protected override void Dispose(bool disposing) {
        if( disposing && (components != null) ) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    //=====================================================================================================
    // Windows フォーム デザイナで生成されたコード 
    //=====================================================================================================
    private void InitializeComponent() {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectionForm));
        toolStrip = new ToolStrip();
        okButton = new ToolStripButton();
        cancelButton = new ToolStripButton();
        unselectAllButton = new ToolStripButton();
        selectAllButton = new ToolStripButton();
        grid = new LcdGrid.LCGrid();
        infoPanel = new System.Windows.Forms.Panel();
        infoLabel = new System.Windows.Forms.Label();
        toolStrip.SuspendLayout();
        infoPanel.SuspendLayout();
        SuspendLayout();
        // 
        // toolStrip
        // 
        toolStrip.Items.AddRange(new ToolStripItem[] { okButton, cancelButton, unselectAllButton, selectAllButton });
        toolStrip.Location = new Point(0, 0);
        toolStrip.Name = "zt";
        toolStrip.ShowItemToolTips = false;
        toolStrip.Size = new Size(593, 25);
        toolStrip.TabIndex = 10;
        toolStrip.Text = "tool";
        // 
        // okButton
        // 
        okButton.AutoToolTip = false;
        okButton.Image = (Image)resources.GetObject("zu.Image");
        okButton.ImageTransparentColor = Color.Magenta;
        okButton.Name = "zu";
        okButton.Size = new Size(43, 22);
        okButton.Text = "OK";
        okButton.Click += new EventHandler(okButton_Click);
        // 
        // cancelButton
        // 
        cancelButton.AutoToolTip = false;
        cancelButton.Image = (Image)resources.GetObject("zv.Image");
        cancelButton.ImageTransparentColor = Color.Magenta;
        cancelButton.Name = "zv";
        cancelButton.Size = new Size(62, 22);
        cancelButton.Text = "キャンセル";
        cancelButton.Click += new EventHandler(cancelButton_Click);
        // 
        // unselectAllButton
        // 
        unselectAllButton.Alignment = ToolStripItemAlignment.Right;
        unselectAllButton.ImageTransparentColor = Color.Magenta;
        unselectAllButton.Name = "zy";
        unselectAllButton.Size = new Size(78, 22);
        unselectAllButton.Text = "全て解除";
        unselectAllButton.Click += new EventHandler(UnSelectAll_Click);
        // 
        // selectAllButton
        // 
        selectAllButton.Alignment = ToolStripItemAlignment.Right;
        selectAllButton.ImageTransparentColor = Color.Magenta;
        selectAllButton.Name = "zx";
        selectAllButton.Size = new Size(71, 22);
        selectAllButton.Text = "全て選択";
        selectAllButton.Click += new EventHandler(SelectAll_Click);
        // 
        // grid
        // 
        grid.AllowInsertKeyForSelectRows = false;
        grid.AllowRowHeaderClickForSelectRows = true;
        grid.AllowSearch = true;
        grid.AllowSelectColumns = true;
        grid.AllowSelectRows = false;
        grid.AllowSortColumns = true;
        grid.AllowSpaceBarKeyForSelectRows = false;
        grid.AllowUserEditCells = false;
        grid.AlwaysVisibleColNames = (List<string>)resources.GetObject("zw.AlwaysVisibleColNames");
        grid.CustomBackColorSelection = SystemColors.AppWorkspace;
        grid.Dock = DockStyle.Fill;
        grid.FirstVisibleDisplayIndexForMoveCursor = 0;
        grid.FullRowGridColor = Color.FromArgb(176, 196, 222);
        grid.FullText = false;
        grid.InterlockingSignal = null;
        grid.Location = new Point(0, 25);
        grid.Name = "zw";
        grid.PrimaryGUIDKeyName = "serial";
        grid.SelectionGridColor = Color.FromArgb(0, 32, 96);
        grid.Size = new Size(593, 334);
        grid.TabIndex = 11;
        grid.UseClasicDataGridViewMouseWheel = false;
        grid.UseMoveCursorRightAfterEnterKeyPress = false;
        grid.UseSimpleBackColor = false;
        grid.VisibleFullTextButton = true;
        grid.VisibleSearchColumnCaption = true;
        grid.ZebraGridColor = Color.WhiteSmoke;
        // 
        // infoPanel
        // 
        infoPanel.BackColor = Color.Wheat;
        infoPanel.Controls.Add(infoLabel);
        infoPanel.Dock = DockStyle.Bottom;
        infoPanel.Location = new Point(0, 359);
        infoPanel.Name = "zz";
        infoPanel.Size = new Size(593, 24);
        infoPanel.TabIndex = 12;
        // 
        // infoLabel
        // 
        infoLabel.AutoSize = true;
        infoLabel.Dock = DockStyle.Fill;
        infoLabel.Location = new Point(0, 0);
        infoLabel.Name = "zaa";
        infoLabel.Padding = new Padding(3, 5, 0, 0);
        infoLabel.Size = new Size(468, 20);
        infoLabel.TabIndex = 0;
        infoLabel.Text = "●Ctrl+クリックで複数選択可能です。[Esc]キー：キャンセル時に押してください。";
        // 
        // SelectionForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(593, 383);
        Controls.Add(grid);
        Controls.Add(infoPanel);
        Controls.Add(toolStrip);
        Font = new Font("ＭＳ ゴシック", 9F);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        KeyPreview = true;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "be";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "取引停止銘柄選択";
        Load += new EventHandler(SelectionForm_Load);
        KeyDown += new KeyEventHandler(SelectionForm_KeyDown);
        toolStrip.ResumeLayout(false);
        toolStrip.PerformLayout();
        infoPanel.ResumeLayout(false);
        infoPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();

    }
}
