using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ElveTro;
using SMSPDULib;
using Xunit;

// SIM toolkit menu (StkManager, STKOperationsForm), bulk signing (BulkSignManager) and
// campaigns (KampanyaForm) against the ZTE modem stand-in. Form1 is built as connectModem builds its
// managers but is not shown (its Load lists ports); its handle lives on a UI thread of the test (Ui), so
// its showOpForm / showTextForm / showFormI run there and their MyDialogBoxes are answered here.
public class StkTests
{
    static string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../ElveTro/data/");
    static string[] mainMenu = { "Hizmetler", "Hakkında", "Kayıt", "Bakiye Sorgula", "Oyunlar", "Toplu İmza" };

    static StkTests()
    {
        Program.staticStrings = File.ReadAllLines(data + "en");
        // PhoneBookManager (built as Form1 builds it: ZTEConversion needs it) reads pc.pbl beside the test host
        string pbl = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "pc.pbl");
        if (!File.Exists(pbl))
            File.Copy(data + "pc.pbl", pbl);
    }

    static Form1 start(ModemSim sim)
    {
        Form1 f = Ui.Make(() => new Form1());
        if (sim == null)
            return f;
        f.connection = new Connection(sim.Port);
        f.sManager = new SmsManager(f.connection);
        f.pbManager = new PhoneBookManager(f.connection, false, "", f);
        f.stkManager = new StkManager(f.connection, f);
        f.connection.startListening();
        StkManager.bulkFlag = StkManager.autoSign = false;
        return f;
    }

    static void stop(Form1 f)
    {
        if (f.connection != null) { f.connection.stopListening(); f.connection.close(); }
        Ui.Close(f);
    }

    static T field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    static void until(Func<bool> f, int sec)
    {
        for (int i = 0; i < sec * 10 && !f(); i++)
            Thread.Sleep(100);
        Assert.True(f());
    }

    // waits for the MyDialogBox showing text, types input (asking box) and presses OK
    static void answer(string text, string input = null)
    {
        MyDialogBox box = null;
        until(() => { try { box = Application.OpenForms.OfType<MyDialogBox>().FirstOrDefault(x => !x.IsDisposed && field<Label>(x, "label1").Text.Contains(text)); } catch (InvalidOperationException) { } return box != null; }, 15);
        box.Invoke((MethodInvoker)delegate
        {
            if (input != null)
                field<TextBox>(box, "textBox1").Text = input;
            field<Button>(box, "button1").PerformClick();
        });
    }

    // other test classes may show their own boxes meanwhile, so only this text counts
    static void noDialog(string text)
    {
        Thread.Sleep(1500);
        Assert.Empty(Application.OpenForms.OfType<MyDialogBox>().Where(x => !x.IsDisposed && field<Label>(x, "label1").Text.Contains(text)));
    }

    static string[] listed(STKOperationsForm op)
    {
        return (string[])op.Invoke((Func<string[]>)(() => field<ListBox>(op, "listBox1").Items.Cast<object>().Select(x => x.ToString()).ToArray()));
    }

    static void select(STKOperationsForm op, int i)
    {
        op.Invoke((MethodInvoker)delegate { field<ListBox>(op, "listBox1").SelectedIndex = i; field<Button>(op, "button1").PerformClick(); });
    }

    static STKOperationsForm mainMenuForm(Form1 f)
    {
        f.stkManager.getMainMenu();
        until(() => !StkManager.wait, 10);
        Assert.Equal("SIM Menü", f.stkManager.mainMenuTitle);
        Assert.Equal(mainMenu, f.stkManager.mainMenuArray.Select(x => x.text));
        f.showOpForm(true);
        // set once the form is shown, so its handle exists for Invoke
        until(() => f.opFormIsShown, 10);
        return field<STKOperationsForm>(f, "opForm");
    }

    [Fact]
    public void MainMenuReadAndSubMenuWalked()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = start(sim);
            try
            {
                STKOperationsForm op = mainMenuForm(f);
                Assert.Equal(mainMenu, listed(op));
                select(op, 0);
                until(() => listed(op).SequenceEqual(new[] { "Hava Durumu", "Haberler" }), 10);
                select(op, 1);
                answer("Yeni haber yok");
                // the SIM ends the session after the text: the main menu is listed again
                until(() => listed(op).SequenceEqual(mainMenu), 10);
                op.Invoke((MethodInvoker)op.Close);
                Assert.False(f.opFormIsShown);
            }
            finally { stop(f); }
        }
    }

    [Fact]
    public void UnsupportedItemReported()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = start(sim);
            try
            {
                STKOperationsForm op = mainMenuForm(f);
                select(op, 4);
                answer(Program.staticStrings[130]);
                // the session has ended: the form goes on with the main menu
                Thread.Sleep(1000);
                select(op, 1);
                answer("Mobil servisler menüsü");
            }
            finally { stop(f); }
        }
    }

    static void bulk(Form1 f)
    {
        f.stkManager.getMainMenu();
        until(() => !StkManager.wait, 10);
        f.stkManager.selectMainMenuItem(5);
        answer("Toplu imza: şifrenizi giriniz");
    }

    [Fact]
    public void BulkSigningAsksPasswordOnce()
    {
        string log = Path.GetTempFileName();
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = start(sim);
            try
            {
                // the log (as Program.Main opens it) never gets the password
                typeof(Program).GetField("logFilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, log);
                Program.logFile = new StreamWriter(log);
                bulk(f);
                answer("Şifre", "2468");
                answer("İmza 1 parmak izi");
                // the second signature is answered with the kept password, without a dialog
                until(() => f.stkManager.props[1].StartsWith("İmza 2 parmak izi"), 10);
                noDialog("İmza 2");
                Program.logFile.Close();
                Assert.Contains("ZSELM", File.ReadAllText(log));
                Assert.DoesNotContain("2468", File.ReadAllText(log));
            }
            finally { stop(f); typeof(Program).GetField("logFilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ""); }
        }
    }

    [Fact]
    public void WrongBulkPasswordAskedAgain()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = start(sim);
            try
            {
                bulk(f);
                answer("Şifre", "1111");
                answer("Hatali sifre");
                answer("Şifre", "2468");
                answer("İmza 1 parmak izi");
            }
            finally { stop(f); }
        }
    }

    static List<CampaignItem> campaigns()
    {
        using (StreamReader r = new StreamReader(data + "campaigns.xml"))
            return (List<CampaignItem>)new XmlSerializer(typeof(List<CampaignItem>)).Deserialize(r);
    }

    // ticks the given panels and presses the join button on the UI thread
    static void join(Form1 f, List<CampaignItem> list, params int[] ticked)
    {
        f.BeginInvoke((MethodInvoker)delegate
        {
            KampanyaForm k = new KampanyaForm(f, list);
            k.Show();
            foreach (int i in ticked)
                field<KampanyaPanel[]>(k, "panelArray")[i].checkBox1.Checked = true;
            field<Button>(k, "button1").PerformClick();
        });
    }

    [Fact]
    public void TwoTickedCampaignsSendTwoMessages()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Form1 f = start(sim);
            try
            {
                List<CampaignItem> list = campaigns();
                // sent to the SIM's own number, they come back into the SIM file
                list.ForEach(x => x.sNum = "905554445566");
                join(f, list, 0, 2);
                answer(Program.staticStrings[162]);
                Func<string[]> got = () => File.ReadAllLines(sim.SimFile).Where(l => l.StartsWith("msg=SM,")).Select(l =>
                {
                    string pdu = l.Split(',')[3];
                    SMS s = new SMS();
                    SMS.Fetch(s, ref pdu);
                    return s.Message;
                }).ToArray();
                until(() => got().Length == 2, 20);
                Assert.Equal(new[] { list[0].mText, list[2].mText }, got().OrderBy(x => x == list[2].mText));
                // the receiver moves both to the PC list; no reading of them is left running
                until(() => f.sManager.pcMessages.Count(x => x.text == list[0].mText || x.text == list[2].mText) == 2 && !SmsReceiver.receiving, 30);
            }
            finally { stop(f); }
        }
    }

    [Fact]
    public void NoCampaignTickedSendsNothing()
    {
        Form1 f = start(null);
        try
        {
            join(f, campaigns());
            answer(Program.staticStrings[178]);
            noDialog(Program.staticStrings[162]);
        }
        finally { stop(f); }
    }
}
