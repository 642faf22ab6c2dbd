using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

internal sealed class TransferRequest
{
	private AppHost context;

	private ImportMode kind;

	private bool hasChanges;

	private DataTable resultTable;

	private string sourceName;

	private DataRow[] selectedRows;

	private string lastError;

	public TransferRequest(AppHost contextFlowManagerCls, ImportMode providerCode, bool isRerun)
	{
		SetContext(contextFlowManagerCls);
		SetKind(providerCode);
		SetHasChanges(isRerun);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost contextFlowManagerCls)
	{
		context = contextFlowManagerCls;
	}

	public ImportMode GetKind()
	{
		return kind;
	}

	public void SetKind(ImportMode providerCode)
	{
		kind = providerCode;
	}

	public bool GetHasChanges()
	{
		return hasChanges;
	}

	public void SetHasChanges(bool isRerun)
	{
		hasChanges = isRerun;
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
		return (GetKind() == ImportMode.Custom) ? StringTable.wd(1285500940) : StringTable.wd(1285500977);
	}

	public string GetTitleText()
	{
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
			isUnavailable = (GetContext().atx().qs() == CheckResult.NotAvailable);
			break;
		case ImportMode.Second:
			isUnavailable = (GetContext().atx().qr() == CheckResult.NotAvailable);
			break;
		case ImportMode.Third:
			isUnavailable = (GetContext().atx().pw() == CheckResult.NotAvailable);
			break;
		case ImportMode.DataSource:
			isUnavailable = (GetContext().atx().ql() == CheckResult.NotAvailable);
			break;
		case ImportMode.Custom:
			isUnavailable = (GetContext().atx().aso(StringTable.wd(1285504822)) == CheckResult.NotAvailable);
			break;
		}
		if (isUnavailable)
		{
			GetContext().uo(StringTable.wd(1285501087), false);
		}
		else if (!PrepareSource())
		{
			GetContext().uo(GetLastError(), false);
		}
		else
		{
			using (TransferDialog dialog = new TransferDialog())
			{
				dialog.tn(this);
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
		RecordStore store = GetContext().atw().aum();
		DateTime now = DateTime.Now;
		// Tries the current year's record first, then the previous year's. Only if both are
		// missing does preparation fail.
		LookupResult lookup = DataAccess.abj(store, now.Year);
		if (lookup == null)
		{
			RecordStore store2 = GetContext().atw().aum();
			DateTime now2 = DateTime.Now;
			lookup = DataAccess.abj(store2, now2.Year - 1);
			if (lookup == null)
			{
				SetLastError(StringTable.wd(1285501780));
				return result;
			}
		}
		ArgumentList filter = null;
		string tableName = string.Empty;
		switch (GetKind())
		{
		case ImportMode.First:
			tableName = StringTable.wd(1285501861);
			filter = DataAccess.QueryHelper.abk(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.jp),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Second:
			tableName = StringTable.wd(1285501894);
			filter = DataAccess.QueryHelper.abk(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.jp),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Third:
			tableName = StringTable.wd(1285501896);
			filter = DataAccess.QueryHelper.abk(new string[2]
			{
				string.Format(StringTable.wd(1285491337), lookup.jp),
				StringTable.wd(1285501864)
			});
			break;
		case ImportMode.Custom:
			tableName = StringTable.wd(1285501946);
			filter = DataAccess.QueryHelper.abk(new string[1]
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
			SetResultTable(DataAccess.abj(GetContext().atw().aum(), tableName, filter, null, null, 0, -1, true));
		}
		result = true;
		return result;
	}

	private DataTable BuildSourceTable()
	{
		DataTable result = null;
		ImportSource source = new ImportSource(GetContext().atw().aum(), GetContext().atw().auj(), false);
		if (!source.alc())
		{
			SetLastError(source.azv());
			return result;
		}
		// The result has three columns: a Guid id, a formatted display text and a name.
		result = new DataTable();
		result.Columns.Add(StringTable.wd(1285512407), typeof(Guid));
		result.Columns.Add(StringTable.wd(1285500977), typeof(string));
		result.Columns.Add(StringTable.wd(1285512257), typeof(string));
		// Rows are read in sorted order, and those whose flag column holds -1 are left out.
		DataRow[] rows = source.azs().Select(string.Empty, StringTable.wd(1285501467));
		foreach (DataRow dataRow in rows)
		{
			if (Convert.ToInt32(dataRow[StringTable.wd(1285512250)]) != -1)
			{
				DataRow newRow = result.NewRow();
				newRow[StringTable.wd(1285512407)] = dataRow[StringTable.wd(1285512407)];
				newRow[StringTable.wd(1285500977)] = string.Format(StringTable.wd(1285491748), Convert.ToInt32(dataRow[StringTable.wd(1285512285)]), dataRow[StringTable.wd(1285512369)].ToString());
				newRow[StringTable.wd(1285512257)] = dataRow[StringTable.wd(1285512257)].ToString();
				result.Rows.Add(newRow);
			}
		}
		return result;
	}
}

internal sealed class TagSelection
{
	private AppHost context;

	private DataTable table;

	private string selectedTags;

	private string lastError;

	public TagSelection(AppHost contextFlowManagerCls)
	{
		SetContext(contextFlowManagerCls);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost contextFlowManagerCls)
	{
		context = contextFlowManagerCls;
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
			GetContext().uo(GetLastError(), false);
			return result;
		}
		using (SelectionForm form = new SelectionForm())
		{
			form.SetPageSource(this);
			if (form.ShowDialog() == DialogResult.OK)
			{
				result = true;
			}
		}
		return result;
	}

	public bool LoadTable()
	{
		RecordStore store = GetContext().atw().aum();
		string tableName = StringTable.wd(1285512201);
		string[] filter = new string[1]
		{
			StringTable.wd(1285502031)
		};
		SetTable(DataAccess.abj(store, tableName, DataAccess.QueryHelper.abk(filter), null, null, 0, -1, true));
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
			rows = GetTable().Select(string.Format(StringTable.wd(1285491719), tag));
			if (rows.Length != 0)
			{
				// The separator goes only between entries, never before the first one.
				if (!string.IsNullOrEmpty(result))
				{
					result += StringTable.wd(1285502055);
				}
				result += string.Format(StringTable.wd(1285502062), rows[0][StringTable.wd(1285512257)].ToString(), tag);
			}
		}
		return result;
	}
}

internal sealed class IniFile
{
	private string filePath;

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
	private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string fileName);

	[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
	private static extern long WritePrivateProfileString(string section, string key, string value, string fileName);

	public IniFile(string sFile)
	{
		filePath = sFile;
	}

	public string ReadString(string section, string key, string defaultValue)
	{
		string result = defaultValue;
		StringBuilder stringBuilder = new StringBuilder(32767);
		// Returns defaultValue when the key or file is missing. Values longer than 32767
		// characters are cut off.
		GetPrivateProfileString(section, key, defaultValue, stringBuilder, 32767, filePath);
		result = stringBuilder.ToString();
		return result;
	}

	public int ReadInt(string section, string key, int defaultValue)
	{
		int result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		// A missing or empty key returns defaultValue. A non-empty value that does not parse gives
		// 0, because TryParse overwrites result.
		if (text != string.Empty)
		{
			int.TryParse(text, out result);
		}
		return result;
	}

	public bool ReadBool(string section, string key, bool defaultValue)
	{
		bool result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		if (text != string.Empty)
		{
			// Any non-empty value other than the false token reads as true, so "0" or "no" would
			// count as true unless they are that token.
			result = (text != StringTable.wd(1285507549));
		}
		return result;
	}

	public decimal ReadDecimal(string section, string key, decimal defaultValue)
	{
		decimal result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		if (text != string.Empty)
		{
			// Parses with the current culture, as WriteDecimal formats with it; a file written
			// under another culture may read as 0.
			decimal.TryParse(text, out result);
		}
		return result;
	}

	/// <summary>
	/// Returns true whatever the API reports, so a failed write goes unnoticed.
	/// </summary>
	public bool WriteString(string section, string key, string value)
	{
		WritePrivateProfileString(section, key, value, filePath);
		return true;
	}

	public bool WriteInt(string section, string key, int value)
	{
		WritePrivateProfileString(section, key, value.ToString(), filePath);
		return true;
	}

	public bool WriteBool(string section, string key, bool value)
	{
		string text = StringTable.wd(1285507549);
		if (value)
		{
			text = StringTable.wd(1285507525);
		}
		WritePrivateProfileString(section, key, text, filePath);
		return true;
	}

	public bool WriteDecimal(string section, string key, decimal value)
	{
		WritePrivateProfileString(section, key, value.ToString(), filePath);
		return true;
	}

	public string GetFilePath()
	{
		return filePath;
	}

	protected void SetFilePath(string value)
	{
		filePath = value;
	}
}

internal sealed class SetupRunner
{
	private AppHost context;

	private ImportMode2 mode;

	private AppSettings settings;

	private string lastError;

	public SetupRunner(AppHost contextFlowManagerCls, ImportMode2 targetApp)
	{
		SetContext(contextFlowManagerCls);
		SetMode(targetApp);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost contextFlowManagerCls)
	{
		context = contextFlowManagerCls;
	}

	public ImportMode2 GetMode()
	{
		return mode;
	}

	public void SetMode(ImportMode2 targetApp)
	{
		mode = targetApp;
	}

	public AppSettings GetSettings()
	{
		return settings;
	}

	public void SetSettings(AppSettings paramCls)
	{
		settings = paramCls;
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string value)
	{
		lastError = value;
	}

	/// <summary>
	/// Writes a uniquely named INI, runs the helper elevated with that file name as its only
	/// argument, and reads back what the helper wrote.
	/// </summary>
	public bool Run()
	{
		bool result = false;
		// A new Guid per run keeps concurrent or repeated runs from sharing a settings file.
		string iniName = string.Format(StringTable.wd(1285490971), GetContext().uo(), Guid.NewGuid().ToString());
		GetContext().aua().Add(iniName);
		ConfigStore config = new ConfigStore(iniName, true);
		config.jh(StringTable.wd(1285514949), StringTable.wd(1285538701), StringTable.wd(1285538750), false);
		string modeName = string.Empty;
		switch (GetMode())
		{
		case ImportMode2.Setup:
			modeName = StringTable.wd(1285538774);
			break;
		case ImportMode2.Update:
			modeName = StringTable.wd(1285538761);
			break;
		case ImportMode2.Verify:
			modeName = StringTable.wd(1285538812);
			break;
		case ImportMode2.Remove:
			modeName = StringTable.wd(1285538794);
			break;
		}
		config.jh(StringTable.wd(1285514949), StringTable.wd(1285538320), modeName, false);
		if (GetMode() == ImportMode2.Setup)
		{
			string argumentText = string.Empty;
			// Only Setup writes the argument text; its placeholders are replaced with the
			// formatted setting value and the host folder.
			argumentText = ((GetSettings().axd() != 0) ? ResourceStrings.GetPrimaryText() : ResourceStrings.GetSecondaryText());
			argumentText = argumentText.Replace(StringTable.wd(1285538316), GetSettings().axe().ToString(StringTable.wd(1285538367)));
			argumentText = argumentText.Replace(StringTable.wd(1285538336), string.Format(StringTable.wd(1285538396), GetContext().un()));
			config.jh(StringTable.wd(1285514949), StringTable.wd(1285538377), argumentText, false);
		}
		config.arf();
		config.ji();
		// The helper gets only the file name, so every setting must be written to the file before
		// it starts.
		try
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo();
			processStartInfo.FileName = string.Format(StringTable.wd(1285538427), GetContext().un());
			processStartInfo.Arguments = iniName;
			// Shell execute is required for the Verb to take effect. Declining the elevation
			// prompt or a missing helper throws, and the message becomes the last error.
			processStartInfo.UseShellExecute = true;
			processStartInfo.Verb = StringTable.wd(1285538451);
			using (Process process = Process.Start(processStartInfo))
			{
				// Waiting matters: the result keys are only present once the helper has exited.
				process.WaitForExit();
			}
		}
		catch (Exception ex)
		{
			SetLastError(ex.Message);
			return result;
		}
		// Reopened so that values written by the helper process are read, not the ones cached from
		// before.
		config = new ConfigStore(iniName, true);
		if (!config.jh(StringTable.wd(1285514949), StringTable.wd(1285538439), false))
		{
			SetLastError(config.jh(StringTable.wd(1285514949), StringTable.wd(1285538442), string.Empty));
			config.ji();
			return result;
		}
		// In Verify mode a successful run can still fail if the returned text contains the marker,
		// compared in lower case.
		if (GetMode() == ImportMode2.Verify && config.jh(StringTable.wd(1285514949), StringTable.wd(1285538377), string.Empty).ToLower().Contains(StringTable.wd(1285538471)))
		{
			SetLastError(StringTable.wd(1285538520));
			config.ji();
			return result;
		}
		result = true;
		return result;
	}
}

public sealed partial class NativeBridge
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate uint AcquireDelegate32(uint arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate void ReleaseDelegate32(uint arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate void ReleaseDelegate64(ulong arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate ulong AcquireDelegate64(ulong arg);

	private AcquireDelegate32 acquire32;

	private AcquireDelegate64 acquire64;

	private ReleaseDelegate32 release32;

	private ReleaseDelegate64 release64;

	private IntPtr moduleHandle;

	private byte[] session;

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
	private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

	[DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
	private static extern IntPtr LoadLibrary(string lpFileName);

	[DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
	private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

	[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
	private static extern bool FreeLibrary(IntPtr hLibModule);

	/// <summary>
	/// Search order: common program files, its x86 twin on a 64-bit OS, then program files and its
	/// x86 twin. The first existing library wins, and an empty string means none was found.
	/// </summary>
	public string FindInstallPath(aq nltHelper)
	{
		string text = string.Empty;
		if (string.IsNullOrEmpty(text))
		{
			text = SearchCommonFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), nltHelper);
		}
		if (string.IsNullOrEmpty(text) && Environment.Is64BitOperatingSystem)
		{
			text = SearchCommonFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), nltHelper);
		}
		if (string.IsNullOrEmpty(text))
		{
			text = SearchProgramFolder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), nltHelper);
		}
		if (string.IsNullOrEmpty(text) && Environment.Is64BitOperatingSystem)
		{
			text = SearchProgramFolder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), nltHelper);
		}
		return text;
	}

	private string SearchCommonFolder(string folder, aq nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = SearchVendorFolder(Path.Combine(folder, StringTable.wd(1285507960)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = SearchVendorFolder(Path.Combine(folder, StringTable.wd(1285507946)), nltHelper);
			}
		}
		return text;
	}

	private string SearchVendorFolder(string folder, aq nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(folder, nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ReadPathFromIni(Path.Combine(folder, StringTable.wd(1285507972), StringTable.wd(1285508021)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ReadPathFromIni(Path.Combine(folder, StringTable.wd(1285507972), StringTable.wd(1285508005)), nltHelper);
			}
		}
		return text;
	}

	/// <summary>
	/// A missing INI gives an empty result. The value read is treated as a folder and resolved like
	/// the other search places. Values over 65535 characters are truncated by the API.
	/// </summary>
	private string ReadPathFromIni(string iniPath, aq nltHelper)
	{
		if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder(65535);
		GetPrivateProfileString(StringTable.wd(1285508053), StringTable.wd(1285508036), string.Empty, stringBuilder, 65535, iniPath);
		return ResolveLibrary(stringBuilder.ToString(), nltHelper);
	}

	private string SearchProgramFolder(string folder, aq nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(Path.Combine(folder, StringTable.wd(1285508084)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(Path.Combine(folder, StringTable.wd(1285508077)), nltHelper);
			}
		}
		return text;
	}

	private string ResolveLibrary(string folder, aq nltHelper)
	{
		if (!string.IsNullOrEmpty(folder))
		{
			// The file name depends on the helper kind and on process bitness, because a process
			// can only load a DLL of its own bitness.
			string text = (nltHelper != aq.Alternate) ? ((!Environment.Is64BitProcess) ? Path.Combine(folder, StringTable.wd(1285507657)) : Path.Combine(folder, StringTable.wd(1285507666))) : ((!Environment.Is64BitProcess) ? Path.Combine(folder, StringTable.wd(1285507640)) : Path.Combine(folder, StringTable.wd(1285507598)));
			// A path is returned only if the file exists, so callers can treat an empty result as
			// "try the next place".
			if (File.Exists(text))
			{
				return text;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Frees any module already loaded, so calling Initialize again replaces the library instead of
	/// leaking the old handle.
	/// </summary>
	public void Initialize(string nltPath, string workingDir, aq nltHelper)
	{
		Unload();
		if (string.IsNullOrWhiteSpace(nltPath) || !File.Exists(nltPath))
		{
			throw new NativeLoadException(ErrorCode.FileNotFound, nltPath);
		}
		moduleHandle = LoadLibrary(nltPath);
		if (moduleHandle == IntPtr.Zero)
		{
			throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
		}
		try
		{
			IntPtr acquireProc = GetProcAddress(moduleHandle, StringTable.wd(1285507680));
			IntPtr releaseProc = GetProcAddress(moduleHandle, StringTable.wd(1285507730));
			if (acquireProc == IntPtr.Zero || releaseProc == IntPtr.Zero)
			{
				throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
			}
			try
			{
				// Only the delegate pair for the current process bitness is set here; the other
				// pair stays null, and Acquire and Release pick the same pair.
				if (Environment.Is64BitProcess)
				{
					acquire64 = (AcquireDelegate64)Marshal.GetDelegateForFunctionPointer(acquireProc, typeof(AcquireDelegate64));
					release64 = (ReleaseDelegate64)Marshal.GetDelegateForFunctionPointer(releaseProc, typeof(ReleaseDelegate64));
				}
				else
				{
					acquire32 = (AcquireDelegate32)Marshal.GetDelegateForFunctionPointer(acquireProc, typeof(AcquireDelegate32));
					release32 = (ReleaseDelegate32)Marshal.GetDelegateForFunctionPointer(releaseProc, typeof(ReleaseDelegate32));
				}
			}
			catch
			{
				throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
			}
			// Session stays null until the first channel returns, so if that call fails, Unload
			// skips the closing call and only frees the library.
			session = null;
			BinaryStream channel = CreateChannel(StringTable.wd(1285507712), false);
			channel.avu(1u);
			channel.abd(workingDir);
			channel.abd(nltPath);
			channel.abd(FindInstallPath(nltHelper));
			channel.awo();
			session = channel.awd();
		}
		catch
		{
			Unload();
			throw;
		}
	}

	public void Unload()
	{
		if (moduleHandle == IntPtr.Zero)
		{
			return;
		}
		// The closing call goes out while the module is still loaded, because the channel calls
		// into it; it is skipped when no session was opened.
		if (session != null)
		{
			BinaryStream channel = CreateChannel(StringTable.wd(1285507762), true);
			channel.awo();
		}
		FreeLibrary(moduleHandle);
		moduleHandle = IntPtr.Zero;
		acquire32 = null;
		release32 = null;
		acquire64 = null;
		release64 = null;
		session = null;
	}

	public string QueryText()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507746), false);
		channel.awo();
		return channel.awb();
	}

	public void SendText(string text)
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507795), false);
		channel.abd(text);
		channel.awo();
	}

	public PageClient QueryPayload()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507777), false);
		channel.awo();
		byte[] data = channel.awd();
		return new PageClient(this, data);
	}

	public RecordStore QueryConnection()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507832), false);
		channel.awo();
		byte[] data = channel.awd();
		return new RecordStore(this, data);
	}

	public ResponseBlock QueryDetails()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285508368), false);
		channel.awo();
		byte[] data = channel.awd();
		return new ResponseBlock(this, data);
	}

	private BinaryStream CreateChannel(string name, bool isDispose)
	{
		return CreateChannel(name, null, isDispose);
	}

	public BinaryStream CreateChannel(string name, byte[] payload, bool isDispose)
	{
		// Every call except the closing one needs a loaded module; without one this throws
		// NotInitialized instead of calling through null delegates.
		if (moduleHandle == IntPtr.Zero && !isDispose)
		{
			throw new NativeLoadException(ErrorCode.NotInitialized, string.Empty);
		}
		return new BinaryStream(this, session, payload, name, isDispose);
	}

	public IntPtr Acquire(IntPtr handle)
	{
		IntPtr result;
		if (Environment.Is64BitProcess)
		{
			result = (IntPtr)(long)acquire64((ulong)handle.ToInt64());
		}
		else
		{
			uint value = (uint)handle.ToInt32();
			uint num = acquire32(value);
			result = (IntPtr)(int)num;
		}
		return result;
	}

	public void Release(IntPtr handle)
	{
		if (Environment.Is64BitProcess)
		{
			release64((ulong)handle.ToInt64());
			return;
		}
		uint value = (uint)handle.ToInt32();
		release32(value);
	}
}
