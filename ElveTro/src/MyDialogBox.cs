/*
 * A modal message form for the whole program. The private constructor picks which controls show
 * for the given type. The two button handlers store a reply in result and close the form. ShowBox
 * runs the form, reads result after it closes and then disposes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// The program's message box. Type 1 shows a message with OK and returns "1"; type 2 asks a
    /// question and returns "1" for OK or "0" for Cancel; type 3 asks for a text and returns it, or
    /// "" when cancelled.
    /// </summary>
    public class MyDialogBox : Form
    {
        private IContainer components = null;
        private Label label1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        /// <summary>
        /// This is the reply when the form is closed without a button, e.g. from the title bar:
        /// type 2 then gives "0", and type 3 overwrites it with "" in the constructor.
        /// </summary>
        private string result = "0";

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
            this.textBox1 = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(326, 60);
            this.textBox1.Location = new Point(15, 78);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(320, 20);
            this.button1.Location = new Point(178, 108);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 25);
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(260, 108);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 25);
            this.button2.Click += new EventHandler(this.button2_Click);
            this.AcceptButton = this.button1;
            this.CancelButton = this.button2;
            this.ClientSize = new Size(350, 145);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MyDialogBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ElveTro";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MyDialogBox(string text, int type)
        {
            InitializeComponent();
            label1.Text = text;
            // The texts are not loaded yet when the start itself fails.
            bool loaded = Program.staticStrings != null && Program.staticStrings.Length > 2;
            button1.Text = loaded ? Program.staticStrings[1] : "OK";
            button2.Text = loaded ? Program.staticStrings[2] : "Cancel";
            // Only type 3 shows the text box, and the button handlers use its visibility to tell
            // type 3 apart.
            textBox1.Visible = (type == 3);
            button2.Visible = (type != 1);
            if (type == 3)
                result = "";
        }

        public static string ShowBox(string text, int type)
        {
            MyDialogBox box = new MyDialogBox(text, type);
            box.ShowDialog();
            // Type 1 always answers "1", however the form was closed.
            string answer = (type == 1) ? "1" : box.result;
            box.Dispose();
            return answer;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Type 3 returns the typed text, even when it is empty; the other types return "1".
            result = textBox1.Visible ? textBox1.Text : "1";
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            result = textBox1.Visible ? "" : "0";
            Close();
        }
    }
}
