using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElveTro;
using Xunit;

// PIN settings (AuthenticationManager), operator selection (the operator managers) and the
// Huawei network mode, against the modem stand-in. A right PIN change or lock switch is answered by a
// bare "OK", which AuthenticationManager does not recognise: each waits its ~20 s, then asks AT+CPIN?.
public class ModemSettingsTests
{
    static ModemSettingsTests()
    {
        Program.staticStrings = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../ElveTro/data/en"));
    }

    class Syscfg : AtCommandListener
    {
        public string last = "";
        public void receivedCommand(string s) { if (s.StartsWith("^SYSCFG:")) last = s.Substring(8).Trim(); }
    }

    // runs a call that may wait without limit, failing the test when it takes longer than sec
    static T within<T>(int sec, Func<T> f)
    {
        T r = default(T);
        Thread t = new Thread(() => r = f());
        t.IsBackground = true;
        t.Start();
        Assert.True(t.Join(sec * 1000), "no answer in " + sec + " s");
        return r;
    }

    static void until(Func<bool> f, int sec)
    {
        for (int i = 0; i < sec * 10 && !f(); i++)
            Thread.Sleep(100);
        Assert.True(f());
    }

    [Fact]
    public void PinChangeAndLockOnOffWithWrongPinsReported()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Connection c = new Connection(sim.Port);
            AuthenticationManager auth = new AuthenticationManager(c);
            c.startListening();
            try
            {
                Assert.Equal(AuthCodes.READY, within(10, () => auth.enterPin("1234")));
                Assert.Equal(AuthCodes.WRONG_PIN, within(30, () => auth.changePin("0000", "5678")));
                Assert.Equal(AuthCodes.READY, within(30, () => auth.changePin("1234", "5678")));
                Assert.Equal(AuthCodes.WRONG_PIN, within(30, () => auth.closePinLock("1234")));
                Assert.True(within(10, auth.getCLCKState));
                Assert.Equal(AuthCodes.READY, within(30, () => auth.closePinLock("5678")));
                Assert.False(within(10, auth.getCLCKState));
                Assert.Equal(AuthCodes.READY, within(30, () => auth.openPinLock("5678")));
                Assert.True(within(10, auth.getCLCKState));
            }
            finally { c.stopListening(); c.close(); }
        }
    }

    [Fact]
    public void OperatorListSelectionAndAutomaticOnHuawei()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Connection c = new Connection(sim.Port);
            OperatorManager op = new HuaweiOperatorManager(c);
            AuthenticationManager auth = new AuthenticationManager(c);
            c.startListening();
            try
            {
                // before the PIN the modem is not registered ("+COPS: 0"): the query is repeated
                // while the reader goes on, so the PIN is answered and then the operator
                Thread q = new Thread(() => op.retrieveCurrentOperator()) { IsBackground = true };
                q.Start();
                Thread.Sleep(1500);
                Assert.Equal(AuthCodes.READY, within(10, () => auth.enterPin("1234")));
                Assert.True(q.Join(10000));
                Assert.Equal("TURKCELL", op.currentOperatorName);
                op.retrieveOperatorList();
                until(() => op.refreshed, 10);
                NetworkProvider[] list = op.networkProviders.ToArray();
                Assert.Equal(new[] { "28601 TURKCELL TCELL 2", "28602 VODAFONE TR VODAFONE 1", "28603 AVEA AVEA 3" },
                             list.Select(n => n.definer + " " + n.longName + " " + n.shortName + " " + n.status));
                Assert.Equal(1, within(30, () => op.selectOperator(list[0])));
                Assert.Equal(5, within(30, () => op.selectOperator(list[1])));
                Assert.Equal("VODAFONE TR", within(20, op.retrieveCurrentOperator));
                Assert.Equal(3, within(30, () => op.selectOperator(list[2])));
                // the current-operator query is sent once, so no second reply is taken for a list
                Assert.Equal(3, op.networkProviders.Count);
                Assert.Equal("VODAFONE TR", within(20, op.retrieveCurrentOperator));

                op.automaticSelectionOn();
                Assert.True(op.retOp.Join(20000));
                Assert.Equal("TURKCELL", op.currentOperatorName);
                Assert.Equal(1, within(10, op.checkRegStatus));
            }
            finally { c.stopListening(); c.close(); }
        }
    }

    // The reader is not started, so the modem seems silent: the PIN waits end with CARD_NEEDED
    // (~16 s), the lock query with the old value (~20 s), the registration query with -1 (~10 s).
    [Fact]
    public void SilentModemEndsEveryWait()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Connection c = new Connection(sim.Port);
            AuthenticationManager a1 = new AuthenticationManager(c), a2 = new AuthenticationManager(c), a3 = new AuthenticationManager(c);
            OperatorManager op = new OperatorManager(c);
            try
            {
                Func<object>[] calls = { () => a1.enterPin("1234"), () => a2.unLockPin("12345678", "1111"), () => a3.getCLCKState(), () => op.checkRegStatus() };
                object[] r = new object[calls.Length];
                Thread[] t = calls.Select((f, i) => new Thread(() => r[i] = f()) { IsBackground = true }).ToArray();
                foreach (Thread x in t)
                    x.Start();
                Assert.True(t.All(x => x.Join(40000)), "a wait did not end");
                Assert.Equal(new object[] { AuthCodes.CARD_NEEDED, AuthCodes.CARD_NEEDED, false, -1 }, r);
            }
            finally { c.close(); }
        }
    }

    [Fact]
    public void ZteOperatorListFormatDropsNamelessEntry()
    {
        using (ModemSim sim = new ModemSim("zte"))
        {
            Connection c = new Connection(sim.Port);
            OperatorManager op = new ZTEOperatorManager(c);
            c.startListening();
            try
            {
                op.retrieveOperatorList();
                until(() => op.refreshed, 10);
                Assert.Equal(new[] { "28601 TURKCELL", "28602 VODAFONE TR", "28603 AVEA" },
                             op.networkProviders.Select(n => n.definer + " " + n.longName));
            }
            finally { c.stopListening(); c.close(); }
        }
    }

    [Fact]
    public void HuaweiNetworkModesReachModem()
    {
        using (ModemSim sim = new ModemSim("huawei"))
        {
            Connection c = new Connection(sim.Port);
            OperatorManager op = new HuaweiOperatorManager(c);
            BandwidthSelector bw = new HuaweiBandWidthSelector(c);
            Syscfg l = new Syscfg();
            c.receiver.addListener(l);
            c.startListening();
            try
            {
                // AT^SYSINFO: OperatorManager reads the network type and asks AT^SYSCFG? itself
                Action[] modes = { bw.ThirdGenOnly, bw.gprsOnly, bw.gprsPreffered, bw.ThirdGenGPreffered };
                string[] cfg = { "14,2", "13,1", "2,1", "2,2" }, type = { "3G", "EDGE", "3G", "3G" };
                for (int i = 0; i < 4; i++)
                {
                    modes[i]();
                    c.komutGonder("AT^SYSINFO");
                    until(() => l.last == cfg[i] + ",3FFFFFFF,1,2" && op.type == type[i], 5);
                }
            }
            finally { c.stopListening(); c.close(); }
        }
    }
}
