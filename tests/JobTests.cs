using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

public class JobTests
{
    [Fact]
    public void MainWindowStartsEveryJobAndConnects()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new AppHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        using (var form = new MainForm(host))
        {
            var entries = form.Menu.Items.Cast<ToolStripMenuItem>().Select(i => i.Text).ToArray();
            Assert.Equal(new[] { "Connect engine", "About", "Options", "List edit", "Series numbers", "Report", "Transfer", "Tag selection", "Mode and time", "Setup helper" }, entries);
            form.Menu.Items[0].PerformClick();
            Assert.NotNull(host.atw().aum());
            host.Interactive = false;
        }
    }

    [Fact]
    public void SetupHelperRunsEachMode()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new AppHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        var settings = new AppSettings(host);
        settings.adu(ModeTarget.Scheduled);
        Func<ImportMode2, SetupRunner> run = mode => { var r = new SetupRunner(host, mode); r.SetSettings(settings); Assert.True(r.Run(), r.GetLastError()); return r; };
        run(ImportMode2.Setup);
        Assert.True(File.Exists("setup.marker"));
        var remove = new SetupRunner(host, ImportMode2.Remove); remove.SetSettings(settings); Assert.True(remove.Run());
        var verify = new SetupRunner(host, ImportMode2.Verify); verify.SetSettings(settings);
        // With the marker removed, Verify fails with its message.
        Assert.False(verify.Run());
        Assert.Equal(StringTable.wd(1285538520), verify.GetLastError());
    }

    [Fact]
    public void SmtpFailureGivesStatusMessage()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var sender = new SmtpMailSender { Host = "127.0.0.1", Port = port, FromAddress = "a@b.example", Recipients = "c@d.example", Subject = "s", Body = "b" };
        Assert.False(sender.SendMessage());
        Assert.False(string.IsNullOrEmpty(sender.StatusMessage));
    }
}
