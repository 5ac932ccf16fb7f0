using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElveTro;
using Xunit;

// The main window's start - ports from the device table, the modem connect with the PIN
// check (wrong PIN, PUK after three), and the status line. Form1 runs shown on a UI thread of the
// test; its PIN dialogs are answered here.
public class Form1Tests
{
    static string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../");

    static Form1Tests()
    {
        Program.staticStrings = File.ReadAllLines(root + "ElveTro/data/en");
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ElveTro"));
        // PortsManager and PhoneBookManager read these beside the running exe, here the test host's
        foreach (string n in new[] { "modems.txt", "pc.pbl" })
            if (!File.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), n)))
                File.Copy(root + "ElveTro/data/" + n, Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), n));
    }

    // starts the window; whileLoading runs while its Load may still be showing a dialog
    static Form1 show(Action whileLoading = null)
    {
        Form1 f = null;
        ManualResetEvent shown = new ManualResetEvent(false);
        Thread t = new Thread(() => { f = new Form1(); f.Shown += delegate { shown.Set(); }; Application.Run(f); });
        t.IsBackground = true;
        t.Start();
        if (whileLoading != null)
            whileLoading();
        Assert.True(shown.WaitOne(20000));
        return f;
    }

    static T field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static void until(Func<bool> f, int sec)
    {
        for (int i = 0; i < sec * 10 && !f(); i++)
            Thread.Sleep(100);
        Assert.True(f());
    }

    // waits for the MyDialogBox showing text, types input (asking box) and presses OK
    static void answer(int text, string input = null)
    {
        MyDialogBox box = null;
        until(() => { try { box = Application.OpenForms.OfType<MyDialogBox>().FirstOrDefault(x => !x.IsDisposed && field<Label>(x, "label1").Text == Program.staticStrings[text]); } catch (InvalidOperationException) { } return box != null; }, 20);
        box.Invoke((MethodInvoker)delegate
        {
            if (input != null)
                field<TextBox>(box, "textBox1").Text = input;
            field<Button>(box, "button1").PerformClick();
        });
    }

    static string[] ports(Form1 f)
    {
        return (string[])f.Invoke((Func<string[]>)(() => field<ListBox>(f, "listBox1").Items.Cast<object>().Select(x => x.ToString()).ToArray()));
    }

    // index in the device table: 0 Huawei (COM5), 1 ZTE (COM6); Form1 opens the port by its name,
    // which is the pty link's name in the modem's folder
    static Form1 connect(ModemSim sim, int index)
    {
        Form1 f = show();
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Path.GetDirectoryName(sim.Port);
        f.Invoke((MethodInvoker)delegate { field<ListBox>(f, "listBox1").SelectedIndex = index; field<Button>(f, "button1").PerformClick(); });
        until(() => f.connection != null, 20);
        Environment.CurrentDirectory = cwd;
        return f;
    }

    static string status(Form1 f)
    {
        return (string)f.Invoke((Func<string>)(() => field<Label>(f, "statusLabel").Text));
    }

    [Fact]
    public void PortsOfSupportedModemsAreListedFromTheDeviceTable()
    {
        Form1 f = show();
        Assert.Equal(new[] { "HUAWEI Mobile Connect - 3G PC UI Interface (COM5)", "ZTE NMEA Device (COM6)" }, ports(f));
        Assert.Equal(new[] { "COM5", "COM6" }, f.poManager.comPorts);
        f.Invoke((MethodInvoker)f.Close);
        // a blank line in the modem list matches no port
        string list = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "modems.txt"), saved = File.ReadAllText(list);
        File.WriteAllText(list, saved + "\n");
        try
        {
            PortsManager pm = new PortsManager();
            pm.getAvailablePorts();
            Assert.Equal(new[] { "COM5", "COM6" }, pm.comPorts);
        }
        finally { File.WriteAllText(list, saved); }
    }

    // a missing port: the connection fails, and Connect says so and can be tried again
    [Fact]
    public void ConnectToAMissingPortSaysItCouldNotBeOpened()
    {
        Assert.ThrowsAny<IOException>(() => new Connection(Path.Combine(Path.GetTempPath(), "COM9")));
        Form1 f = show();
        f.Invoke((MethodInvoker)delegate { field<ListBox>(f, "listBox1").SelectedIndex = 0; field<Button>(f, "button1").PerformClick(); });
        answer(23);
        until(() => (bool)f.Invoke((Func<bool>)(() => field<Button>(f, "button1").Enabled)), 5);
        Assert.Null(f.connection);
        f.Invoke((MethodInvoker)f.Close);
    }

    // The SetupAPI stand-in reads its table once per process, so the check runs in a child test
    // run whose table has no "Ports" class.
    [Fact]
    public void UnknownPortsClassSaysThePortsCouldNotBeListed()
    {
        string table = Environment.GetEnvironmentVariable("SETUPAPI_TABLE");
        if (table.EndsWith("noports.txt"))
        {
            Form1 f = show(() => answer(60));
            Assert.Empty(ports(f));
            f.Invoke((MethodInvoker)f.Close);
            return;
        }
        string noPorts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "noports.txt");
        File.WriteAllText(noPorts, "class|{4d36e96c-e325-11ce-bfc1-08002be10318}|MEDIA|Sound\n");
        ProcessStartInfo psi = new ProcessStartInfo("dotnet", "test \"" + root + "tests/Tests.csproj\" --no-build --filter FullyQualifiedName=Form1Tests.UnknownPortsClassSaysThePortsCouldNotBeListed");
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.EnvironmentVariables["SETUPAPI_TABLE"] = noPorts;
        Process p = Process.Start(psi);
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        File.Delete(noPorts);
        Assert.True(p.ExitCode == 0 && output.Contains("Passed:     1"), output);
    }

    [Fact]
    public void ConnectRefusesAWrongPinThenTheStatusLineShowsOperatorSignalAndNetworkType()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Form1 f = connect(sim, 0);
            answer(18, "0000");
            answer(21);
            answer(18, "1234");
            until(() => status(f).Contains("TURKCELL") && status(f).Contains("17/31") && status(f).Contains(Program.staticStrings[28] + "3G"), 60);
            Assert.Equal("HUAWEI Mobile Connect - 3G PC UI Interface (COM5)", Form1.selectedModem.DeviceName);
            f.Invoke((MethodInvoker)f.Close);
        }
    }

    [Fact]
    public void ThreeWrongPinsLeadToThePukAndANewPin()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = connect(sim, 1);
            for (int i = 0; i < 3; i++)
            {
                answer(18, "0000");
                answer(21);
            }
            answer(19, "87654321");
            answer(20, "1111");
            until(() => status(f).Contains("TURKCELL"), 60);
            Assert.Contains("pin=1111", File.ReadAllLines(sim.SimFile));
            Assert.IsType<ZTEOperatorManager>(f.opManager);
            f.Invoke((MethodInvoker)f.Close);
        }
    }
}
