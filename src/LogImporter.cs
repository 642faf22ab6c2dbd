using System;
using System.Data;

/// <summary>
/// Gathers one row per readable *.series file in the owner's work folder into Table, which is
/// then handed to RecordPickerForm for the user to choose from.
/// </summary>
internal sealed class LogImporter
{
    private AppHost _owner;
    private DataTable _seriesTable;

    private string _errMsg;

    public LogImporter(AppHost owner)
    {
        this.Owner = owner;
        // The columns are created here so that scanning and the picker can rely on ID, Date and
        // Number being present.
        this._SetupSeriesTable();
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <value>The owner.</value>
    public AppHost Owner
    {
        get { return this._owner; }
        set { this._owner = value; }
    }

    /// <summary>
    /// Gets the series table.
    /// </summary>
    /// <value>The series table.</value>
    public DataTable Table
    {
        get { return this._seriesTable; }
        set { this._seriesTable = value; }
    }

    /// <summary>
    /// Gets the error MSG.
    /// </summary>
    /// <value>The error MSG.</value>
    public string ErrorMessage
    {
        get { return this._errMsg; }
        private set { this._errMsg = value; }
    }


    /// <summary>
    /// Opens the series number management window.
    /// </summary>
    /// <returns>True if the series number management window was confirmed, false otherwise.</returns>
    public bool RunImport()
    {
        bool result = false;

        if (!this.ScanLogFiles())
        {
            this.Owner.ShowError(this.ErrorMessage, false);
            return result;
        }

        using (RecordPickerForm dialog = new RecordPickerForm())
        {
            dialog.SetRecords(this);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result = true;
            }
        }
        
        return result;
    }


    /// <summary>
    /// Fills the series table.
    /// </summary>
    /// <returns>True if the series table was filled successfuly, false otherwise.</returns>
    public bool ScanLogFiles()
    {
        int valueStartIndex;
        string text;
        DataRow dr;
        string marker;
        int valueEndIndex;

        // GetFiles sits outside the try blocks, so a missing work folder throws out of this method.
        foreach (string fileName in System.IO.Directory.GetFiles(this.Owner.GetWorkFolder(), "*.series"))
        {
            try
            {
                marker = "<sgid>";
                text = System.IO.File.ReadAllText(fileName);

                // The date lies between the end of the "<sgid>" marker and the next double quote;
                // if the marker is at index 0, the date starts at 6, and a quote at 16 gives a
                // 10-character date.
                valueStartIndex = text.IndexOf(marker);
                if (valueStartIndex > -1)
                {
                    valueStartIndex += marker.Length;
                    valueEndIndex = text.IndexOf("\"", valueStartIndex);

                    if (valueEndIndex > -1)
                    {
                        // A date that fails to parse skips only this file, and read errors are
                        // swallowed by the outer catch, so both cases leave no row and no message.
                        try
                        {
                            DateTime seriesDate = Convert.ToDateTime(text.Substring(valueStartIndex, valueEndIndex - valueStartIndex), System.Globalization.CultureInfo.InvariantCulture);

                            dr = this.Table.NewRow();
                            // Rows are added with a fresh ID on every call and the table is never
                            // cleared, so a second scan adds the same files again.
                            dr["ID"] = Guid.NewGuid();
                            dr["Date"] = seriesDate;
                            // The number is everything after the quote up to the end of the file,
                            // including any trailing line break.
                            dr["Number"] = text.Substring(valueEndIndex + 1);
                            this.Table.Rows.Add(dr);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        // Returns true even when no file matched, which leaves the table empty.
        return true;
    }


    #region Private methods

    /// <summary>
    /// Sets up the series table.
    /// </summary>
    private void _SetupSeriesTable()
    {
        this.Table = new DataTable();
        this.Table.Columns.Add("ID", typeof(Guid));
        this.Table.Columns.Add("Date", typeof(DateTime));
        this.Table.Columns.Add("Number", typeof(string));
    }

    #endregion

}
