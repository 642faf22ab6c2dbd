using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// What every job reaches through its owner: the data session on the engine, the availability
/// checks, the status line, the mail settings, messages, folders and the cancel flag.
/// </summary>
internal sealed class AppHost : IDisposable
{
    private readonly List<string> tempFiles = new List<string>();
    private readonly string workFolder;
    private readonly DataSession session;
    private readonly Availability availability;
    private readonly StatusLine status = new StatusLine();
    private MailSettings mail;

    /// <summary>False where no user answers: messages are not shown then.</summary>
    public bool Interactive;
    public volatile bool CancelRequested;
    public readonly NativeBridge Bridge = new NativeBridge();

    public AppHost() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program")) { }

    public AppHost(string workFolder)
    {
        Directory.CreateDirectory(workFolder);
        this.workFolder = AppServices.Helpers.WithSeparator(workFolder);
        session = new DataSession(this);
        availability = new Availability(this);
    }

    /// <summary>The engine library: EnginePath in the work folder's engine.ini, else the one beside the program.</summary>
    public string EnginePath
    {
        get { return new IniFile(GetWorkFolder() + "engine.ini").ReadString("Engine", "Path", GetProgramFolder() + "libengine.so"); }
    }

    public RecordStore Store { get; private set; }

    /// <summary>Loads the engine and opens the data session on it.</summary>
    public void Connect()
    {
        Bridge.Initialize(EnginePath, GetWorkFolder(), NltHelper.Default);
        Store = Bridge.QueryConnection();
    }

    public DataSession GetSession() { return session; }
    public Availability GetAvailability() { return availability; }
    public StatusLine GetStatusLine() { return status; }
    public MailSettings GetMailSettings() { return mail ?? (mail = new MailSettings(GetWorkFolder() + "mail.ini")); }

    public string GetWorkFolder() { return workFolder; }
    public string GetProgramFolder() { return AppServices.Helpers.WithSeparator(AppDomain.CurrentDomain.BaseDirectory); }
    public List<string> GetTempFiles() { return tempFiles; }
    public bool IsCancelRequested() { return CancelRequested; }

    /// <summary>True when neither external mail program is beside the program, so mail goes by SMTP.</summary>
    public bool HasNoMailProgram()
    {
        return !File.Exists(GetProgramFolder() + StringTable.wd(1285491592)) && !File.Exists(GetProgramFolder() + StringTable.wd(1285491611));
    }

    public void ShowError(string message, bool fromWorker) { ShowMessageBox(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, fromWorker); }
    public void ShowInformation(string message, bool fromWorker) { ShowMessageBox(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, fromWorker); }
    public void ShowInformation(string message) { ShowInformation(message, false); }

    /// <summary>Shows a message; without a user the answer is Yes (or OK).</summary>
    public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool fromWorker)
    {
        if (!Interactive) return buttons == MessageBoxButtons.OK ? DialogResult.OK : DialogResult.Yes;
        return MessageBox.Show(text, caption, buttons, icon);
    }

    /// <summary>Closes the engine and deletes the temporary files.</summary>
    public void Dispose()
    {
        Bridge.Unload();
        foreach (string file in tempFiles)
        {
            try { File.Delete(file); } catch (IOException) { }
        }
        tempFiles.Clear();
    }
}

/// <summary>The open data session: its name and period, and the engine store behind it.</summary>
internal sealed class DataSession
{
    private readonly AppHost host;
    public DataSession(AppHost host) { this.host = host; }

    public string GetUserName() { return Environment.UserName; }
    public string GetSenderAddress() { return host.GetMailSettings().GetFromAddress(); }
    public int GetYear() { return DateTime.Now.Year; }
    public string GetName() { return Environment.MachineName; }
    public void Begin() { host.GetStatusLine().SetText(GetName()); }
    public void Commit() { GetStore().Commit(); }
    public RecordStore GetStore() { return host.Store; }
    /// <summary>The engine table that ImportSource reads.</summary>
    public string GetSourceTable() { return "Source"; }
}

/// <summary>Checks before a job: a question to the user, or whether the engine holds its data.</summary>
internal sealed class Availability
{
    private readonly AppHost host;
    public Availability(AppHost host) { this.host = host; }

    public CheckResult Ask(string question)
    {
        return host.ShowMessageBox(question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) == DialogResult.Yes ? CheckResult.Available : CheckResult.NotAvailable;
    }

    public bool HasLookup(int year) { return host.Store != null && DataAccess.FindLookup(host.Store, year) != null; }
    public CheckResult HasPrimaryTable() { return HasRows(StringTable.wd(1285491621)); }
    public CheckResult HasSecondaryTable() { return HasRows(StringTable.wd(1285491217)); }
    public CheckResult HasCombinedTable() { return HasRows(StringTable.wd(1285491202)); }
    public bool HasLinkTable() { return HasRows(StringTable.wd(1285492216)) == CheckResult.Available; }
    public CheckResult HasFirstTable() { return HasRows(StringTable.wd(1285501861)); }
    public CheckResult HasSecondTable() { return HasRows(StringTable.wd(1285501894)); }
    public CheckResult HasThirdTable() { return HasRows(StringTable.wd(1285501896)); }
    public CheckResult HasSourceTable() { return HasRows(host.GetSession().GetSourceTable()); }

    private CheckResult HasRows(string table)
    {
        return host.Store != null && host.Store.ExecuteCount(table) > 0 ? CheckResult.Available : CheckResult.NotAvailable;
    }
}

/// <summary>The status line; Changed tells the window.</summary>
internal sealed class StatusLine
{
    public string Text { get; private set; }
    public event EventHandler Changed;
    public void SetText(string text)
    {
        Text = text;
        if (Changed != null) Changed(this, EventArgs.Empty);
    }
}

/// <summary>The mail settings, kept in an INI file in the work folder.</summary>
internal sealed class MailSettings
{
    private const string Section = "Mail";
    private readonly IniFile file;
    private string error;

    public MailSettings(string path) { file = new IniFile(path); }

    public ConnectionKind GetConnectionKind() { return (ConnectionKind)file.ReadInt(Section, "Kind", 0); }
    public bool UsesFirstProgram() { return file.ReadInt(Section, "Program", 0) != 0; }
    public int GetPort() { return file.ReadInt(Section, "Port", 25); }
    public bool UsesSsl() { return file.ReadInt(Section, "Ssl", 0) != 0; }
    public bool UsesAuthentication() { return file.ReadInt(Section, "Authenticate", 0) != 0; }
    public bool ValidatesCertificates() { return file.ReadInt(Section, "ValidateCertificates", 1) != 0; }
    public string GetHost() { return file.ReadString(Section, "Host", "127.0.0.1"); }
    public string GetFromAddress() { return file.ReadString(Section, "From", string.Empty); }
    public string GetFromName() { return file.ReadString(Section, "FromName", string.Empty); }
    public string GetUserName() { return file.ReadString(Section, "User", string.Empty); }
    public string GetPassword() { return file.ReadString(Section, "Password", string.Empty); }
    public string GetError() { return error; }

    public void SetFromAddress(string fromAddress) { file.WriteString(Section, "From", fromAddress); }

    /// <summary>Checks that a host and a sender are set; GetError() tells what is missing.</summary>
    public bool Validate()
    {
        error = string.IsNullOrEmpty(GetHost()) ? "No mail host is set." : string.IsNullOrEmpty(GetFromAddress()) ? "No sender address is set." : null;
        return error == null;
    }
}
