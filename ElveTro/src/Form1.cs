/*
 * Runs the main window of a modem tool. The user picks a port, a Connection is opened on it, and
 * the authentication, operator, SMS, phone book and SIM toolkit managers are attached before the
 * reader starts. The SIM must be unlocked before the other pages are enabled. Blocking modem calls
 * run on background threads from run, which return dialogs and control changes to the window
 * through ui, Invoke or BeginInvoke. A one-second timer reads the managers' public state and
 * redraws the status line and lists, so the managers never touch controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ras;

namespace ElveTro
{
    /// <summary>
    /// The main window: lists the modem ports, connects the modem and its managers, and shows the
    /// internet, SMS, phone book, settings and SIM menu pages with a status line below them.
    /// Modem work blocks, so it runs on worker threads; their dialogs and results come back to the
    /// window's thread through Invoke.
    /// </summary>
    public class Form1 : Form, ConnectionListener
    {
        public static bool simReady;
        public static int smsMetin;
        public static bool noForm;
        /// <summary>
        /// Set by connectModem to the chosen port's description, with device type "modem".
        /// </summary>
        public static Ras.DeviceInfo selectedModem;
        public PortsManager poManager;
        /// <summary>
        /// Copied from listBox1 on the window's thread before connectModem starts, so the worker
        /// never reads the list box; it indexes both ports and poManager.comPorts.
        /// </summary>
        public int listBox1SelectedIndex;
        public SmsManager sManager;
        public bool opFormIsShown;
        public Connection connection;
        public AuthenticationManager authManager;
        public OperatorManager opManager;
        public PhoneBookManager pbManager;
        public StkManager stkManager;
        private BandwidthSelector bwSelector;
        private STKOperationsForm opForm;
        private Form waitForm;
        private InternetConnector ic;
        private bool internetConnected;
        private bool proxyOn;
        /// <summary>
        /// Shown after the internet label while not connected: the idle text from staticStrings[31]
        /// until the RAS callbacks replace it with a dial state or entry name.
        /// </summary>
        private string dialState = "";
        private List<string> ports = new List<string>();
        /// <summary>
        /// The arrays last drawn into listBox3 and listBox4, in row order; fill compares against
        /// them and smsList_SelectedIndexChanged maps a row back to its message through them.
        /// </summary>
        private SmsH[] simShown = new SmsH[0], pcShown = new SmsH[0];
        /// <summary>
        /// Same role for listBox5 and listBox6; the delete handlers turn a selected row into an
        /// entry id through these arrays.
        /// </summary>
        private PhoneBookEntry[] simBookShown = new PhoneBookEntry[0], pcBookShown = new PhoneBookEntry[0];

        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage[] pages;
        private Label statusLabel;
        private Label statsLabel;
        private System.Windows.Forms.Timer timer1;
        private ListBox listBox1, listBox2, listBox3, listBox4, listBox5, listBox6, listBox7;
        private Button button1;
        private Button[] modeButtons;
        private TextBox textBox1, textBox2;
        private CheckBox checkBox1, checkBox2, checkBox3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every page in code, with captions taken from Program.staticStrings by index. Only
        /// the connection and internet pages start enabled; connectModem enables the others once
        /// the SIM is ready. The mode buttons stay disabled unless a bandwidth selector exists.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tabControl1 = new TabControl();
            this.statusLabel = new Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Size = new Size(560, 395);
            this.pages = new TabPage[6];
            for (int i = 0; i < 6; i++)
            {
                this.pages[i] = new TabPage(Program.staticStrings[11 + i]);
                this.pages[i].Enabled = i < 2;
                this.tabControl1.TabPages.Add(this.pages[i]);
            }
            // connection
            this.listBox1 = addList(pages[0], 10, 10, 530, 250);
            this.button1 = addButton(pages[0], 17, 10, 270, 130, this.button1_Click);
            addButton(pages[0], 45, 150, 270, 130, this.button2_Click);
            // internet
            this.listBox2 = addList(pages[1], 10, 10, 380, 200);
            int[] internetTexts = { 32, 33, 34, 35, 17, 37 };
            EventHandler[] internetClicks = { useProfile_Click, newProfile_Click, editProfile_Click, deleteProfile_Click, internetConnect_Click, internetDisconnect_Click };
            for (int i = 0; i < 6; i++)
                addButton(pages[1], internetTexts[i], 400, 10 + 34 * i, 140, internetClicks[i]);
            this.statsLabel = addLabel(pages[1], "", 10, 220, 530);
            this.statsLabel.Height = 120;
            // sms
            addLabel(pages[2], Program.staticStrings[43], 10, 5, 260);
            addLabel(pages[2], Program.staticStrings[44], 280, 5, 260);
            this.listBox3 = addList(pages[2], 10, 25, 260, 160);
            this.listBox4 = addList(pages[2], 280, 25, 260, 160);
            this.listBox3.SelectedIndexChanged += new EventHandler(this.smsList_SelectedIndexChanged);
            this.listBox4.SelectedIndexChanged += new EventHandler(this.smsList_SelectedIndexChanged);
            this.textBox1 = new TextBox();
            this.textBox1.Multiline = true;
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Location = new Point(10, 195);
            this.textBox1.Size = new Size(530, 120);
            this.pages[2].Controls.Add(this.textBox1);
            addButton(pages[2], 45, 10, 325, 130, this.smsRefresh_Click);
            addButton(pages[2], 46, 150, 325, 130, this.newSms_Click);
            addButton(pages[2], 47, 290, 325, 130, this.campaigns_Click);
            // phone book
            addLabel(pages[3], Program.staticStrings[48], 10, 5, 260);
            addLabel(pages[3], Program.staticStrings[49], 280, 5, 260);
            this.listBox5 = addList(pages[3], 10, 25, 260, 250);
            this.listBox6 = addList(pages[3], 280, 25, 260, 250);
            addButton(pages[3], 50, 10, 285, 125, this.addToSim_Click);
            addButton(pages[3], 52, 145, 285, 125, this.deleteFromSim_Click);
            addButton(pages[3], 53, 280, 285, 125, this.addToPc_Click);
            addButton(pages[3], 54, 415, 285, 125, this.deleteFromPc_Click);
            addButton(pages[3], 55, 280, 320, 125, this.savePhoneBook_Click);
            addButton(pages[3], 56, 415, 320, 125, this.importPhoneBook_Click);
            // settings
            addButton(pages[4], 59, 10, 10, 150, this.changePin_Click);
            this.checkBox1 = addCheck(pages[4], 63, 170, 12, 150);
            addButton(pages[4], 64, 330, 10, 100, this.pinLock_Click);
            this.listBox7 = addList(pages[4], 10, 45, 380, 150);
            addButton(pages[4], 65, 400, 45, 140, this.searchOperators_Click);
            addButton(pages[4], 66, 400, 80, 140, this.selectOperator_Click);
            addButton(pages[4], 67, 400, 115, 140, this.automatic_Click);
            this.modeButtons = new Button[4];
            for (int i = 0; i < 4; i++)
            {
                this.modeButtons[i] = addButton(pages[4], 100 + i, 10 + 133 * i, 205, 128, this.mode_Click);
                this.modeButtons[i].Enabled = false;
            }
            addLabel(pages[4], Program.staticStrings[104], 10, 248, 120);
            this.textBox2 = new TextBox();
            this.textBox2.Location = new Point(130, 245);
            this.textBox2.Size = new Size(150, 20);
            this.pages[4].Controls.Add(this.textBox2);
            this.checkBox2 = addCheck(pages[4], 105, 10, 275, 400);
            this.checkBox3 = addCheck(pages[4], 106, 10, 300, 400);
            addButton(pages[4], 55, 10, 330, 130, this.saveSettings_Click);
            // sim menu
            addButton(pages[5], 107, 10, 10, 200, this.simMenu_Click);
            this.statusLabel.Location = new Point(5, 400);
            this.statusLabel.Size = new Size(550, 20);
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.ClientSize = new Size(560, 425);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusLabel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Program.staticStrings[10];
            this.Load += new EventHandler(this.Form1_Load);
            this.FormClosed += new FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Makes a button 28 pixels high captioned with staticStrings[text], hooks click, and adds
        /// it to parent; it is returned for callers that keep it.
        /// </summary>
        private Button addButton(Control parent, int text, int x, int y, int width, EventHandler click)
        {
            Button b = new Button();
            b.Location = new Point(x, y);
            b.Size = new Size(width, 28);
            b.Text = Program.staticStrings[text];
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }

        private ListBox addList(Control parent, int x, int y, int width, int height)
        {
            ListBox l = new ListBox();
            l.Location = new Point(x, y);
            l.Size = new Size(width, height);
            parent.Controls.Add(l);
            return l;
        }

        /// <summary>
        /// Height is fixed at 18 pixels; statsLabel is made taller by its caller afterwards.
        /// </summary>
        private Label addLabel(Control parent, string text, int x, int y, int width)
        {
            Label l = new Label();
            l.Location = new Point(x, y);
            l.Size = new Size(width, 18);
            l.Text = text;
            parent.Controls.Add(l);
            return l;
        }

        private CheckBox addCheck(Control parent, int text, int x, int y, int width)
        {
            CheckBox cb = new CheckBox();
            cb.Location = new Point(x, y);
            cb.Size = new Size(width, 22);
            cb.Text = Program.staticStrings[text];
            parent.Controls.Add(cb);
            return cb;
        }

        /// <summary>
        /// The settings page starts with the saved SMS centre, storage and report options.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            dialState = Program.staticStrings[31];
            textBox2.Text = Settings1.Default.smsC;
            checkBox2.Checked = Settings1.Default.simStore;
            checkBox3.Checked = Settings1.Default.smsReport;
        }

        /// <summary>
        /// The timer starts last, so its first tick finds poManager and the profile list already
        /// loaded.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            poManager = new PortsManager();
            listPorts();
            // A ProfileManager is constructed before the static retreiveExistingProfiles call;
            // this form reads profiles only through the static members.
            new ProfileManager();
            ProfileManager.retreiveExistingProfiles();
            listProfiles();
            timer1.Start();
        }

        private void listPorts()
        {
            // The list box rows follow the order of ports, and connectModem relies on that when it
            // uses one selected index for both ports and poManager.comPorts.
            ports = poManager.getAvailablePorts();
            listBox1.Items.Clear();
            foreach (string p in ports)
                listBox1.Items.Add(p);
            // When no port exists, nothing is selected, and button1_Click then shows a message
            // instead of connecting.
            if (ports.Count > 0)
                listBox1.SelectedIndex = 0;
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Polling stops before the modem is torn down; closeModem does nothing when no
            // connection is open.
            timer1.Stop();
            closeModem();
        }

        // helpers for the worker threads
        private void ui(MethodInvoker m)
        {
            // Invoke blocks the worker until m has run on the window's thread, so anything m
            // assigns can be read right after this returns.
            if (InvokeRequired)
                Invoke(m);
            else
                m();
        }

        /// <summary>
        /// Shows a MyDialogBox from any thread and returns its answer, which is set before the
        /// return because ui waits. In this file, type 3 is used where text is typed and type 2
        /// where an answer of "1" is checked.
        /// </summary>
        private string ask(int text, int type)
        {
            string answer = "";
            ui(delegate { answer = MyDialogBox.ShowBox(Program.staticStrings[text], type); });
            return answer;
        }

        /// <summary>
        /// A background thread, so a modem call that never returns does not keep the process alive
        /// after the window closes.
        /// </summary>
        private void run(ThreadStart work)
        {
            Thread t = new Thread(work);
            t.IsBackground = true;
            t.Start();
        }

        // connection page
        private void button1_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex == -1)
            {
                MyDialogBox.ShowBox(Program.staticStrings[24], 1);
                return;
            }
            listBox1SelectedIndex = listBox1.SelectedIndex;
            // button1 is enabled again only on connectModem's failure paths.
            button1.Enabled = false;
            run(connectModem);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            listPorts();
        }

        private void connectModem()
        {
            // The port's description text chooses which operator manager class is used below.
            string definition = ports[listBox1SelectedIndex];
            Connection con;
            try
            {
                con = new Connection(poManager.comPorts[listBox1SelectedIndex]);
            }
            catch (Exception)
            {
                // Opening the port failed; the user is told and may pick another port.
                ask(23, 1);
                ui(delegate { button1.Enabled = true; });
                return;
            }
            selectedModem = new Ras.DeviceInfo();
            selectedModem.DeviceName = definition;
            selectedModem.DeviceType = "modem";
            string key = "";
            // The first supported key found anywhere in the description wins, compared in lower
            // case. For example, if the list holds "Huawei" and the description contains "HUAWEI",
            // key becomes "huawei" and the StartsWith("huawe") test takes it. No match leaves key
            // empty and selects the generic OperatorManager.
            foreach (string k in Program.supportedModemKeys)
                if (key.Length == 0 && definition.ToLower().IndexOf(k.ToLower()) != -1)
                    key = k.ToLower();
            // Every listener is added before the reader starts: it walks the listener list for
            // each line it reads.
            authManager = new AuthenticationManager(con);
            if (key == "zte" || key == "onda")
                opManager = new ZTEOperatorManager(con);
            else if (key.StartsWith("huawe"))
            {
                // Only this branch creates a bandwidth selector; a non-null bwSelector later
                // enables the mode buttons and the AT^SYSINFO request.
                opManager = new HuaweiOperatorManager(con);
                bwSelector = new HuaweiBandWidthSelector(con);
            }
            else
                opManager = new OperatorManager(con);
            sManager = new SmsManager(con);
            // Passes false and an empty path, unlike importPhoneBook_Click, which passes true and
            // a file name.
            pbManager = new PhoneBookManager(con, false, "", this);
            stkManager = new StkManager(con, this);
            connection = con;
            connection.startListening();
            // No operator or message work starts until the SIM is unlocked; on a cancel or a
            // missing card the port is closed and the connect button is enabled again.
            if (!checkPin())
            {
                closeModem();
                ui(delegate { button1.Enabled = true; });
                return;
            }
            opManager.start();
            opManager.retrieveCurrentOperator();
            if (bwSelector != null)
                connection.komutGonder("AT^SYSINFO");
            // The lock state is read on the worker and handed to the window's thread in the
            // closure.
            bool lockOn = authManager.getCLCKState();
            ui(delegate
            {
                checkBox1.Checked = lockOn;
                for (int i = 2; i < 6; i++)
                    pages[i].Enabled = true;
                foreach (Button b in modeButtons)
                    b.Enabled = bwSelector != null;
            });
            // These requests fill the managers' lists; the timer redraws the pages when those
            // lists change.
            sManager.updateList();
            pbManager.getSizeInfo();
            pbManager.renewSimList();
        }

        /// <summary>
        /// Asks the PIN, or the PUK and a new PIN, until the SIM is ready; false when the user
        /// cancels or there is no SIM card.
        /// </summary>
        private bool checkPin()
        {
            string status = authManager.getPinStatus();
            // A trace: PIN_REQUIRED, the user types a wrong PIN, and enterPin returns WRONG_PIN;
            // the message is shown and the status is read again, so the next pass follows whatever
            // the modem now reports, which may be PUK_REQUIRED.
            while (status == AuthCodes.PIN_REQUIRED || status == AuthCodes.PUK_REQUIRED || status == AuthCodes.WRONG_PIN)
            {
                if (status == AuthCodes.PUK_REQUIRED)
                {
                    string puk = ask(19, 3);
                    // An empty PUK skips the new-PIN prompt; a blank in either prompt ends with
                    // false.
                    string newPin = puk.Length == 0 ? "" : ask(20, 3);
                    if (newPin.Length == 0)
                        return false;
                    status = authManager.unLockPin(puk, newPin);
                }
                else
                {
                    string pin = ask(18, 3);
                    if (pin.Length == 0)
                        return false;
                    status = authManager.enterPin(pin);
                }
                // The status is read again here because WRONG_PIN alone would keep the loop asking
                // for a PIN when the modem may now need the PUK.
                if (status == AuthCodes.WRONG_PIN)
                {
                    ask(21, 1);
                    status = authManager.getPinStatus();
                }
            }
            // Any status other than the three above and CARD_NEEDED counts as ready.
            if (status == AuthCodes.CARD_NEEDED)
            {
                ask(22, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns at once when no connection is open. The operator manager's threads are stopped
        /// before the port is closed, and connection is cleared so a second call returns early.
        /// </summary>
        private void closeModem()
        {
            if (connection == null)
                return;
            if (opManager.signalThread != null)
                opManager.signalThread.Abort();
            if (opManager.retOp != null)
                opManager.retOp.Abort();
            connection.close();
            connection.stopListening();
            connection = null;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            string s = "";
            // The signal is shown as rssi out of 31, or as staticStrings[27] when opManager
            // reports no network.
            if (opManager != null)
                s = Program.staticStrings[25] + opManager.currentOperatorName + "   " + Program.staticStrings[26]
                    + (opManager.noNetwork ? Program.staticStrings[27] : opManager.rssi + "/31") + "   "
                    + Program.staticStrings[28] + opManager.type + "   ";
            statusLabel.Text = s + Program.staticStrings[29] + (internetConnected ? Program.staticStrings[30] : dialState);
            string stats = Program.staticStrings[150] + ProfileManager.activeProfileVisualName;
            // getDuration()/1000 is passed as seconds; for example, 90000 gives 00:01:30.
            if (internetConnected)
                stats += "\n" + Program.staticStrings[38] + ic.getReceivedBytesNumber() + "\n" + Program.staticStrings[39] + ic.getSentBytesNumber()
                    + "\n" + Program.staticStrings[40] + TimeSpan.FromSeconds(ic.getDuration() / 1000) + "\n" + Program.staticStrings[41] + ic.getSpeed() + " bps";
            statsLabel.Text = stats;
            if (sManager != null)
            {
                // Unread messages are marked with a star.
                Func<SmsH, string> text = delegate(SmsH m) { return (m.statu == SmsStatusCodes.REC_UNREAD ? "* " : "") + m.no + "  " + m.date; };
                // ToArray takes a snapshot of each manager's list; fill redraws only when the
                // snapshot differs, so the user's selection is kept between ticks.
                simShown = fill(listBox3, sManager.simMessages.ToArray(), simShown, text);
                pcShown = fill(listBox4, sManager.pcMessages.ToArray(), pcShown, text);
            }
            if (pbManager != null)
            {
                simBookShown = fill(listBox5, pbManager.simPhoneBook.ToArray(), simBookShown, delegate(PhoneBookEntry p) { return p.name + "  " + p.number; });
                pcBookShown = fill(listBox6, pbManager.pcPhoneBook.ToArray(), pcBookShown, delegate(PhoneBookEntry p) { return p.name + "  " + p.number; });
            }
        }

        /// <summary>
        /// Refills the list box only when the list changed since it was last shown.
        /// </summary>
        private T[] fill<T>(ListBox lb, T[] now, T[] shown, Func<T, string> text)
        {
            // A trace: shown holds [a, b]. If now holds the same two objects, nothing is redrawn.
            // If now is [a, c] or [a, b, d], the box is cleared and refilled. Equal-looking
            // entries that are new objects count as changed. The returned array becomes the
            // caller's new shown array.
            bool same = now.Length == shown.Length;
            for (int i = 0; same && i < now.Length; i++)
                same = ReferenceEquals(now[i], shown[i]);
            if (same)
                return shown;
            lb.Items.Clear();
            foreach (T item in now)
                lb.Items.Add(text(item));
            return now;
        }

        // internet page
        private void listProfiles()
        {
            // Rows follow ProfileManager.profileList, which selectedProfile indexes by row.
            listBox2.Items.Clear();
            foreach (Profile p in ProfileManager.profileList)
                listBox2.Items.Add(p.name);
        }

        private Profile selectedProfile()
        {
            // Shows a message and returns null when no row is selected; every caller stops on
            // null.
            if (listBox2.SelectedIndex == -1)
            {
                MyDialogBox.ShowBox(Program.staticStrings[42], 1);
                return null;
            }
            return ProfileManager.profileList[listBox2.SelectedIndex];
        }

        private void useProfile_Click(object sender, EventArgs e)
        {
            Profile p = selectedProfile();
            if (p == null)
                return;
            // The choice is also saved in settings as activeProfileName.
            ProfileManager.setActiveProfile(p.name);
            Settings1.Default.activeProfileName = p.name;
            Settings1.Default.Save();
        }

        private void newProfile_Click(object sender, EventArgs e)
        {
            // Modal; the list is reloaded after the dialog closes, whatever the user did.
            new ProfileForm(null).ShowDialog(this);
            listProfiles();
        }

        private void editProfile_Click(object sender, EventArgs e)
        {
            Profile p = selectedProfile();
            if (p == null)
                return;
            new ProfileForm(p).ShowDialog(this);
            listProfiles();
        }

        private void deleteProfile_Click(object sender, EventArgs e)
        {
            Profile p = selectedProfile();
            // The confirmation is asked only when a profile is selected, and only an answer of "1"
            // deletes it.
            if (p == null || MyDialogBox.ShowBox(Program.staticStrings[127], 2) != "1")
                return;
            ProfileManager.deleteProfile(p.name);
            listProfiles();
        }

        private void internetConnect_Click(object sender, EventArgs e)
        {
            // Dials with the active profile, not with the profile selected in the list.
            Profile p = ProfileManager.getActiveProfile();
            if (p == null)
            {
                MyDialogBox.ShowBox(Program.staticStrings[42], 1);
                return;
            }
            // When the modem is open, its first PDP context is set to the profile's APN before
            // dialling; without a modem connection the dial still goes ahead.
            if (connection != null)
                connection.komutGonder("AT+CGDCONT=1,\"IP\",\"" + p.apn + "\"");
            // Dialling blocks, so it runs on a worker. The VPN path marks the link connected once
            // connectVPN returns; the modem path passes this form as listener and waits for
            // rasConn_Connected.
            run(delegate
            {
                if (p.vpn)
                {
                    ic = new InternetConnector(p.connectionName, p.pbkPath);
                    ic.connectVPN();
                    internetConnected = true;
                }
                else
                {
                    ic = new InternetConnector(p.connectionName, this);
                    ic.connect();
                }
            });
        }

        private void internetDisconnect_Click(object sender, EventArgs e)
        {
            if (ic == null)
                return;
            ic.disconnect();
            internetConnected = false;
            // The system proxy is reset only when this form switched it on in rasConn_Connected.
            if (proxyOn)
                Program.Change_IE_Settings("", false);
            proxyOn = false;
        }

        public void rasConn_Disconnected(object sender, EventArgs e)
        {
            // The RAS callbacks arrive on other threads; BeginInvoke posts the change to the
            // window without making the caller wait.
            BeginInvoke((MethodInvoker)delegate { internetConnected = false; dialState = Program.staticStrings[31]; });
        }

        public void rasConn_Error(object sender, RasErrorEventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                internetConnected = false;
                dialState = Program.staticStrings[31];
                MyDialogBox.ShowBox(e.ErrorCode + ": " + e.ErrorMessage, 1);
            });
        }

        public void rasConn_DialNotify1(object sender, RasDialNotify1EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate { dialState = e.State; });
        }

        public void rasConn_Connected(object sender, EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                internetConnected = true;
                Profile p = ProfileManager.getActiveProfile();
                // A profile with a proxy server sets the system proxy to "server:port" and records
                // that it did, so disconnecting can reset it.
                if (p != null && p.proxyServer.Length > 0)
                {
                    Program.Change_IE_Settings(p.proxyServer + ":" + p.proxyPort, true);
                    proxyOn = true;
                }
            });
        }

        public void rcnNotify_Notify(object sender, RasNotifyEventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate { dialState = e.EntryName; });
        }

        // sms page
        private void smsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // The sender tells which list changed; the bound check skips a row index beyond the
            // array that was drawn.
            SmsH[] shown = lb == listBox3 ? simShown : pcShown;
            if (lb.SelectedIndex != -1 && lb.SelectedIndex < shown.Length)
                textBox1.Text = shown[lb.SelectedIndex].text;
        }

        private void smsRefresh_Click(object sender, EventArgs e)
        {
            // The new lists appear on the next timer tick that sees a change.
            run(sManager.updateList);
        }

        private void newSms_Click(object sender, EventArgs e)
        {
            new SmsForm(sManager).ShowDialog();
        }

        private void campaigns_Click(object sender, EventArgs e)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<CampaignItem>));
            // campaigns.xml is read from the folder that holds the executable.
            StreamReader reader = new StreamReader(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar)) + "\\campaigns.xml");
            List<CampaignItem> campaigns = (List<CampaignItem>)serializer.Deserialize(reader);
            reader.Close();
            new KampanyaForm(this, campaigns).ShowDialog();
        }

        // phone book page
        private void addToSim_Click(object sender, EventArgs e)
        {
            string name = MyDialogBox.ShowBox(Program.staticStrings[57], 3);
            // An empty name skips the number prompt, and nothing is added unless both are given.
            string number = name.Length == 0 ? "" : MyDialogBox.ShowBox(Program.staticStrings[58], 3);
            if (number.Length > 0)
                pbManager.addNewEntryToSim(name, number);
        }

        private void deleteFromSim_Click(object sender, EventArgs e)
        {
            if (listBox5.SelectedIndex != -1)
                pbManager.deleteFromSim(simBookShown[listBox5.SelectedIndex].id);
        }

        private void addToPc_Click(object sender, EventArgs e)
        {
            string name = MyDialogBox.ShowBox(Program.staticStrings[57], 3);
            string number = name.Length == 0 ? "" : MyDialogBox.ShowBox(Program.staticStrings[58], 3);
            if (number.Length > 0)
                pbManager.addPcEntry(new PhoneBookEntry(0, number, number.IndexOf("+") == -1 ? "129" : "145", name));
        }

        private void deleteFromPc_Click(object sender, EventArgs e)
        {
            if (listBox6.SelectedIndex != -1)
                pbManager.deleteFromPc(pcBookShown[listBox6.SelectedIndex].id);
        }

        private void savePhoneBook_Click(object sender, EventArgs e)
        {
            pbManager.saveInstance();
        }

        private void importPhoneBook_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
                pbManager.pcPhoneBook = new PhoneBookManager(connection, true, dialog.FileName, this).pcPhoneBook;
        }

        // settings page
        private void changePin_Click(object sender, EventArgs e)
        {
            string pin = MyDialogBox.ShowBox(Program.staticStrings[61], 3);
            // An empty current PIN skips the new-PIN prompt; the change runs on a worker, which
            // shows message 21 on WRONG_PIN and 62 otherwise.
            string newPin = pin.Length == 0 ? "" : MyDialogBox.ShowBox(Program.staticStrings[20], 3);
            if (newPin.Length > 0)
                run(delegate { ask(authManager.changePin(pin, newPin) == AuthCodes.WRONG_PIN ? 21 : 62, 1); });
        }

        private void pinLock_Click(object sender, EventArgs e)
        {
            // The box state the user chose decides between openPinLock and closePinLock.
            // Afterwards the box is set to what the modem reports, so after a wrong PIN it still
            // shows the SIM's real state.
            bool on = checkBox1.Checked;
            string pin = MyDialogBox.ShowBox(Program.staticStrings[61], 3);
            if (pin.Length == 0)
                return;
            run(delegate
            {
                string status = on ? authManager.openPinLock(pin) : authManager.closePinLock(pin);
                bool lockOn = authManager.getCLCKState();
                ui(delegate { checkBox1.Checked = lockOn; });
                ask(status == AuthCodes.WRONG_PIN ? 21 : 151, 1);
            });
        }

        private void searchOperators_Click(object sender, EventArgs e)
        {
            listBox7.Items.Clear();
            showWaitForm();
            run(delegate
            {
                opManager.retrieveOperatorList();
                // Polls every 500 ms with no time limit; the wait window stays up until refreshed
                // is set.
                while (!opManager.refreshed)
                    Thread.Sleep(500);
                // A copy: the manager clears its list when a later current-operator reply comes.
                providers = new List<NetworkProvider>(opManager.networkProviders);
                ui(delegate
                {
                    foreach (NetworkProvider np in providers)
                        listBox7.Items.Add(np.longName + "  (" + np.definer + ")");
                });
                closeWaitForm();
            });
        }

        /// <summary>
        /// Rows of listBox7 map to this list by index; it is filled only by searchOperators_Click.
        /// </summary>
        private List<NetworkProvider> providers;

        private void selectOperator_Click(object sender, EventArgs e)
        {
            if (listBox7.SelectedIndex == -1)
                return;
            NetworkProvider np = providers[listBox7.SelectedIndex];
            showWaitForm();
            run(delegate
            {
                int reg = opManager.selectOperator(np);
                opManager.retrieveCurrentOperator();
                closeWaitForm();
                // Shows message 68 when reg is 1, 69 when it is 5, and 70 for any other value.
                ask(reg == 1 ? 68 : reg == 5 ? 69 : 70, 1);
            });
        }

        private void automatic_Click(object sender, EventArgs e)
        {
            run(delegate
            {
                opManager.automaticSelectionOn();
                // The Huawei manager asks for the operator itself once the modem is registered.
                if (!(opManager is HuaweiOperatorManager))
                    opManager.retrieveCurrentOperator();
            });
        }

        private void mode_Click(object sender, EventArgs e)
        {
            // The sender's position in modeButtons picks the mode: 0 and 1 set a preference, 2 and
            // 3 restrict to one mode. AT^SYSINFO then asks for the updated system info.
            int i = Array.IndexOf(modeButtons, sender);
            if (i == 0)
                bwSelector.gprsPreffered();
            else if (i == 1)
                bwSelector.ThirdGenGPreffered();
            else if (i == 2)
                bwSelector.gprsOnly();
            else
                bwSelector.ThirdGenOnly();
            connection.komutGonder("AT^SYSINFO");
        }

        private void saveSettings_Click(object sender, EventArgs e)
        {
            // A leading '+' is stripped before saving; for example, "+123" is stored as "123".
            Settings1.Default.smsC = textBox2.Text.Replace("+", "");
            Settings1.Default.simStore = checkBox2.Checked;
            Settings1.Default.smsReport = checkBox3.Checked;
            Settings1.Default.Save();
            MyDialogBox.ShowBox(Program.staticStrings[128], 1);
        }

        // sim menu
        private void simMenu_Click(object sender, EventArgs e)
        {
            run(delegate
            {
                stkManager.getMainMenu();
                // Waits up to 50 × 100 ms = 5 s for StkManager.wait to clear. If it is still set,
                // message 130 is shown; otherwise the menu window opens.
                for (int i = 0; StkManager.wait && i < 50; i++)
                    Thread.Sleep(100);
                if (StkManager.wait)
                    ask(130, 1);
                else
                    showOpForm(true);
            });
        }

        public void showOpForm(bool mainMenu)
        {
            // Keeps one STK window: it is created again only after being closed, otherwise it just
            // shows the requested menu.
            BeginInvoke((MethodInvoker)delegate
            {
                if (opForm == null || opForm.IsDisposed)
                {
                    opForm = new STKOperationsForm(stkManager, mainMenu);
                    opForm.Show();
                }
                else
                    opForm.showMenu(mainMenu);
                opFormIsShown = true;
            });
        }

        public void showTextForm()
        {
            // props[1] is read on the calling thread before posting. An answer of "1" confirms the
            // text; any other answer goes back with menuBack(1).
            string text = stkManager.props[1];
            BeginInvoke((MethodInvoker)delegate
            {
                if (MyDialogBox.ShowBox(text, 2) == "1")
                    stkManager.validateTextDisplay();
                else
                    stkManager.menuBack(1);
            });
        }

        public void showFormI()
        {
            string prompt = stkManager.props[0];
            // props[1] must parse as an integer, or int.Parse throws on the calling thread before
            // anything is posted.
            int type = int.Parse(stkManager.props[1]);
            BeginInvoke((MethodInvoker)delegate
            {
                string text = MyDialogBox.ShowBox(prompt, 3);
                // While bulk signing waits for a password, the typed text also goes to
                // bulkManager; it is sent to the SIM in both cases.
                if (StkManager.bulkFlag && BulkSignManager.waitingForPassword)
                    stkManager.bulkManager.setPassword(text);
                stkManager.sendText(type, text);
            });
        }

        public void showWaitForm()
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // One wait window is reused; closing a modeless form disposes it, so the next call
                // builds a new one with its label.
                if (waitForm == null || waitForm.IsDisposed)
                {
                    waitForm = new Form();
                    waitForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                    waitForm.ControlBox = false;
                    waitForm.StartPosition = FormStartPosition.CenterScreen;
                    waitForm.ClientSize = new Size(220, 50);
                    waitForm.Text = Program.staticStrings[10];
                    addLabel(waitForm, Program.staticStrings[108], 20, 16, 180);
                }
                waitForm.Show();
            });
        }

        public void closeWaitForm()
        {
            // Posted like showWaitForm, so on the window's thread it runs after any earlier posted
            // show.
            BeginInvoke((MethodInvoker)delegate
            {
                if (waitForm != null)
                    waitForm.Close();
            });
        }
    }
}
