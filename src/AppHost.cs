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
        this.workFolder = AppServices.br.xt(workFolder);
        session = new DataSession(this);
        availability = new Availability(this);
    }

    public string TempPath { get { return uo(); } }

    /// <summary>The engine library: EnginePath in the work folder's engine.ini, else the one beside the program.</summary>
    public string EnginePath
    {
        get { return new IniFile(uo() + "engine.ini").ReadString("Engine", "Path", un() + "libengine.so"); }
    }

    public RecordStore Store { get; private set; }

    /// <summary>Loads the engine and opens the data session on it.</summary>
    public void Connect()
    {
        Bridge.Initialize(EnginePath, uo(), aq.Default);
        Store = Bridge.QueryConnection();
    }

    public DataSession atw() { return session; }
    public Availability atx() { return availability; }
    public StatusLine aty() { return status; }
    public MailSettings atz() { return mail ?? (mail = new MailSettings(uo() + "mail.ini")); }

    public string uo() { return workFolder; }
    public string un() { return AppServices.br.xt(AppDomain.CurrentDomain.BaseDirectory); }
    public List<string> aua() { return tempFiles; }
    public bool atv() { return CancelRequested; }

    /// <summary>True when neither external mail program is beside the program, so mail goes by SMTP.</summary>
    public bool auc()
    {
        return !File.Exists(un() + StringTable.wd(1285491592)) && !File.Exists(un() + StringTable.wd(1285491611));
    }

    public void uo(string message, bool fromWorker) { un(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, fromWorker); }
    public void ShowMessage(string message, bool fromWorker) { uo(message, fromWorker); }
    public void auh(string message, bool fromWorker) { un(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, fromWorker); }
    public void aui(string caption) { auh(caption, false); }

    /// <summary>Shows a message; without a user the answer is Yes (or OK).</summary>
    public DialogResult un(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool fromWorker)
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

    public string vk() { return Environment.UserName; }
    public string vl() { return host.atz().hk(); }
    public int vq() { return DateTime.Now.Year; }
    public string vs() { return Environment.MachineName; }
    public void auo() { host.aty().lu(vs()); }
    public void aun() { aum().Commit(); }
    public RecordStore aum() { return host.Store; }
    /// <summary>The engine table that ImportSource reads.</summary>
    public string auj() { return "Source"; }
}

/// <summary>Checks before a job: a question to the user, or whether the engine holds its data.</summary>
internal sealed class Availability
{
    private readonly AppHost host;
    public Availability(AppHost host) { this.host = host; }

    public CheckResult aso(string question)
    {
        return host.un(question, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) == DialogResult.Yes ? CheckResult.Available : CheckResult.NotAvailable;
    }

    public bool ast(int period) { return host.Store != null && DataAccess.abj(host.Store, period) != null; }
    public CheckResult asm() { return Has(StringTable.wd(1285491621)); }
    public CheckResult pu() { return Has(StringTable.wd(1285491217)); }
    public CheckResult asr() { return Has(StringTable.wd(1285491202)); }
    public bool asn() { return Has(StringTable.wd(1285492216)) == CheckResult.Available; }
    public CheckResult qs() { return Has(StringTable.wd(1285501861)); }
    public CheckResult qr() { return Has(StringTable.wd(1285501894)); }
    public CheckResult pw() { return Has(StringTable.wd(1285501896)); }
    public CheckResult ql() { return Has(host.atw().auj()); }

    private CheckResult Has(string table)
    {
        return host.Store != null && host.Store.ExecuteCount(table) > 0 ? CheckResult.Available : CheckResult.NotAvailable;
    }
}

/// <summary>The status line; Changed tells the window.</summary>
internal sealed class StatusLine
{
    public string Text { get; private set; }
    public event EventHandler Changed;
    public void lu(string text)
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

    public ConnectionKind aqs() { return (ConnectionKind)file.ReadInt(Section, "Kind", 0); }
    public bool aqt() { return file.ReadInt(Section, "Program", 0) != 0; }
    public int aqu() { return file.ReadInt(Section, "Port", 25); }
    public bool aqv() { return file.ReadInt(Section, "Ssl", 0) != 0; }
    public bool aqw() { return file.ReadInt(Section, "Authenticate", 0) != 0; }
    public bool aqx() { return file.ReadInt(Section, "ValidateCertificates", 1) != 0; }
    public string hj() { return file.ReadString(Section, "Host", "127.0.0.1"); }
    public string hk() { return file.ReadString(Section, "From", string.Empty); }
    public string hl() { return file.ReadString(Section, "FromName", string.Empty); }
    public string hm() { return file.ReadString(Section, "User", string.Empty); }
    public string hn() { return file.ReadString(Section, "Password", string.Empty); }
    public string ho() { return error; }

    public void hi(string fromAddress) { file.WriteString(Section, "From", fromAddress); }

    /// <summary>Checks that a host and a sender are set; ho() tells what is missing.</summary>
    public bool aqz()
    {
        error = string.IsNullOrEmpty(hj()) ? "No mail host is set." : string.IsNullOrEmpty(hk()) ? "No sender address is set." : null;
        return error == null;
    }
}
