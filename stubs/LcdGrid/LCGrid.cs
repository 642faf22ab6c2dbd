// Stand-in for the outside LcdGrid control library: a DataGridView (dgwMain) with only the members
// that SelectionForm sets and calls. Rows are selected with the grid's own row selection
// (click, Shift+click, space bar), Ctrl+click through RowGrid, SelectAll and UnSelectAll.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LcdGrid
{
    public class LCGrid : UserControl
    {
        public readonly DataGridView dgwMain = new RowGrid();

        public LCGrid()
        {
            dgwMain.Dock = DockStyle.Fill;
            dgwMain.AutoGenerateColumns = false;
            dgwMain.AllowUserToAddRows = false;
            dgwMain.AllowUserToDeleteRows = false;
            dgwMain.ReadOnly = true;
            dgwMain.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgwMain.MultiSelect = true;
            dgwMain.DataBindingComplete += (s, e) => dgwMain.ClearSelection();
            dgwMain.Scroll += (s, e) => OnScrollDataChanged();
            dgwMain.SelectionChanged += (s, e) => OnScrollDataChanged();
            Controls.Add(dgwMain);
        }

        public event EventHandler ScrollDataChanged;

        public bool AllowInsertKeyForSelectRows { get; set; }
        public bool AllowRowHeaderClickForSelectRows { get; set; }
        public bool AllowSearch { get; set; }
        public bool AllowSelectColumns { get; set; }
        public bool AllowSelectRows { get { return dgwMain.MultiSelect; } set { dgwMain.MultiSelect = value; } }
        public bool AllowSortColumns { get; set; }
        public bool AllowSpaceBarKeyForSelectRows { get; set; }
        public bool AllowUserEditCells { get { return !dgwMain.ReadOnly; } set { dgwMain.ReadOnly = !value; } }
        public List<string> AlwaysVisibleColNames { get; set; }
        public Color CustomBackColorSelection { get; set; }
        public int FirstVisibleDisplayIndexForMoveCursor { get; set; }
        public Color FullRowGridColor { get; set; }
        public bool FullText { get; set; }
        public string InterlockingSignal { get; set; }
        public string PrimaryGUIDKeyName { get; set; }
        public Color SelectionGridColor { get; set; }
        public bool UseClasicDataGridViewMouseWheel { get; set; }
        public bool UseMoveCursorRightAfterEnterKeyPress { get; set; }
        public bool UseSimpleBackColor { get; set; }
        public bool VisibleFullTextButton { get; set; }
        public bool VisibleSearchColumnCaption { get; set; }
        public Color ZebraGridColor { get; set; }

        public void SetGridSimpleColors()
        {
            dgwMain.BackgroundColor = SystemColors.Window;
            dgwMain.GridColor = FullRowGridColor;
            dgwMain.AlternatingRowsDefaultCellStyle.BackColor = ZebraGridColor;
        }

        public void AddColumn(string name, string caption, bool visible, int width)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn { Name = name, DataPropertyName = name, HeaderText = caption, Visible = visible, Width = width };
            dgwMain.Columns.Add(column);
        }

        public void SortColumn(string name, ListSortDirection direction)
        {
            dgwMain.Sort(dgwMain.Columns[name], direction);
        }

        public int SelectedCount { get { return dgwMain.SelectedRows.Count; } }

        /// <summary>The data rows of the selected grid rows, in display order.</summary>
        public IEnumerable<DataRow> SelectedRows
        {
            get
            {
                List<DataGridViewRow> rows = new List<DataGridViewRow>();
                foreach (DataGridViewRow row in dgwMain.SelectedRows) rows.Add(row);
                rows.Sort((a, b) => a.Index.CompareTo(b.Index));
                foreach (DataGridViewRow row in rows) yield return ((DataRowView)row.DataBoundItem).Row;
            }
        }

        public void SelectAll() { dgwMain.SelectAll(); }
        public void UnSelectAll() { dgwMain.ClearSelection(); }

        /// <summary>Ctrl+click toggles the clicked row and keeps the others, which Mono's grid does not do.</summary>
        private sealed class RowGrid : DataGridView
        {
            private List<DataGridViewRow> kept;

            protected override void OnMouseDown(MouseEventArgs e)
            {
                kept = (ModifierKeys & Keys.Control) != 0 ? new List<DataGridViewRow>(SelectedRows.Cast<DataGridViewRow>()) : null;
                base.OnMouseDown(e);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                int index = HitTest(e.X, e.Y).RowIndex;
                if (kept == null || index < 0) return;
                foreach (DataGridViewRow row in Rows) row.Selected = kept.Contains(row) != (row.Index == index);
                kept = null;
            }
        }

        protected virtual void OnScrollDataChanged()
        {
            if (ScrollDataChanged != null) ScrollDataChanged(this, EventArgs.Empty);
        }
    }
}
