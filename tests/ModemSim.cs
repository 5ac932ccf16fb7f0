using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

// The product keeps modem state in static fields (flags, the selected modem, settings), so test
// classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test fixture: a Huawei or ZTE modem stand-in (stubs/modem) on a pty link COM5 or COM6 in a temp
/// folder, using a copy of the shipped SIM file. socat makes the pty and, with nofork, runs the
/// stand-in in socat's own process, so Dispose stops the stand-in itself before it deletes the folder.
/// Opening Port needs LD_PRELOAD=stubs/out/libserialshim.so in the test process.
/// </summary>
public sealed class ModemSim : IDisposable
{
    public string Port;
    public string SimFile;
    readonly string dir;
    readonly Process modem;

    public ModemSim(string kind)
    {
        string root = Path.GetDirectoryName(new Uri(typeof(ModemSim).Assembly.CodeBase).LocalPath);
        while (!File.Exists(Path.Combine(root, "ElveTro.sln")))
            root = Path.GetDirectoryName(root);
        string bin = Path.Combine(root, "stubs/modem/bin/Debug");
        dir = Path.Combine(Path.GetTempPath(), "modemsim-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        SimFile = Path.Combine(dir, "sim-" + kind + ".txt");
        File.Copy(Path.Combine(bin, "sim-" + kind + ".txt"), SimFile);
        Port = Path.Combine(dir, kind == "zte" ? "COM6" : "COM5");
        modem = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + Port + ",raw,echo=0 \"EXEC:mono "
            + Path.Combine(bin, "Modem.exe") + " --" + kind + " " + SimFile + "\",nofork") { UseShellExecute = false });
        for (int i = 0; i < 100 && !File.Exists(Port); i++)
            Thread.Sleep(50);
    }

    public void Dispose()
    {
        try
        {
            modem.Kill();
            modem.WaitForExit(5000);
        }
        catch (InvalidOperationException) { }
        Directory.Delete(dir, true);
    }
}
