using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The main window: one menu entry per job, a status line, and the report run on a worker.
/// </summary>
internal sealed class MainForm : Form
{
    private readonly AppHost host;
    private readonly MenuStrip menu = new MenuStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
    private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
    private readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
    private readonly Dictionary<ImportMode, string> lists = new Dictionary<ImportMode, string>();

    public MainForm(AppHost host)
    {
        this.host = host;
        host.Interactive = true;
        Text = Application.ProductName;
        Width = 800;
        Height = 240;
        StatusStrip strip = new StatusStrip();
        strip.Items.Add(status);
        Controls.Add(strip);
        Controls.Add(menu);
        MainMenuStrip = menu;
        host.GetStatusLine().Changed += (s, e) => ShowStatus(host.GetStatusLine().Text);
        worker.DoWork += RunReport;
        worker.ProgressChanged += (s, e) => ShowStatus((string)e.UserState);
        worker.RunWorkerCompleted += (s, e) => { if (e.Error != null) host.ShowError(e.Error.Message, false); };
        FormClosed += (s, e) => host.Dispose();

        Add(null, "Connect engine", () => { host.Connect(); ShowStatus(host.EnginePath); });
        Add(null, "About", () => { using (AboutForm form = new AboutForm { Model = new AppModel { ProgramSettings = new ProgramSettings(host) } }) form.ShowDialog(this); });
        Add(null, "Options", EditOptions);
        ToolStripMenuItem edit = Add(null, "List edit", null);
        foreach (ImportMode mode in new[] { ImportMode.bvc, ImportMode.bvm, ImportMode.bvh, ImportMode.bww, ImportMode.bvv })
            Add(edit, mode.ToString(), () => EditList(mode));
        Add(null, "Series numbers", () => new LogImporter(host).RunImport());
        ToolStripMenuItem report = Add(null, "Report", null);
        Add(report, "Settings", () => new ReportExporter(host, true).RunExport());
        Add(report, "Run", () => { if (!worker.IsBusy) worker.RunWorkerAsync(); });
        Add(report, "Cancel", () => host.CancelRequested = true);
        ToolStripMenuItem transfer = Add(null, "Transfer", null);
        foreach (ImportMode mode in new[] { ImportMode.First, ImportMode.Second, ImportMode.Third, ImportMode.DataSource, ImportMode.Custom })
            Add(transfer, mode.ToString(), () => Transfer(mode));
        Add(null, "Tag selection", SelectTags);
        Add(null, "Mode and time", () => { using (SettingsForm2 form = new SettingsForm2()) { form.SetSettings(new AppSettings(host)); form.ShowDialog(this); } });
        ToolStripMenuItem setup = Add(null, "Setup helper", null);
        foreach (SetupMode mode in Enum.GetValues(typeof(SetupMode)))
            Add(setup, mode.ToString(), () => RunSetup(mode));
    }

    public MenuStrip Menu { get { return menu; } }

    private ToolStripMenuItem Add(ToolStripMenuItem parent, string text, Action job)
    {
        ToolStripMenuItem item = new ToolStripMenuItem(text);
        if (job != null)
        {
            item.Click += (s, e) =>
            {
                try { job(); }
                catch (Exception ex) when (!(ex is OutOfMemoryException)) { host.ShowError(ex.Message, false); }
            };
        }
        (parent == null ? menu.Items : parent.DropDownItems).Add(item);
        return item;
    }

    private void ShowStatus(string text)
    {
        if (InvokeRequired) BeginInvoke((Action)(() => status.Text = text));
        else status.Text = text;
    }

    /// <summary>The options are kept as INI text in options.ini in the work folder.</summary>
    private void EditOptions()
    {
        string path = host.GetWorkFolder() + "options.ini";
        PreferenceSet options = new PreferenceSet(host, File.Exists(path) ? File.ReadAllText(path) : string.Empty);
        if (options.EditOptions()) File.WriteAllText(path, options.DataFolder);
    }

    private void EditList(ImportMode mode)
    {
        string text;
        lists.TryGetValue(mode, out text);
        ImportSession session = new ImportSession(host, mode, text);
        if (session.Run()) lists[mode] = session.GetSource();
        ShowStatus(session.GetSource());
    }

    private void Transfer(ImportMode mode)
    {
        TransferRequest request = new TransferRequest(host, mode, false);
        if (request.ShowConfirmDialog()) ShowStatus(mode + ": " + request.GetSelectedRows().Length);
    }

    private void SelectTags()
    {
        TagSelection selection = new TagSelection(host);
        if (selection.ShowFilterDialog()) ShowStatus(selection.BuildSelectionText());
    }

    private void RunSetup(SetupMode mode)
    {
        SetupRunner runner = new SetupRunner(host, mode);
        runner.SetSettings(new AppSettings(host));
        if (runner.Run()) ShowStatus(mode.ToString());
        else host.ShowError(runner.GetLastError(), false);
    }

    /// <summary>Runs the report with the saved settings, reporting progress to the status line.</summary>
    private void RunReport(object sender, DoWorkEventArgs e)
    {
        host.CancelRequested = false;
        ReportExporter exporter = new ReportExporter(host, false);
        exporter.SetWorker(worker);
        if (!exporter.LoadSettings()) host.ShowError(exporter.GetErrorMessage(), true);
        else if (!exporter.ExecuteExport() && !string.IsNullOrEmpty(exporter.GetErrorMessage())) host.ShowError(exporter.GetErrorMessage(), true);
    }
}
