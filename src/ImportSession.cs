/*
 * Splits a source string into rows of a two-column DataTable, shows them in a dialog, then joins
 * the rows back into the source. Run drives the sequence: an availability prompt chosen by mode,
 * then ParseEntries to fill the table, then an ImportDialog bound to this session, then LoadRows
 * after OK. The constructor builds the table once, and the dialog and both conversion methods
 * share it.
 */
using System;
using System.Data;
using System.Windows.Forms;

internal sealed class ImportSession
{
    private AppHost application;
    private ImportMode mode;
    private string source;
    private DataTable table;
    /// <summary>
    /// Message key that Run passes to ShowError when parsing or loading reports failure; only this
    /// class can set it.
    /// </summary>
    private string errorKey;

    public ImportSession(AppHost application, ImportMode mode, string source)
    {
        SetApplication(application);
        SetMode(mode);
        SetSource(source);

        // The table is built after the fields are set, so ParseEntries finds both columns in
        // place.
        InitializeTable();
    }

    public AppHost GetApplication()
    {
        return this.application;
    }

    public void SetApplication(AppHost application)
    {
        this.application = application;
    }

    public ImportMode GetMode()
    {
        return this.mode;
    }

    public void SetMode(ImportMode mode)
    {
        this.mode = mode;
    }

    public string GetSource()
    {
        return this.source;
    }

    public void SetSource(string source)
    {
        this.source = source;
    }

    public DataTable GetTable()
    {
        return this.table;
    }

    public void SetTable(DataTable table)
    {
        this.table = table;
    }

    public string GetErrorKey()
    {
        return this.errorKey;
    }

    private void SetErrorKey(string value)
    {
        this.errorKey = value;
    }

    public bool Run()
    {
        // Stays false unless the dialog returns OK and LoadRows then succeeds.
        bool result = false;

        string msg = string.Empty;
        string caption = string.Empty;
        
        switch (this.GetMode())
        {
            case ImportMode.bvc: msg = StringTable.wd(1285512762); caption = StringTable.wd(1285504181); break;
            case ImportMode.bvm: msg = StringTable.wd(1285512712); caption = StringTable.wd(1285504222); break;
            case ImportMode.bvh: msg = StringTable.wd(1285512746); caption = StringTable.wd(1285504201); break; 
            case ImportMode.bww: msg = StringTable.wd(1285509563); caption = StringTable.wd(1285504788); break;
            case ImportMode.bvv: msg = StringTable.wd(1285504822); caption = StringTable.wd(1285504807); break;
        }

        // Modes without a prompt leave msg empty and go straight to editing. A prompt answered
        // NotAvailable calls ShowInformation instead, and Run returns false.
        if ((!string.IsNullOrEmpty(msg)) && (this.GetApplication().GetAvailability().Ask(msg) == CheckResult.NotAvailable))
        {
            this.GetApplication().ShowInformation(caption);
        }
        else
        {
            if (!this.ParseEntries())
            {
                this.GetApplication().ShowError(this.GetErrorKey(), false);

            }
            else
            {

                // The using block disposes the dialog whether or not the user confirms.
                using (ImportDialog form = new ImportDialog())
                {
                    form.SetSession(this);

                    // ShowDialog blocks until the dialog closes, so LoadRows sees the table as the
                    // dialog left it.
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        result = this.LoadRows();

                        if (!result)
                        {
                            this.GetApplication().ShowError(this.GetErrorKey(), false);
                        }
                    }
                }


            }
        }

       return result;
        
    }

    public bool ParseEntries()
    {
        // A null or empty source adds no rows.
        if (!string.IsNullOrEmpty(this.GetSource()))
        {
            // Split keeps empty pieces: "a;;b" gives three rows, the middle one holding an empty
            // string.
            var values = this.GetSource().Split(';');

            foreach (var value in values)
            {
                // Rows are appended to whatever the table already holds, each with a new Guid in
                // the first column.
                var row = this.GetTable().NewRow();
                row[StringTable.wd(1285512407)] = Guid.NewGuid();
                row[StringTable.wd(1285504884)] = value;
                this.GetTable().Rows.Add(row);
            }       
        }
        return true;
    }



    public bool LoadRows()
    {
        // Clearing first means the result holds only the current table rows, in row order.
        this.SetSource(string.Empty);
        foreach (DataRow row in this.GetTable().Rows)
        {
            // A separator goes before each value unless the built string is still empty; with "x"
            // and "y" the result is x, separator, y, while an empty first value means no separator
            // precedes the second.
            if (!string.IsNullOrEmpty(this.GetSource()))
            {
                this.SetSource(this.GetSource() + StringTable.wd(1285504870));
            }

            this.SetSource(this.GetSource() + row[StringTable.wd(1285504884)].ToString());

        }
        
        return true;
    }

    private void InitializeTable()
    {
        this.SetTable(new DataTable());

        // ParseEntries and LoadRows index rows with these same StringTable keys, so the names must
        // stay in step.
        this.GetTable().Columns.Add(StringTable.wd(1285512407), typeof(Guid));
        this.GetTable().Columns.Add(StringTable.wd(1285504884), typeof(string));
    }
}
