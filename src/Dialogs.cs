using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

/// <summary>Edits the rows of a list: add, change and delete entries.</summary>
internal sealed class ImportDialog : GridDialog
{
    public void id(ImportSession session)
    {
        Text = session.GetMode().ToString();
        grid.DataSource = session.GetTable();
        grid.Columns[0].Visible = false;
        grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        session.GetTable().TableNewRow += (s, e) => e.Row[0] = System.Guid.NewGuid();
    }

    protected override bool Accept()
    {
        base.Accept();
        BindingContext[grid.DataSource].EndCurrentEdit();
        return true;
    }
}

/// <summary>Shows the series numbers found for a choice; Chosen is the row picked.</summary>
internal sealed class RecordPickerForm : GridDialog
{
    public DataRow Chosen { get; private set; }

    public void SetRecords(LogImporter importer)
    {
        grid.ReadOnly = true;
        grid.AllowUserToAddRows = false;
        grid.MultiSelect = false;
        grid.DataSource = importer.Table;
    }

    protected override bool Accept()
    {
        if (grid.CurrentRow == null) return false;
        Chosen = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
        return true;
    }
}

/// <summary>Lists the rows of a transfer and hands the chosen ones back to the request.</summary>
internal sealed class TransferDialog : GridDialog
{
    private TransferRequest request;

    public void tn(TransferRequest request)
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
