/*
 * Lays out one label and one text box per entry of texts. It fills the boxes from a profile or
 * from defaults, and on OK turns the box texts back into ProfileManager calls. Box positions must
 * match the indexes used in the constructor and in button1_Click: box 5 is the password, boxes 6
 * to 11 are limits, and boxes 13 and 14 are the proxy. Both paths end with ProfileManager.saveAll.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// Makes a new dial-up profile or edits one, with every field ProfileManager keeps. A new
    /// profile is saved at once; a vpn profile takes no proxy.
    /// </summary>
    public class ProfileForm : Form
    {
        private IContainer components = null;
        // name, connection name, phone book, apn, apn user, apn password, daily/weekly/monthly
        // minutes and bytes, dial number, proxy server, proxy port
        private static int[] texts = { 109, 110, 111, 112, 113, 114, 115, 117, 118, 119, 120, 121, 122, 123, 124 };
        /// <summary>
        /// One box per entry of texts, in the same order; each row sits 26 pixels below the one
        /// before.
        /// </summary>
        private TextBox[] boxes;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private Button button1;
        private Button button2;
        /// <summary>
        /// This is null while a new profile is made, and on OK it decides between updateProfile and
        /// addNewProfile.
        /// </summary>
        private Profile profile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Needs Program.staticStrings loaded, since the labels read indexes up to 126 from it.
        /// </summary>
        private void InitializeComponent()
        {
            this.boxes = new TextBox[texts.Length];
            this.SuspendLayout();
            for (int i = 0; i < texts.Length; i++)
            {
                Label l = new Label();
                l.Location = new Point(10, 13 + 26 * i);
                l.Size = new Size(160, 18);
                l.Text = Program.staticStrings[texts[i]];
                this.boxes[i] = new TextBox();
                this.boxes[i].Location = new Point(175, 10 + 26 * i);
                this.boxes[i].Size = new Size(230, 20);
                this.Controls.Add(l);
                this.Controls.Add(this.boxes[i]);
            }
            this.boxes[5].UseSystemPasswordChar = true;
            this.checkBox1 = new CheckBox();
            this.checkBox1.Location = new Point(10, 10 + 26 * texts.Length);
            this.checkBox1.Size = new Size(190, 22);
            this.checkBox1.Text = Program.staticStrings[125];
            this.checkBox2 = new CheckBox();
            this.checkBox2.Location = new Point(210, 10 + 26 * texts.Length);
            this.checkBox2.Size = new Size(190, 22);
            this.checkBox2.Text = Program.staticStrings[126];
            this.button1 = new Button();
            this.button1.Location = new Point(230, 45 + 26 * texts.Length);
            this.button1.Size = new Size(85, 28);
            this.button1.Text = Program.staticStrings[1];
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2 = new Button();
            this.button2.Location = new Point(320, 45 + 26 * texts.Length);
            this.button2.Size = new Size(85, 28);
            this.button2.Text = Program.staticStrings[2];
            this.button2.Click += new EventHandler(this.button2_Click);
            this.AcceptButton = this.button1;
            this.CancelButton = this.button2;
            this.ClientSize = new Size(420, 85 + 26 * texts.Length);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfileForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Program.staticStrings[10];
            this.ResumeLayout(false);
        }

        /// <param name="p">the profile to edit, or null for a new one</param>
        public ProfileForm(Profile p)
        {
            InitializeComponent();
            profile = p;
            if (p == null)
            {
                // Defaults in box order: a phone book in Personal\ElveTro, zero limits in boxes 6
                // to 11, and "*99#" as the dial number in box 12.
                string[] values = { "", "", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ElveTro\rasphone.pbk",
                                    "", "", "", "0", "0", "0", "0", "0", "0", "*99#", "", "" };
                for (int i = 0; i < values.Length; i++)
                    boxes[i].Text = values[i];
                return;
            }
            // Box 5 shows the decrypted password, so an unreadable stored password throws here
            // before the form opens.
            string[] current = { p.name, p.connectionName, p.pbkPath, p.apn, p.APNusername, p.getApnPassword(),
                                 p.dailyLimitMinute.ToString(), p.dailyLimitByte.ToString(), p.weeklyLimitMinute.ToString(),
                                 p.weeklyLimitByte.ToString(), p.monthlyLimitMinute.ToString(), p.monthlyLimitByte.ToString(),
                                 p.phoneNumber, p.proxyServer, p.proxyPort };
            for (int i = 0; i < current.Length; i++)
                boxes[i].Text = current[i];
            // updateProfile finds the profile by its name.
            boxes[0].ReadOnly = true;
            checkBox1.Checked = p.compression;
            checkBox2.Checked = p.vpn;
            // The vpn choice is fixed once a profile exists, since updateProfile takes no vpn
            // flag.
            checkBox2.Enabled = false;
        }

        /// <summary>
        /// Returns 0 when the text is not a whole number that fits an int, e.g. "", "12a" or
        /// "3000000000".
        /// </summary>
        private int number(int box)
        {
            int value;
            int.TryParse(boxes[box].Text, out value);
            return value;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string[] v = new string[boxes.Length];
            for (int i = 0; i < boxes.Length; i++)
                v[i] = boxes[i].Text;
            // Without a name nothing is saved and the form stays open.
            if (v[0].Length == 0)
                return;
            // An empty connection name takes the profile name, e.g. Home gives connection Home.
            if (v[1].Length == 0)
                v[1] = v[0];
            // The device comes from Form1.selectedModem, else from the edited profile, else an
            // empty modem entry, so a profile always gets one.
            Ras.DeviceInfo di = Form1.selectedModem;
            if (di == null && profile != null)
                di = profile.di;
            if (di == null)
            {
                di = new Ras.DeviceInfo();
                di.DeviceName = "";
                di.DeviceType = "modem";
            }
            // A new vpn profile uses the constructor without proxy, so boxes 13 and 14 are ignored
            // for it.
            if (profile != null)
                ProfileManager.updateProfile(v[0], v[1], v[2], v[3], checkBox1.Checked, v[4], v[5], number(6), number(7), number(8),
                                             number(9), number(10), number(11), v[12], di, v[13], v[14]);
            else if (checkBox2.Checked)
                ProfileManager.addNewProfile(v[0], v[1], v[2], v[3], checkBox1.Checked, v[4], v[5], number(6), number(7), number(8),
                                             number(9), number(10), number(11), v[12], di, true);
            else
                ProfileManager.addNewProfile(v[0], v[1], v[2], v[3], checkBox1.Checked, v[4], v[5], number(6), number(7), number(8),
                                             number(9), number(10), number(11), v[12], di, v[13], v[14]);
            ProfileManager.saveAll();
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
