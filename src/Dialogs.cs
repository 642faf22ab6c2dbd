using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

/// <summary>
/// Edits the rows of a list: add, change and delete entries. The grid is unbound, as Mono's bound
/// grid doubles the rows a user adds; OK writes its rows back to the table.
/// </summary>
internal sealed class ImportDialog : GridDialog
{
    private ImportSession session;

    public void SetSession(ImportSession session)
    {
        this.session = session;
        Text = session.GetMode().ToString();
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = session.GetTable().Columns[1].ColumnName, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
        foreach (DataRow row in session.GetTable().Rows) grid.Rows.Add(row[1]);
    }

    protected override bool Accept()
    {
        base.Accept();
        session.GetTable().Rows.Clear();
        foreach (DataGridViewRow row in grid.Rows)
            if (!row.IsNewRow) session.GetTable().Rows.Add(System.Guid.NewGuid(), System.Convert.ToString(row.Cells[0].Value));
        return true;
    }
}

/// <summary>Shows the series numbers found for a choice; OK needs a row picked.</summary>
internal sealed class RecordPickerForm : GridDialog
{
    public void SetRecords(LogImporter importer)
    {
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.MultiSelect = false;
        grid.DataSource = importer.Table;
    }

    protected override bool Accept() { return grid.CurrentRow != null; }
}

/// <summary>Lists the rows of a transfer and hands the chosen ones back to the request.</summary>
internal sealed class TransferDialog : GridDialog
{
    private TransferRequest request;

    public void SetRequest(TransferRequest request)
    {
        this.request = request;
        Text = request.GetTitleText();
        okButton.Text = request.GetActionCaption();
        cancelButton.Text = request.GetCancelCaption();
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.DataSource = request.GetResultTable();
    }

    protected override bool Accept()
    {
        List<DataRow> rows = new List<DataRow>();
        foreach (DataGridViewRow row in grid.SelectedRows) rows.Add(((DataRowView)row.DataBoundItem).Row);
        request.SetSelectedRows(rows.ToArray());
        return rows.Count > 0;
    }
}
