using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElveTro;
using Xunit;

// SMS through SmsManager / SmsReceiver / SmsSender against the modem stand-in (Huawei SIM); a
// message sent to the SIM's own number comes back as a new message, then its status report.
public class SmsTests : IDisposable
{
    const string own = "905551112233";
    static string long200 = string.Concat(Enumerable.Repeat("Bu mesaj iki parcaya bolunen bir deneme. ", 5)).Substring(0, 200);
    ModemSim sim = new ModemSim("huawei");
    Connection c;
    SmsManager m;

    public SmsTests()
    {
        // Receiver threads poll these statics; a test that stopped mid-way must not hold up this one.
        SmsReceiver.receiving = false;
        SmsSender.smsSendingMethod = false;
        Program.staticStrings = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../ElveTro/data/en"));
        c = new Connection(sim.Port);
        c.startListening();
        m = new SmsManager(c);
    }

    public void Dispose()
    {
        c.stopListening();
        c.close();
        sim.Dispose();
    }

    static void waitFor(Func<bool> done, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(40);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out: " + what);
            Thread.Sleep(200);
        }
    }

    static void bounded(ThreadStart job, string what)
    {
        Thread t = new Thread(job) { IsBackground = true };
        t.Start();
        if (!t.Join(40000))
        {
            t.Abort(); // a hung send would take the next test's send turn
            Assert.True(false, "timed out: " + what);
        }
    }

    int send(string text, bool storeInSim)
    {
        int r = -1;
        bounded(() => r = m.sendMessage(own, text, storeInSim), "send");
        return r;
    }

    int onPc(string text)
    {
        lock (m.pcMessages)
            return m.pcMessages.Count(x => x.no == own && x.text == text);
    }

    void roundTrip(string text, bool storeInSim)
    {
        int before = onPc(text);
        Assert.InRange(send(text, storeInSim), 0, 255);
        waitFor(() => onPc(text) == before + 1, "message back on the PC list");
    }

    [Fact]
    public void ReadsTheSimMessages()
    {
        bounded(m.updateList, "AT+CPMS?");
        waitFor(() => m.simMessages.Count == 3, "AT+CMGL");
        Assert.Equal(new[] { "905321234567", "905337654321", "5555" }, m.simMessages.Select(x => x.no));
        Assert.Equal(new[] { "Merhaba, yarin ofiste gorusuruz.", "Toplantı yarın saat 14:00'te, İstanbul ofisinde.",
                             "Kalan kullanim: 512 MB internet" }, m.simMessages.Select(x => x.text));
        Assert.Equal(SmsStatusCodes.REC_UNREAD, m.simMessages[1].statu);
    }

    [Fact]
    public void LongAndTurkishMessagesComeBackJoinedAndAreKept()
    {
        string tr = "Çiğdem'e söyle: yarın Şişli'de buluşalım, hava ılık olacakmış. Görüşürüz, hoşçakalın Ömer.";
        roundTrip(tr, false);
        // The SIM copies are deleted, so the PC list must come back from sms.xml.
        Assert.Contains(new SmsManager(c).pcMessages, x => x.text == tr);
    }

    // Both parts go through AT+CMGW then AT+CMSS; each part must be sent from its own index.
    [Fact]
    public void StoredLongMessageSendsEachPart()
    {
        roundTrip(long200, true);
    }

    [Fact]
    public void DeliveryReportIsListed()
    {
        bool old = Settings1.Default.smsReport;
        Settings1.Default.smsReport = true;
        try
        {
            int before = onPc(Program.staticStrings[73]);
            Assert.InRange(send("Rapor istendi", false), 0, 255);
            waitFor(() => onPc(Program.staticStrings[73]) == before + 1, "status report");
        }
        finally
        {
            Settings1.Default.smsReport = old;
        }
    }

    // SmsForm on a UI thread (Ui) as Form1 shows it: recipients and text typed, Send pressed; the
    // form closes itself, which ends its loop, when the send is over
    static SmsForm sendFromForm(SmsManager m, string numbers, string text)
    {
        SmsForm f = Ui.Make(() => new SmsForm(m));
        f.BeginInvoke((MethodInvoker)delegate
        {
            field<TextBox>(f, "textBox1").Text = numbers;
            field<TextBox>(f, "textBox2").Text = text;
            f.Show();
            field<Button>(f, "button1").PerformClick();
        });
        return f;
    }

    // Each part must wait for its own reference: the first part's must not let the last part go
    // unanswered, or its late reply ends the next recipient's send at the prompt. The second
    // recipient is the SIM's own number, so its message comes back.
    [Fact]
    public void LongMessageGoesToEveryRecipient()
    {
        int before = onPc(long200);
        SmsForm f = sendFromForm(m, "905001112233;" + own, long200);
        waitFor(() => f.IsDisposed, "send to both recipients");
        waitFor(() => onPc(long200) == before + 1, "second recipient's message back on the PC list");
    }

    // Without an SMS centre the PDU starts with 00, so the length SmsSender declares is one octet
    // short: the modem answers +CMS ERROR: 304 and SmsForm shows its text.
    [Fact]
    public void MissingSmsCentreIsReportedAsPduError()
    {
        string old = Settings1.Default.smsC;
        Settings1.Default.smsC = "";
        try
        {
            SmsForm f = sendFromForm(m, own, "Merkezsiz");
            MyDialogBox box = null;
            waitFor(() =>
            {
                try
                {
                    box = Application.OpenForms.OfType<MyDialogBox>().FirstOrDefault(x => x.IsHandleCreated
                        && field<Label>(x, "label1").Text.StartsWith(Program.staticStrings[84]));
                }
                catch (InvalidOperationException) { } // OpenForms changed by another thread
                return box != null;
            }, "dialog");
            string shown = field<Label>(box, "label1").Text;
            box.Invoke(new Action(() => field<Button>(box, "button1").PerformClick()));
            Assert.Equal(Program.staticStrings[84] + " (" + own + "): INVALID PDU PARAMETER", shown);
            waitFor(() => f.IsDisposed, "form closed");
        }
        finally
        {
            Settings1.Default.smsC = old;
        }
    }

    // Three messages and their reports come in while a send holds the reads back: a report waiting
    // for its turn must not block the notices behind it, and each message is read from its own index.
    [Fact]
    public void MessagesAndReportsArrivingDuringASendAreEachRead()
    {
        bool old = Settings1.Default.smsReport;
        Settings1.Default.smsReport = true;
        try
        {
            string[] texts = { "Birinci not", "Ikinci not", "Ucuncu not" };
            int reports = onPc(Program.staticStrings[73]);
            foreach (string t in texts)
                Assert.InRange(send(t, false), 0, 255);
            SmsSender.smsSendingMethod = true; // another send in progress until every notice is in
            Thread.Sleep(8000);
            SmsSender.smsSendingMethod = false;
            waitFor(() => onPc(Program.staticStrings[73]) == reports + 3, "three reports");
            waitFor(() => texts.All(t => onPc(t) == 1), "each message once on the PC list");
        }
        finally
        {
            Settings1.Default.smsReport = old;
        }
    }

    // With simStore a new message stays on the SIM; a later listing must still list by index and status.
    [Fact]
    public void ListingAfterASimStoredNewMessage()
    {
        bool old = Settings1.Default.simStore;
        Settings1.Default.simStore = true;
        try
        {
            Assert.InRange(send("SIMde kalsin", false), 0, 255);
            waitFor(() => m.simMessages.Any(x => x.text == "SIMde kalsin"), "new message on the SIM list");
            bounded(m.updateList, "AT+CPMS?");
            waitFor(() => m.simMessages.Count == 4, "AT+CMGL");
            Assert.Equal(new[] { 1, 2, 3, 4 }, m.simMessages.Select(x => x.ind));
            Assert.Equal(SmsStatusCodes.REC_READ, m.simMessages[0].statu);
        }
        finally
        {
            Settings1.Default.simStore = old;
        }
    }

    // A phone's long Unicode message: 67 characters a part, the last part coming first.
    class Part : SMSPDULib.SMS
    {
        public string Of(byte i, string text) { return compose(SMSEncoding._UCS2, new byte[] { 0, 3, 0x5A, 2, i }, text); }
    }

    [Fact]
    public void PartsOutOfOrderAreJoinedInOrder()
    {
        string p1 = string.Concat(Enumerable.Repeat("Görüşürüz, ", 7)).Substring(0, 67), p2 = p1.Substring(1).ToUpper();
        int before = onPc(p1 + p2);
        Part part = new Part { PhoneNumber = own, ServiceCenterNumber = Settings1.Default.smsC };
        SmsSender sender = field<SmsSender>(m, "sender");
        SmsSender.smsSendingMethod = SmsSender.concatSMS = true; // as sendSms sets them for a long text
        bounded(() =>
        {
            sender.SendSMSwithATCommandsInPduMode(part.Of(2, p2), false, (part.ServiceCenterNumber.Length + 1) / 2 * 2);
            sender.SendSMSwithATCommandsInPduMode(part.Of(1, p1), false, (part.ServiceCenterNumber.Length + 1) / 2 * 2);
        }, "send the parts");
        SmsSender.smsSendingMethod = SmsSender.concatSMS = false;
        waitFor(() => onPc(p1 + p2) == before + 1, "joined message on the PC list");
    }

    // With AT+CMEE=0 the modem answers the rejected PDU (no SMS centre) with a bare ERROR.
    [Fact]
    public void BareErrorEndsTheSend()
    {
        string old = Settings1.Default.smsC;
        Settings1.Default.smsC = "";
        c.komutGonder("AT+CMEE=0");
        try
        {
            Assert.Equal(-1, send("Merkezsiz", false));
            Assert.Equal(-1, send("Merkezsiz", true));
        }
        finally
        {
            Settings1.Default.smsC = old;
        }
    }

    static T field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }
}
