/*
 * Lets the user pick tags from a queried table and turns the chosen ones into display text.
 * LoadTable fills the shared table, and ShowFilterDialog hands this object to SelectionForm. After
 * OK, the tests read the chosen tags from selectedTags as a semicolon-separated list.
 * BuildSelectionText needs both the table and selectedTags to be set first.
 */
using System.Data;
using System.Windows.Forms;

internal sealed class TagSelection
{
	private AppHost context;

	private DataTable table;

	private string selectedTags;

	private string lastError;

	public TagSelection(AppHost context)
	{
		SetContext(context);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost value)
	{
		context = value;
	}

	public DataTable GetTable()
	{
		return table;
	}

	public void SetTable(DataTable value)
	{
		table = value;
	}

	public string GetSelectedTags()
	{
		return selectedTags;
	}

	public void SetSelectedTags(string value)
	{
		selectedTags = value;
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string value)
	{
		lastError = value;
	}

	public bool ShowFilterDialog()
	{
		bool result = false;
		if (!LoadTable())
		{
			// A load failure shows the last error and returns false without opening the form.
			GetContext().ShowError(GetLastError(), false);
			return result;
		}
		using (SelectionForm form = new SelectionForm())
		{
			form.SetPageSource(this);
			// Only OK counts; any other dialog result leaves result false.
			if (form.ShowDialog() == DialogResult.OK)
			{
				result = true;
			}
		}
		return result;
	}

	public bool LoadTable()
	{
		RecordStore store = GetContext().GetSession().GetStore();
		string tableName = StringTable.wd(1285512201);
		string[] filter = new string[1]
		{
			StringTable.wd(1285502031)
		};
		// Any previous table is replaced on every call.
		SetTable(DataAccess.QueryTable(store, tableName, DataAccess.QueryHelper.BuildFilter(filter), null, null, 0, -1, true));
		return true;
	}

	public string BuildSelectionText()
	{
		string result = string.Empty;
		// Tags are separated by semicolons. Empty pieces and tags with no matching row are
		// skipped, so "a;;b;" yields entries for "a" and "b" only.
		string[] tags = GetSelectedTags().Split(';');
		DataRow[] rows;
		foreach (string tag in tags)
		{
			if (string.IsNullOrEmpty(tag))
			{
				continue;
			}
			// Each tag is formatted into the row filter. This needs LoadTable to have run first;
			// otherwise the table is null and the call throws.
			rows = GetTable().Select(string.Format(StringTable.wd(1285491719), tag));
			if (rows.Length != 0)
			{
				// The separator goes only between entries, never before the first one.
				if (!string.IsNullOrEmpty(result))
				{
					result += StringTable.wd(1285502055);
				}
				// Only the first matching row is used for each tag.
				result += string.Format(StringTable.wd(1285502062), rows[0][StringTable.wd(1285512257)].ToString(), tag);
			}
		}
		return result;
	}
}
