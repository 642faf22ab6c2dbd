/*
 * Starts the Windows Forms message loop on a main form built around one AppHost.
 */
using System;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var host = new AppHost();

        Application.Run(new MainForm(host));
    }
}
