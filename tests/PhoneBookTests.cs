using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ElveTro;
using Xunit;

// SIM phone book (PhoneBookManager over the modem stand-in; the port it takes for the modem
// kind is owner.poManager's list over the SetupAPI stand-in) and the PC phone book (pc.pbl in Personal).
// The SIM read takes AT^CPBR or AT+CPBR by the static Form1.selectedModem: not in parallel with Form1Tests.
[Collection("Form1.selectedModem")]
public class PhoneBookTests
{
    static PhoneBookTests()
    {
        string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../ElveTro/data/");
        Program.staticStrings = File.ReadAllLines(root + "en");
        // PortsManager and PhoneBookManager read modems.txt and pc.pbl beside the running exe, here the test host's
        string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
        foreach (string n in new[] { "modems.txt", "pc.pbl" })
            if (!File.Exists(Path.Combine(exeDir, n)))
                File.Copy(root + n, Path.Combine(exeDir, n));
    }

    // index in the device table: 0 Huawei (COM5), 1 ZTE (COM6); the window lives on a UI thread (Ui)
    static Form1 owner(int index)
    {
        Form1 f = Ui.Make(() => new Form1());
        f.poManager = new PortsManager();
        f.listBox1SelectedIndex = index;
        Form1.selectedModem = new Ras.DeviceInfo();
        Form1.selectedModem.DeviceName = f.poManager.getAvailablePorts()[index];
        Form1.selectedModem.DeviceType = "modem";
        return f;
    }

    static void until(Func<bool> f, int sec)
    {
        for (int i = 0; i < sec * 10 && !f(); i++)
            Thread.Sleep(100);
        Assert.True(f());
    }

    // reads the whole SIM book again into an emptied list
    static string[] read(PhoneBookManager pb, int count)
    {
        pb.simPhoneBook.Clear();
        pb.renewSimList();
        Assert.True(pb.simBookUpdater.Join(15000));
        until(() => pb.simPhoneBook.Count >= count, 5);
        return pb.simPhoneBook.OrderBy(e => e.id).Select(e => e.id + " " + e.number + " " + e.type + " " + e.name).ToArray();
    }

    static void sizeInfo(PhoneBookManager pb)
    {
        Thread t = new Thread(pb.getSizeInfo);
        t.IsBackground = true;
        t.Start();
        Assert.True(t.Join(10000));
    }

    static void write(string path, params PhoneBookEntry[] entries)
    {
        using (StreamWriter w = new StreamWriter(path))
            new XmlSerializer(typeof(List<PhoneBookEntry>)).Serialize(w, entries.ToList());
    }

    static string[] pc(PhoneBookManager pb)
    {
        return pb.pcPhoneBook.OrderBy(e => e.id).Select(e => e.id + " " + e.number + " " + e.name).ToArray();
    }

    [Fact]
    public void HuaweiSimBookReadAddDeleteSurviveReRead()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Form1 f = owner(0);
            Connection c = new Connection(sim.Port);
            PhoneBookManager pb = new PhoneBookManager(c, false, "", f);
            c.startListening();
            try
            {
                sizeInfo(pb);
                Assert.Equal("250 40 20", pb.simStorageSize + " " + pb.maxNameL + " " + pb.maxNumberL);
                Assert.Equal(new[] { "1 05321234567 129 Ayşe Öztürk", "2 +905337654321 145 Mehmet Can", "3 05441112233 129 Şükrü Çağlar" },
                             read(pb, 3));
                // a name that does not convert is kept as it came
                pb.receivedCommand("^CPBR: 9,\"0555\",129,\"8000G1\",1");
                Assert.Contains(pb.simPhoneBook, e => e.id == 9 && e.name == "8000G1");

                pb.addNewEntryToSim("Deniz Kaya", "05551234567");
                pb.addNewEntryToSim("Işık Güneş", "+905559876543");
                pb.deleteFromSim(2);
                Assert.Equal(new[] { "1 05321234567 129 Ayşe Öztürk", "3 05441112233 129 Şükrü Çağlar",
                                     "4 05551234567 129 Deniz Kaya", "5 +905559876543 146 Işık Güneş" }, read(pb, 4));
            }
            finally { c.stopListening(); c.close(); Ui.Close(f); }
        }
    }

    [Fact]
    public void ZteSizeFormatAndHexNamesWithoutTurkishLetters()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = owner(1);
            Connection c = new Connection(sim.Port);
            PhoneBookManager pb = new PhoneBookManager(c, false, "", f);
            c.startListening();
            try
            {
                sizeInfo(pb);
                // "+CPBW: (1-250),40,(128-255),20": on ZTE the third field's start becomes existingEntryNum
                Assert.Equal("250 40 20 128", pb.simStorageSize + " " + pb.maxNameL + " " + pb.maxNumberL + " " + pb.existingEntryNum);
                Assert.Equal(new[] { "1 05321234567 129 Şükrü Yıldız", "2 05337654321 129 Ali Veli", "3 +905441112233 145 Gülşen Öz" },
                             read(pb, 3));
                pb.addNewEntryToSim("Ayşe Çelik", "05001112233");
                Assert.Equal("4 05001112233 129 Ayse Celik", read(pb, 4)[3]);
                // a SIM of 4 locations is full: adding says so and leaves it as it is
                pb.receivedCommand("+CPBW: (1-4),40,(128-255),20");
                read(pb, 4);
                // on the window's thread, as its add button calls it
                IAsyncResult add = f.BeginInvoke((MethodInvoker)(() => pb.addNewEntryToSim("Can Er", "05009998877")));
                MyDialogBox box = null;
                until(() => { try { box = Application.OpenForms.OfType<MyDialogBox>().FirstOrDefault(x => !x.IsDisposed && x.Controls.OfType<Label>().Any(l => l.Text == "MEMORY FULL")); } catch (InvalidOperationException) { } return box != null; }, 10);
                box.Invoke((MethodInvoker)box.Close);
                Assert.True(add.AsyncWaitHandle.WaitOne(5000));
                Assert.Equal(4, pb.simPhoneBook.Count);
            }
            finally { c.stopListening(); c.close(); Ui.Close(f); }
        }
    }

    [Fact]
    public void PcBookAddDeleteSaveAndImport()
    {
        string pbl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "pc.pbl");
        string imp = Path.GetTempFileName();
        write(pbl, new PhoneBookEntry(1, "0501", "129", "Ahmet"), new PhoneBookEntry(2, "0502", "129", "Can"),
              new PhoneBookEntry(3, "0503", "129", "Deniz"));
        write(imp, new PhoneBookEntry(7, "0507", "129", "Emre"), new PhoneBookEntry(9, "0509", "129", "Fatma"));
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Connection c = new Connection(sim.Port);
            try
            {
                PhoneBookManager pb = new PhoneBookManager(c, false, "", null);
                Assert.Equal(4, pb.addPcEntry(new PhoneBookEntry(0, "0504", "129", "Berk")));
                // Berk sorts before entries of smaller ids, which keep theirs
                pb.deleteFromPc(4);
                Assert.Equal(new[] { "1 0501 Ahmet", "2 0502 Can", "3 0503 Deniz" }, pc(pb));
                pb.deleteFromPc(new[] { 1, 3 });
                Assert.Equal(new[] { "1 0502 Can" }, pc(pb));
                pb.saveInstance();
                Assert.Equal(new[] { "1 0502 Can" }, pc(new PhoneBookManager(c, false, "", null)));
                // import: the file's entries get new ids
                Assert.Equal(new[] { "1 0507 Emre", "2 0509 Fatma" }, pc(new PhoneBookManager(c, true, imp, null)));
            }
            finally { c.close(); File.Delete(pbl); File.Delete(imp); }
        }
    }
}
