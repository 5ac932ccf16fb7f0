using System;
using System.Windows.Forms;
using Ras;

namespace ElveTro
{
    // SKELETON (lead): the Form1 helper replaces this file.
    public class Form1 : Form, ConnectionListener
    {
        public static bool simReady;
        public static int smsMetin;
        public static bool noForm;
        public static Ras.DeviceInfo selectedModem;
        public PortsManager poManager;
        public int listBox1SelectedIndex;
        public SmsManager sManager;
        public bool opFormIsShown;

        public void showOpForm(bool mainMenu) { }
        public void showTextForm() { }
        public void showFormI() { }
        public void showWaitForm() { }
        public void closeWaitForm() { }
        public void rasConn_Disconnected(object sender, EventArgs e) { }
        public void rasConn_Error(object sender, RasErrorEventArgs e) { }
        public void rasConn_DialNotify1(object sender, RasDialNotify1EventArgs e) { }
        public void rasConn_Connected(object sender, EventArgs e) { }
        public void rcnNotify_Notify(object sender, RasNotifyEventArgs e) { }
    }
}
