/*
 * Shows the campaigns as stacked panels in a borderless window, each panel with a checkbox, and
 * sends one message for each ticked campaign once a dialog confirms it. The constructor builds one
 * KampanyaPanel per campaign inside a scrolling panel. When the form is first shown, its height is
 * fitted to the campaign count. button1_Click pairs the panels with cList by index. The left and
 * middle title pictures let the user drag the window: mouse down records the cursor, each move
 * shifts the form, and mouse up stops the drag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// This form will be used to list all campaigns available.
    /// </summary>
    public class KampanyaForm : Form
    {
        /// <summary>
        /// Owns the tooltip, which is created with this container, so Dispose releases it with the
        /// form.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Its sManager sends the messages in button1_Click.
        /// </summary>
        private Form1 manager;

        private List<CampaignItem> cList;

        private KampanyaPanel[] panelArray;

        private Button button1;

        private PictureBox pictureBox3;

        private PictureBox pictureBox2;

        private PictureBox pictureBox1;

        private Panel panel1;

        private ToolTip toolTip1;

        private Button button2;

        /// <summary>
        /// The last cursor position in screen coordinates seen during a drag.
        /// </summary>
        private Point offset;

        /// <summary>
        /// Is true from mouse down on a title picture until mouse up, and only then does mouse
        /// movement move the form.
        /// </summary>
        private bool drag;

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose, not on finalization.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lime is the transparency key, so lime areas of the title pictures show through.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(KampanyaForm));
            this.button1 = new Button();
            this.pictureBox3 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.panel1 = new Panel();
            this.toolTip1 = new ToolTip(this.components);
            this.button2 = new Button();
            ((ISupportInitialize)this.pictureBox3).BeginInit();
            ((ISupportInitialize)this.pictureBox2).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            this.button1.BackColor = SystemColors.Window;
            this.button1.BackgroundImage = Resource1.buton_back;
            this.button1.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, (byte)162);
            this.button1.ForeColor = Color.FromArgb(64, 64, 64);
            this.button1.Location = new Point(15, 445);
            this.button1.Name = "button1";
            this.button1.Size = new Size(380, 30);
            this.button1.TabIndex = 1;
            this.button1.Text = "Seçili Kampanyalara Dahil Ol";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.pictureBox3.BackgroundImage = Resource1.window_back;
            this.pictureBox3.Location = new Point(175, 0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(286, 38);
            this.pictureBox3.TabIndex = 13;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.MouseMove += new MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox3.Click += new EventHandler(this.pictureBox3_Click);
            this.pictureBox3.MouseDown += new MouseEventHandler(this.pictureBox3_MouseDown);
            this.pictureBox3.MouseUp += new MouseEventHandler(this.pictureBox1_MouseUp);
            this.pictureBox2.BackColor = Color.Lime;
            this.pictureBox2.Image = Resource1.window_right;
            this.pictureBox2.Location = new Point(460, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(40, 38);
            this.pictureBox2.TabIndex = 12;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new EventHandler(this.pictureBox2_Click);
            this.pictureBox1.BackColor = Color.Lime;
            this.pictureBox1.Image = Resource1.window_left;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(185, 38);
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseMove += new MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseDown += new MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseUp += new MouseEventHandler(this.pictureBox1_MouseUp);
            this.panel1.AutoScroll = true;
            this.panel1.Location = new Point(1, 41);
            this.panel1.Margin = new Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(499, 398);
            this.panel1.TabIndex = 14;
            this.toolTip1.AutoPopDelay = 2000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.button2.BackColor = SystemColors.Window;
            this.button2.BackgroundImage = Resource1.buton_back;
            this.button2.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, (byte)162);
            this.button2.ForeColor = Color.FromArgb(64, 64, 64);
            this.button2.Location = new Point(401, 445);
            this.button2.Name = "button2";
            this.button2.Size = new Size(76, 30);
            this.button2.TabIndex = 15;
            this.button2.Text = "Kapat";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new Size(5, 100);
            this.BackColor = Color.Gainsboro;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(500, 486);
            this.ControlBox = false;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KampanyaForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TransparencyKey = Color.Lime;
            this.Load += new EventHandler(this.KampanyaForm_Load);
            this.Shown += new EventHandler(this.KampanyaForm_Shown);
            ((ISupportInitialize)this.pictureBox3).EndInit();
            ((ISupportInitialize)this.pictureBox2).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
        public KampanyaForm(Form1 owner, List<CampaignItem> campaigns)
        {
            manager = owner;
            cList = campaigns;
            InitializeComponent();
            // x stays at 2, so every panel is left aligned, and only y moves down.
            int x = 2;
            int y = 2;
            // panelArray is filled in cList order, and button1_Click pairs the two by index, so
            // both must keep the same order and length.
            panelArray = new KampanyaPanel[cList.Count];
            int i = 0;
            foreach (CampaignItem item in cList)
            {
                KampanyaPanel kp1 = new KampanyaPanel(item.head, item.desc);
                kp1.Location = new Point(x, y);
                // Both labels get the same tooltip, joined as "mainH : mainDes", so hovering
                // either label shows the campaign's fuller text.
                toolTip1.SetToolTip(kp1.label1, item.mainH + " : " + item.mainDes);
                toolTip1.SetToolTip(kp1.label2, item.mainH + " : " + item.mainDes);
                // Stacks the panels top to bottom with a 5 px gap.
                y = kp1.Bottom + 5;
                panel1.Controls.Add(kp1);
                this.panelArray[i] = kp1;
                i++;
            }
            // Replaces the designer's button texts with entries from Program.staticStrings. This
            // must run after InitializeComponent, which creates the buttons.
            button1.Text = Program.staticStrings[116];
            button2.Text = Program.staticStrings[51];
        }
        /// <summary>
        /// This button will initialize the sms sender for the selected campaigns.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int i = 0;
            int selection = 0;
            // Counts the ticked boxes first, so an empty selection shows a message and sends
            // nothing.
            foreach (CampaignItem item in cList)
            {
                if (panelArray[i].checkBox1.Checked)
                {
                    selection++;
                }
                i++;
            }
            if (selection == 0)
            {
                MyDialogBox.ShowBox(Program.staticStrings[178], 1);
                return;
            }
            // The dialog is opened with mode 2, and its answer comes back as a string checked
            // below.
            string response = MyDialogBox.ShowBox(Program.staticStrings[162], 2);
            // Messages are sent only when the dialog answers "1".
            if (response.CompareTo("1") == 0)
            {
                i = 0;
                foreach (CampaignItem item in cList)
                {
                    if (panelArray[i].checkBox1.Checked)
                    {
                        // Each short number is added to the list before its message is sent.
                        SmsManager.serviceShortNumbers.Add(item.sNum);
                        // Sends item.mText to the campaign's short number and passes the simStore
                        // setting along.
                        manager.sManager.sendMessage(item.sNum, item.mText, Settings1.Default.simStore);
                        selection++;
                    }
                    i++;
                }
            }
        }
        private void KampanyaForm_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// This method will resize the form and panels according to the total number of available campaigns.
        /// </summary>
        private void KampanyaForm_Shown(object sender, EventArgs e)
        {
            this.Width = 500;
            // Shrinks the panel only when the campaigns fit. For 2 campaigns, 240 < 398, so the
            // height becomes 240 + 10 + 10 = 260, and 270 after the next line. With 4 or more (480
            // ≥ 398) the panel keeps 398 and scrolls.
            if (cList.Count * 120 < panel1.Height)
            {
                panel1.Height = cList.Count * 120 + cList.Count * 5 + 10;
            }
            // The extra 10 px applies in both cases, so a scrolling panel grows from 398 to 408.
            panel1.Height += 10;
            // Both buttons are placed directly under the resized panel and keep their X positions.
            button1.Location = new Point(button1.Location.X, panel1.Location.Y + panel1.Height);
            button2.Location = new Point(button2.Location.X, panel1.Location.Y + panel1.Height);
            // For 2 campaigns this gives 270 + 30 + 38 + 40 = 378.
            this.Height = panel1.Height + button1.Height + pictureBox1.Height + 40;
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            // The right title picture acts as the window's close control.
            Close();
        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {

        }

        private void pictureBox3_MouseDown(object sender, MouseEventArgs e)
        {
            // Starts a drag the same way as pictureBox1_MouseDown, so the middle title picture
            // also moves the window.
            offset = new Point(Cursor.Position.X, Cursor.Position.Y);
            drag = true;
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (drag)
            {
                // Uses screen coordinates, so moving the form under the cursor does not skew the
                // delta. The offset is reset to the current position after each step.
                Location = new Point(Location.X + Cursor.Position.X - offset.X, Location.Y + Cursor.Position.Y - offset.Y);
                offset = new Point(Cursor.Position.X, Cursor.Position.Y);
            }
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            offset = new Point(Cursor.Position.X, Cursor.Position.Y);
            drag = true;
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // Both title pictures end the drag through this handler.
            drag = false;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Closes the form without sending anything.
            Close();
        }
    }
}
