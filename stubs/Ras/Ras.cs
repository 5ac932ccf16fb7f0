// Stand-in for the RAS dial-up wrapper library and the Windows RAS service behind it.
// Dial() only looks the entry up in the phone book file and reports the dial steps; it opens no
// port and dials no modem, so no traffic is really routed through it. GetStats() reports the
// clock since the dial and the growth of this machine's /proc/net/dev byte totals (lo left out).
// Events are raised synchronously on the caller's thread, inside Dial() and HandUp().
using System;
using System.IO;

namespace Ras
{
    public delegate void RasErrorEventHandler(object sender, RasErrorEventArgs e);
    public delegate void RasDialNotify1EventHandler(object sender, RasDialNotify1EventArgs e);
    public delegate void RasNotifyEventHandler(object sender, RasNotifyEventArgs e);

    public class RasErrorEventArgs : EventArgs
    {
        public int ErrorCode;
        public string ErrorMessage;
        public RasErrorEventArgs(int code, string message) { ErrorCode = code; ErrorMessage = message; }
    }

    public class RasDialNotify1EventArgs : EventArgs
    {
        public string State;
        public RasDialNotify1EventArgs(string state) { State = state; }
    }

    public class RasNotifyEventArgs : EventArgs
    {
        public string EntryName;
    }

    public class DeviceInfo
    {
        public string DeviceName;
        public string DeviceType;
    }

    public class RasStats
    {
        public int dwBytesRcved;
        public int dwBytesXmited;
        public int dwConnectDuration;   // milliseconds
        public int dwBps;
    }

    public class RasConnection
    {
        static readonly string[] dialSteps = { "OpenPort", "PortOpened", "ConnectDevice",
            "DeviceConnected", "Authenticate", "Authenticated", "Connected" };

        public string EntryName;
        public string Phonebook;
        public string UserName;
        public string Password;
        public event EventHandler Disconnected;
        public event RasErrorEventHandler Error;
        public event RasDialNotify1EventHandler DialNotify1;
        public event EventHandler Connected;

        DateTime connectTime = DateTime.MinValue;
        long rcvStart, xmitStart;

        public void Dial()
        {
            if (Phonebook == null || !File.Exists(Phonebook)
                || Array.IndexOf(File.ReadAllLines(Phonebook), "[" + EntryName + "]") == -1)
            {
                if (Error != null)
                    Error(this, new RasErrorEventArgs(623, "The system could not find the phone book entry for this connection."));
                return;
            }
            foreach (string step in dialSteps)
                if (DialNotify1 != null)
                    DialNotify1(this, new RasDialNotify1EventArgs(step));
            readTotals(out rcvStart, out xmitStart);
            connectTime = DateTime.Now;
            if (Connected != null)
                Connected(this, EventArgs.Empty);
        }

        public void HandUp()
        {
            connectTime = DateTime.MinValue;
            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        public RasStats GetStats()
        {
            RasStats rs = new RasStats();
            if (connectTime == DateTime.MinValue)
                return rs;
            long rcv, xmit;
            readTotals(out rcv, out xmit);
            double ms = (DateTime.Now - connectTime).TotalMilliseconds;
            rs.dwBytesRcved = (int)(rcv - rcvStart);
            rs.dwBytesXmited = (int)(xmit - xmitStart);
            rs.dwConnectDuration = (int)ms;
            rs.dwBps = ms < 1 ? 0 : (int)((rcv - rcvStart + xmit - xmitStart) * 8000.0 / ms);
            return rs;
        }

        // /proc/net/dev: "iface: rxBytes rxPackets ... (8 receive columns) txBytes ..."
        static void readTotals(out long rcv, out long xmit)
        {
            rcv = 0; xmit = 0;
            if (!File.Exists("/proc/net/dev"))
                return;
            foreach (string line in File.ReadAllLines("/proc/net/dev"))
            {
                int colon = line.IndexOf(':');
                if (colon == -1 || line.Substring(0, colon).Trim() == "lo")
                    continue;
                string[] f = line.Substring(colon + 1).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                rcv += long.Parse(f[0]);
                xmit += long.Parse(f[8]);
            }
        }
    }
}
