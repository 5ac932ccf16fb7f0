using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// Lists the SIM toolkit main menu or the current sub menu and passes the user's choice to the
    /// StkManager.
    /// </summary>
    public class STKOperationsForm : Form
    {
        /// <summary>
        /// Set by StkManager when the SIM rejected the chosen item. The session has then ended on
        /// the modem, so the next refresh lists the main menu again.
        /// </summary>
        public static bool unsupported = false;

        private IContainer components = null;

        private StkManager stk;

        private bool showingMainMenu;

        private Label label1;

        private ListBox listBox1;

        private Button button1;

        private Button button2;

        private Button button3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.listBox1 = new ListBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.SuspendLayout();
            this.label1.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, (byte)162);
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(300, 22);
            this.listBox1.Location = new Point(12, 36);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(300, 199);
            this.listBox1.TabIndex = 0;
            this.listBox1.DoubleClick += new EventHandler(this.button1_Click);
            this.button1.Location = new Point(12, 243);
            this.button1.Name = "button1";
            this.button1.Size = new Size(96, 27);
            this.button1.TabIndex = 1;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(114, 243);
            this.button2.Name = "button2";
            this.button2.Size = new Size(96, 27);
            this.button2.TabIndex = 2;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.button3.Location = new Point(216, 243);
            this.button3.Name = "button3";
            this.button3.Size = new Size(96, 27);
            this.button3.TabIndex = 3;
            this.button3.Click += new EventHandler(this.button3_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 282);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button3);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "STKOperationsForm";
            this.FormClosing += new FormClosingEventHandler(this.STKOperationsForm_FormClosing);
            this.ResumeLayout(false);
        }

        public STKOperationsForm(StkManager stk, bool mainMenu)
        {
            this.stk = stk;
            InitializeComponent();
            this.Text = Program.staticStrings[135];
            button1.Text = Program.staticStrings[136];
            button2.Text = Program.staticStrings[137];
            button3.Text = Program.staticStrings[51];
            showMenu(mainMenu);
        }

        /// <summary>
        /// Refills the list with the main menu or the current sub menu. After an unsupported item,
        /// or once menuBack(0) has ended the session, the main menu is listed whatever was asked.
        /// </summary>
        public void showMenu(bool mainMenu)
        {
            if (unsupported || StkManager.sessionEnded)
            {
                mainMenu = true;
                unsupported = false;
            }
            showingMainMenu = mainMenu;
            label1.Text = mainMenu ? stk.mainMenuTitle : stk.menuTitle;
            listBox1.Items.Clear();
            StkMenuItem[] items = mainMenu ? stk.mainMenuArray : stk.menuArray;
            if (items != null)
                listBox1.Items.AddRange(items);
            // Back has nothing to return to from the main menu.
            button2.Enabled = !mainMenu;
        }

        /// <summary>
        /// Select sends the chosen item's position in the listed array.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0)
                return;
            if (showingMainMenu)
                stk.selectMainMenuItem(listBox1.SelectedIndex);
            else
                stk.selectSubMenuItem(listBox1.SelectedIndex);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            stk.menuBack(1);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing leaves the toolkit on the modem and tells the owner the form is gone.
        /// </summary>
        private void STKOperationsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            stk.menuBack(0);
            stk.Exit();
        }
    }
}
