/*
 * Handles one transfer of a chosen ImportMode: it checks the kind's availability, builds a
 * DataTable of candidate rows and shows TransferDialog with this request. PrepareSource fills
 * resultTable in one of two ways. For DataSource it copies rows from an ImportSource; for the
 * other kinds it queries the kind's table, filtered on the current or previous year's lookup. The
 * dialog gets this object through SetRequest, and the tests read the chosen rows from
 * GetSelectedRows after it closes with OK. Failures travel through lastError, which
 * ShowConfirmDialog displays.
 */
using System;
using System.Data;
using System.Windows.Forms;

internal sealed class TransferRequest
{
	private AppHost context;

	/// <summary>
	/// Selects the availability check, the table and filter, and the captions and texts below.
	/// </summary>
	private ImportMode kind;

	private bool hasChanges;

	private DataTable resultTable;

	private string sourceName;

	/// <summary>
	/// Not filled by this class; the tests read it after the dialog closes with OK.
	/// </summary>
	private DataRow[] selectedRows;

	private string lastError;

	public TransferRequest(AppHost context, ImportMode kind, bool hasChanges)
	{
		SetContext(context);
		SetKind(kind);
		SetHasChanges(hasChanges);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost value)
	{
		context = value;
	}

	public ImportMode GetKind()
	{
		return kind;
	}

	public void SetKind(ImportMode value)
	{
		kind = value;
	}

	public bool GetHasChanges()
	{
		return hasChanges;
	}

	public void SetHasChanges(bool value)
	{
		hasChanges = value;
	}

	public DataTable GetResultTable()
	{
		return resultTable;
	}

	public void SetResultTable(DataTable value)
	{
		resultTable = value;
	}

	public string GetSourceName()
	{
		return sourceName;
	}

	public void SetSourceName(string value)
	{
		sourceName = value;
	}

	public DataRow[] GetSelectedRows()
	{
		return selectedRows;
	}

	public void SetSelectedRows(DataRow[] value)
	{
		selectedRows = value;
	}

	public string GetStatusMessage()
	{
		// Custom gets one status text and every other kind gets another.
		return (GetKind() == ImportMode.Custom) ? StringTable.wd(1285500940) : StringTable.wd(1285500977);
	}

	public string GetTitleText()
	{
		// First, Second, Third and any kind without its own case share the default title.
		switch (GetKind())
		{
		case ImportMode.Custom:
			return StringTable.wd(1285500965);
		case ImportMode.DataSource:
			return StringTable.wd(1285501014);
		default:
			return StringTable.wd(1285512369);
		}
	}

	public string GetActionCaption()
	{
		// For Custom, the action and cancel captions use the same text.
		return (GetKind() != ImportMode.Custom) ? StringTable.wd(1285512257) : StringTable.wd(1285501031);
	}

	public string GetCancelCaption()
	{
		return (GetKind() != ImportMode.Custom) ? StringTable.wd(1285501035) : StringTable.wd(1285501031);
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string value)
	{
		lastError = value;
	}

	public bool ShowConfirmDialog()
	{
		bool result = false;
		bool isUnavailable = false;
		// Kinds not listed here skip the availability check and go straight to preparation.
		switch (GetKind())
		{
		case ImportMode.First:
			// Only NotAvailable blocks the transfer; any other CheckResult lets it go on.
			isUnavailable = (GetContext().GetAvailability().HasFirstTable() == CheckResult.NotAvailable);
			break;
		case ImportMode.Second:
			isUnavailable = (GetContext().GetAvailability().HasSecondTable() == CheckResult.NotAvailable);
			break;
		case ImportMode.Third:
			isUnavailable = (GetContext().GetAvailability().HasThirdTable() == CheckResult.NotAvailable);
			break;
		case ImportMode.DataSource:
			isUnavailable = (GetContext().GetAvailability().HasSourceTable() == CheckResult.NotAvailable);
			break;
		case ImportMode.Custom:
			// Custom has no table check of its own and asks by a text key instead.
			isUnavailable = (GetContext().GetAvailability().Ask(StringTable.wd(1285504822)) == CheckResult.NotAvailable);
			break;
		}
		if (isUnavailable)
		{
			// Unavailability shows one fixed message and leaves result false.
			GetContext().ShowError(StringTable.wd(1285501087), false);
		}
		else if (!PrepareSource())
		{
			GetContext().ShowError(GetLastError(), false);
		}
		else
		{
			using (TransferDialog dialog = new TransferDialog())
			{
				dialog.SetRequest(this);
				// True only when the dialog closes with OK; an unavailable kind or failed
				// preparation shows a message and returns false.
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					result = true;
				}
			}
		}
		return result;
	}

	public bool PrepareSource()
	{
		bool result = false;
		RecordStore store = GetContext().GetSession().GetStore();
		DateTime now = DateTime.Now;
		// Tries the current year's record first, then the previous year's. Only if both are
		// missing does preparation fail.
		LookupResult lookup = DataAccess.FindLookup(store, now.Year);
		if (lookup == null)
		{
			lookup = DataAccess.FindLookup(GetContext().GetSession().GetStore(), DateTime.Now.Year - 1);
			if (lookup == null)
			{
				// A lookup is required for every kind, Custom and DataSource included, even though
				// only First, Second and Third use its id.
				SetLastError(StringTable.wd(1285501780));
				return result;
			}
		}
		// DataSource keeps the null filter and the empty table name, because it never queries.
		ArgumentList filter = null;
		string tableName = string.Empty;
		switch (GetKind())
		{
		case ImportMode.First:
			tableName = StringTable.wd(1285501861);
			// First, Second and Third use the same two conditions, the first holding lookup.Id,
			// and differ only in table name.
			filter = DataAccess.QueryHelper.BuildFilter(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.Id),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Second:
			tableName = StringTable.wd(1285501894);
			filter = DataAccess.QueryHelper.BuildFilter(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.Id),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Third:
			tableName = StringTable.wd(1285501896);
			filter = DataAccess.QueryHelper.BuildFilter(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.Id),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Custom:
			tableName = StringTable.wd(1285501946);
			filter = DataAccess.QueryHelper.BuildFilter(new string[1]
			{
				StringTable.wd(1285501932)
			});
			break;
		}
		// DataSource builds its table from the import source instead of querying, and a null table
		// means BuildSourceTable has already set the error.
		if (GetKind() == ImportMode.DataSource)
		{
			SetResultTable(BuildSourceTable());
			if (GetResultTable() == null)
			{
				return result;
			}
		}
		else
		{
			// The query's table is stored without a null check, and result becomes true whatever
			// the query returned.
			SetResultTable(DataAccess.QueryTable(GetContext().GetSession().GetStore(), tableName, filter, null, null, 0, -1, true));
		}
		result = true;
		return result;
	}

	private DataTable BuildSourceTable()
	{
		DataTable result = null;
		// Reads the session's source table on the same store; a failed Load passes its error on
		// and yields null.
		ImportSource source = new ImportSource(GetContext().GetSession().GetStore(), GetContext().GetSession().GetSourceTable(), false);
		if (!source.Load())
		{
			SetLastError(source.GetError());
			return result;
		}
		// The result has three columns: a Guid id, a formatted display text and a name.
		result = new DataTable();
		result.Columns.Add(StringTable.wd(1285512407), typeof(Guid));
		result.Columns.Add(StringTable.wd(1285500977), typeof(string));
		result.Columns.Add(StringTable.wd(1285512257), typeof(string));
		// Rows are read in sorted order, and those whose flag column holds -1 are left out.
		DataRow[] rows = source.GetRows().Select(string.Empty, StringTable.wd(1285501467));
		foreach (DataRow dataRow in rows)
		{
			// Convert.ToInt32 throws on DBNull, so every source row needs a flag value.
			if (Convert.ToInt32(dataRow[StringTable.wd(1285512250)]) != -1)
			{
				DataRow newRow = result.NewRow();
				newRow[StringTable.wd(1285512407)] = dataRow[StringTable.wd(1285512407)];
				// The display text combines one integer column and one text column through a
				// format string.
				newRow[StringTable.wd(1285500977)] = string.Format(StringTable.wd(1285491748), Convert.ToInt32(dataRow[StringTable.wd(1285512285)]), dataRow[StringTable.wd(1285512369)].ToString());
				newRow[StringTable.wd(1285512257)] = dataRow[StringTable.wd(1285512257)].ToString();
				result.Rows.Add(newRow);
			}
		}
		return result;
	}
}
