/*
 * Drives the program's windows and jobs end to end. Each job is started either from MainForm's
 * menu or by calling its class directly. Its modal dialog is handled by a WinForms Timer that
 * WhenShown starts beforehand, because ShowDialog blocks until the dialog closes while still
 * running the message loop that fires the timer. Find and Field locate controls inside a dialog,
 * and NewFolder gives each AppHost a fresh work folder path. The assertions then check what the
 * job saved or returned after its dialog closed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

public class JobTests
{
    /// <summary>Runs act on the dialog of type T (that which picks, if given) once its modal loop shows it.</summary>
    private static Timer WhenShown<T>(Action<T> act, Func<T, bool> which = null) where T : Form
    {
        // This is the WinForms timer, so its ticks run on the UI thread inside whichever modal
        // loop is active; it polls every 50 ms.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Visible skips forms that exist but are not shown yet; which tells apart forms of one
            // type, such as a message window over the About window.
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f)));
            if (form == null) return;
            // The timer is disposed before act runs, so a dialog opened by act, whose own modal
            // loop keeps pumping ticks, cannot make act run twice.
            timer.Dispose();
            act(form);
        };
        timer.Start();
        // Callers may dispose the returned timer to cancel it if the dialog never appears.
        return timer;
    }

    private static T Find<T>(Control parent) where T : Control
    {
        foreach (Control child in parent.Controls)
        {
            // Searches depth-first in Controls order: the first match wins, and null means there
            // is none.
            T found = child as T ?? Find<T>(child);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>The control beside the label of a field dialog's field.</summary>
    private static Control Field(Form dialog, string name)
    {
        var table = Find<TableLayoutPanel>(dialog);
        // Depends on AddField placing each control right after its label; First throws if no label
        // has that text.
        return table.Controls[table.Controls.IndexOf(table.Controls.OfType<Label>().First(l => l.Text == name)) + 1];
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens; the folder itself is not created here.
    /// </summary>
    internal static string NewFolder() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); }

    /// <summary>Clicks a main window entry (or its item), with act run on the dialog it opens.</summary>
    private static void FromMenu<T>(AppHost host, int entry, int item, Action<T> act) where T : Form
    {
        using (var form = new MainForm(host))
        {
            host.Interactive = false;
            // The timer is started before the click, because PerformClick only returns after the
            // dialog closes.
            WhenShown(act);
            // entry indexes the top menu in the order checked below, item indexes its drop-down,
            // and a negative item clicks the entry itself.
            var menu = (ToolStripMenuItem)form.Menu.Items[entry];
            (item < 0 ? menu : menu.DropDownItems[item]).PerformClick();
        }
    }

    [Fact]
    public void MainWindowStartsEveryJobAndConnects()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new AppHost(NewFolder());
        using (var form = new MainForm(host))
        {
            var entries = form.Menu.Items.Cast<ToolStripMenuItem>().Select(i => i.Text).ToArray();
            // FromMenu's indices follow this order: 1 is About, 2 Options, 5 Report and 8 Mode and
            // time.
            Assert.Equal(new[] { "Connect engine", "About", "Options", "List edit", "Series numbers", "Report", "Transfer", "Tag selection", "Mode and time", "Setup helper" }, entries);
            // Clicking Connect engine is expected to leave the session with a store.
            form.Menu.Items[0].PerformClick();
            Assert.NotNull(host.GetSession().GetStore());
            host.Interactive = false;
        }
    }

    [Fact]
    public void SetupHelperRunsEachMode()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new AppHost(NewFolder());
        var settings = new AppSettings(host);
        settings.SetTarget(ModeTarget.Scheduled);
        // When a run fails, its last error becomes the assertion message.
        Func<SetupMode, SetupRunner> run = mode => { var r = new SetupRunner(host, mode); r.SetSettings(settings); Assert.True(r.Run(), r.GetLastError()); return r; };
        run(SetupMode.Setup);
        // A relative path, resolved against the current directory set above.
        Assert.True(File.Exists("setup.marker"));
        // Remove runs between Setup and Verify, so Verify finds the marker gone.
        var remove = new SetupRunner(host, SetupMode.Remove); remove.SetSettings(settings); Assert.True(remove.Run());
        var verify = new SetupRunner(host, SetupMode.Verify); verify.SetSettings(settings);
        // With the marker removed, Verify fails with its message.
        Assert.False(verify.Run());
        Assert.Equal(StringTable.wd(1285538520), verify.GetLastError());
    }

    [Fact]
    public void SmtpFailureGivesStatusMessage()
    {
        // Port 0 lets the system choose a free port, and stopping the listener leaves nothing on
        // it, so sending cannot connect.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var sender = new SmtpMailSender { Host = "127.0.0.1", Port = port, FromAddress = "a@b.example", Recipients = "c@d.example", Subject = "s", Body = "b" };
        Assert.False(sender.SendMessage());
        Assert.False(string.IsNullOrEmpty(sender.StatusMessage));
    }

    [Fact]
    public void AboutShowsTheAssemblyVersionAndCopyright()
    {
        var host = new AppHost(NewFolder());
        string[] texts = null;
        int messages = 0;
        FromMenu<AboutForm>(host, 1, -1, d =>
        {
            // The label texts are copied while the dialog is still open.
            texts = d.Controls.OfType<Label>().Select(l => l.Text).ToArray();
            // The licence link shows the licence text in a message; the Project button opens the web page instead.
            host.Interactive = true;
            var link = (LinkLabel)d.Controls["llLicense"];
            // which excludes AboutForm, so only a newly shown form is counted and closed, which
            // lets the click handler return.
            Func<Timer> countMessage = () => WhenShown<Form>(m => { messages++; m.Close(); }, m => !(m is AboutForm));
            using (countMessage())
                typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            using (countMessage())
                try { Find<ToolStrip>(d).Items["tsbProjectPage"].PerformClick(); } catch (System.ComponentModel.Win32Exception) { }
            host.Interactive = false;
            Find<ToolStrip>(d).Items["tsbOk"].PerformClick();
        });
        // Exactly one message in all: one from the licence link and none from the project button.
        Assert.Equal(1, messages);
        var assembly = typeof(MainForm).Assembly;
        Assert.Contains(assembly.GetName().Version.ToString(), texts);
        Assert.Contains("Copyright: " + assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false).Cast<System.Reflection.AssemblyCopyrightAttribute>().Single().Copyright, texts);
    }

    [Fact]
    public void ListEditChangesDeletesAndAddsRows()
    {
        // "a;;b" keeps its empty middle entry, and an empty first row adds no separator.
        var session = new ImportSession(new AppHost(NewFolder()), ImportMode.bvc, "a;;b");
        WhenShown<ImportDialog>(d =>
        {
            DataGridView grid = Find<DataGridView>(d);
            grid.Rows[2].Cells[0].Value = "b2";
            // After the edit the rows are "a", "", "b2". Removing the first row leaves "", "b2",
            // and adding "c" gives "", "b2", "c", which is saved as b2 and c with one separator.
            grid.Rows.RemoveAt(0);
            grid.Rows.Add("c");
            d.AcceptButton.PerformClick();
        });
        Assert.True(session.Run());
        Assert.Equal("b2" + StringTable.wd(1285504870) + "c", session.GetSource());
    }

    [Fact]
    public void SeriesNumbersListsReadableFiles()
    {
        var host = new AppHost(NewFolder());
        // Only a.series should be listed: b.series has text where a date belongs, and c.txt has
        // another extension.
        File.WriteAllText(Path.Combine(host.GetWorkFolder(), "a.series"), "<sgid>2026-03-04\"N-1");
        File.WriteAllText(Path.Combine(host.GetWorkFolder(), "b.series"), "<sgid>not a date\"N-2");
        File.WriteAllText(Path.Combine(host.GetWorkFolder(), "c.txt"), "<sgid>2026-03-04\"N-3");
        var importer = new LogImporter(host);
        int shown = 0;
        WhenShown<RecordPickerForm>(d => { shown = Find<DataGridView>(d).Rows.Count; d.AcceptButton.PerformClick(); });
        Assert.True(importer.RunImport());
        Assert.Equal(1, shown);
        DataRow row = importer.Table.Rows[0];
        Assert.Equal(new object[] { new DateTime(2026, 3, 4), "N-1" }, new[] { row["Date"], row["Number"] });
    }

    [Fact]
    public void TransferHandsBackTheChosenRows()
    {
        using (var f = new HostFixture())
        {
            // The lookup is for the current year, so the first lookup attempt succeeds.
            f.Insert(DataAccess.LookupTable, "ID", 1, "Year", DateTime.Now.Year);
            f.Insert(StringTable.wd(1285501861), "Name", "x");
            f.Insert(StringTable.wd(1285501861), "Name", "y");
            var request = new TransferRequest(f.Host, ImportMode.First, false);
            // Both rows are selected before OK, so two rows come back.
            WhenShown<TransferDialog>(d => { Find<DataGridView>(d).SelectAll(); d.AcceptButton.PerformClick(); });
            Assert.True(request.ShowConfirmDialog());
            Assert.Equal(2, request.GetSelectedRows().Length);
        }
    }

    [Fact]
    public void TagSelectionHandsBackTheChosenSerials()
    {
        using (var f = new HostFixture())
        {
            // Sorted by symbol the rows are AAA, BBB, CCC, so grid rows 1 and 2 are BBB (40) and
            // CCC (77), which gives "40;77".
            foreach (var row in new[] { new object[] { "BBB", 40 }, new object[] { "AAA", 12 }, new object[] { "CCC", 77 } })
                f.Insert(StringTable.wd(1285512201), "symbol", row[0], "serial", row[1]);
            var selection = new TagSelection(f.Host);
            // Rows are sorted by symbol; the picked ones come back in that order.
            WhenShown<SelectionForm>(form =>
            {
                DataGridView grid = Find<LcdGrid.LCGrid>(form).dgwMain;
                // Starts from an empty selection, so only the two rows set next are picked.
                grid.ClearSelection();
                grid.Rows[2].Selected = grid.Rows[1].Selected = true;
                // Clicking "zu" must close the form with OK, since ShowFilterDialog is then
                // expected to return true.
                Find<ToolStrip>(form).Items["zu"].PerformClick();
            });
            Assert.True(selection.ShowFilterDialog());
            Assert.Equal("40;77", selection.GetSelectedTags());
            // With nothing picked, the current row, the first symbol, is used.
            WhenShown<SelectionForm>(form => { Find<LcdGrid.LCGrid>(form).UnSelectAll(); Find<ToolStrip>(form).Items["zu"].PerformClick(); });
            Assert.True(selection.ShowFilterDialog());
            // "12" is the serial of AAA, the first row after sorting.
            Assert.Equal("12", selection.GetSelectedTags());
        }
    }

    [Fact]
    public void OptionsDialogSavesWhatWasChosen()
    {
        var host = new AppHost(NewFolder());
        // The field names are the PreferenceSet property names that SettingsForm uses as labels.
        FromMenu<SettingsForm>(host, 2, -1, d => { ((CheckBox)Field(d, "AutoStart")).Checked = false; ((ComboBox)Field(d, "Density")).SelectedItem = ChoiceIndex.Note; d.AcceptButton.PerformClick(); });
        // The saved file's text is loaded into a new PreferenceSet to check what was stored.
        var options = new PreferenceSet(host, File.ReadAllText(host.GetWorkFolder() + "options.ini"));
        Assert.True(options.LoadSettings());
        Assert.Equal(ChoiceIndex.Note, options.Density);
    }

    [Fact]
    public void ReportSettingsAreSavedAndReadBack()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new AppHost(NewFolder());
        var exporter = new ReportExporter(host, false);
        // Removes any file left by an earlier run, so only this dialog's values are loaded; the
        // file is deleted again at the end.
        File.Delete(exporter.ComposeFilePath());
        // Menu entry 5, item 0 opens the report settings; the field names are the getter names
        // without Get.
        FromMenu<SettingsForm3>(host, 5, 0, d => { Field(d, "SourceFilter").Text = "typed"; ((CheckBox)Field(d, "RequireRegion")).Checked = ((CheckBox)Field(d, "UseDateRange")).Checked = false; d.AcceptButton.PerformClick(); });
        Assert.True(exporter.LoadSettings());
        Assert.Equal("typed", exporter.GetSourceFilter());
        Assert.False(exporter.GetRequireRegion());
        Assert.False(exporter.GetUseDateRange());
        // A saved file that cannot be read gives the load error with its path.
        using (new FileStream(exporter.ComposeFilePath(), FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.False(exporter.LoadSettings());
        Assert.Equal(string.Format(StringTable.wd(1285521343), exporter.ComposeFilePath()), exporter.GetErrorMessage());
        File.Delete(exporter.ComposeFilePath());
    }

    [Fact]
    public void ModeAndTimeDialogSavesTheMode()
    {
        var host = new AppHost(NewFolder());
        // The saved time of day is kept when only the mode is changed.
        new AppSettings(host).SetTime(new DateTime(2000, 1, 1, 7, 30, 0));
        // Picks the second mode entry and clicks the first toolbar item; the assertions then
        // expect Scheduled to be saved.
        FromMenu<SettingsForm2>(host, 8, -1, d => { Find<ComboBox>(d).SelectedIndex = 1; Find<ToolStrip>(d).Items[0].PerformClick(); });
        // The values are written through one AppSettings and read through fresh ones, so they must
        // come from storage.
        Assert.Equal(ModeKind.Scheduled, new AppSettings(host).GetMode());
        Assert.Equal(new TimeSpan(7, 30, 0), new AppSettings(host).GetTime().TimeOfDay);
    }
}
