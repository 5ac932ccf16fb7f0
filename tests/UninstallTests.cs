/*
 * Runs Uninstall.Program.Main on an STA thread inside the test process, after writing a settings
 * file and two shortcut files that each hold a language code. The msiexec directory is put first
 * in PATH, and its exit code comes from MSIEXEC_EXIT. While Main runs, the test polls the open
 * forms for the message box, reads its private msgbox_text and closes it so Main can return.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The uninstaller runs in this process: its Main waits for the msiexec stand-in, cleans up and
// shows its message box, which the test reads and closes. Mono has no start menu folder, so the
// desktop and quick launch shortcuts are the ones checked.
public class UninstallTests
{
    static string run(string exitCode, string lang, out string[] files)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ElveTro.sln"))) root = Path.GetDirectoryName(root);
        string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
        files = new[] {
            Path.Combine(exeDir, "userSettings"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ElveTro.lnk"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft/Internet Explorer/Quick Launch/ElveTro.lnk") };
        foreach (string f in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            // Each file holds the language code and a newline; "tr" is expected to give the
            // Turkish message and "en" the English one.
            File.WriteAllText(f, lang + "\n");
        }
        Environment.SetEnvironmentVariable("MSIEXEC_EXIT", exitCode);
        // The ':' separator is the Unix PATH format.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs/msiexec") + ":" + Environment.GetEnvironmentVariable("PATH"));
        string shown = null;
        Thread main = new Thread(() => Type.GetType("Uninstall.Program, Uninstall").GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null));
        main.SetApartmentState(ApartmentState.STA);
        main.Start();
        // Polls every 100 ms for at most 200 rounds (about 20 seconds), stopping as soon as the
        // thread ends or a message has been read.
        for (int i = 0; i < 200 && main.IsAlive && shown == null; i++)
        {
            Thread.Sleep(100);
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (box != null)
            {
                shown = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
                // Close is sent through Invoke so it runs on the thread that owns the box.
                box.Invoke(new Action(box.Close));
            }
        }
        Assert.True(main.Join(10000));
        return shown;
    }

    [Fact]
    public void RemovesSettingsAndShortcutsAndTellsInTheUsersLanguage()
    {
        string[] files;
        Assert.Equal("Uninstall complete", run("0", "en", out files));
        // None of the three files may still exist after a successful run.
        Assert.DoesNotContain(files, File.Exists);
        Assert.Equal("Kaldırma işlemi tamamlandı", run("0", "tr", out files));
    }

    [Fact]
    public void FailedRemovalKeepsEverythingAndShowsNothing()
    {
        string[] files;
        // With exit code 1602 no form opens before the thread ends, so the returned text stays
        // null.
        Assert.Null(run("1602", "en", out files));
        Assert.All(files, f => Assert.True(File.Exists(f)));
    }
}
