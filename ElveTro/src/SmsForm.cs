/*
 * Dialog that takes a ';'-separated list of recipients and a message body, and sends the body to
 * each recipient in turn through the SmsManager passed to the constructor. Every send that fails
 * gets its own dialog. The captions come from Program.staticStrings once the controls exist. The
 * static smsNumber is updated before each send so other code can see how many sends remain in the
 * batch.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// Writes a new message and sends it to one or more recipients separated by ';'.
    /// </summary>
    public class SmsForm : Form
    {
        /// <summary>
        /// How many messages are still to be sent, counting the one being sent; SmsSender ends the
        /// send session only when it is below 2.
        /// </summary>
        public static int smsNumber;

        private IContainer components = null;

        private SmsManager manager;

        private Label label1;

        private TextBox textBox1;

        private Label label2;

        private TextBox textBox2;

        private Button button1;

        private Button button2;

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
            this.label2 = new Label();
            this.textBox2 = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.textBox1.Location = new Point(12, 30);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(360, 20);
            this.textBox1.TabIndex = 1;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 60);
            this.label2.Name = "label2";
            this.label2.TabIndex = 2;
            this.textBox2.Location = new Point(12, 78);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ScrollBars = ScrollBars.Vertical;
            this.textBox2.Size = new Size(360, 140);
            this.textBox2.TabIndex = 3;
            this.button1.Location = new Point(216, 228);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 25);
            this.button1.TabIndex = 4;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(297, 228);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 25);
            this.button2.TabIndex = 5;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Gainsboro;
            this.ClientSize = new Size(384, 265);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SmsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public SmsForm(SmsManager manager)
        {
            this.manager = manager;
            InitializeComponent();
            // Captions are set only after InitializeComponent, because the labels and buttons are
            // created there and are null before it.
            this.Text = Program.staticStrings[80];
            label1.Text = Program.staticStrings[81];
            label2.Text = Program.staticStrings[82];
            button1.Text = Program.staticStrings[83];
            button2.Text = Program.staticStrings[51];
        }

        /// <summary>
        /// Sends the text to each recipient in turn. A message reference is one octet, so a
        /// result found in the error table is the modem's error code for that recipient; -1 is
        /// reported as an unknown error.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // RemoveEmptyEntries drops the empty pieces left by ";;" or a trailing ';', so "a;;b;"
            // gives two recipients. An empty field sends nothing and just closes the form.
            string[] numbers = textBox1.Text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            ErrorCodes codes = new ErrorCodes();
            for (int i = 0; i < numbers.Length; i++)
            {
                // Counts down through the batch: with three recipients it is 3, 2 and 1 during the
                // sends, then 0 after the loop.
                smsNumber = numbers.Length - i;
                string no = numbers[i].Trim();
                int result = manager.sendMessage(no, textBox2.Text, Settings1.Default.simStore);
                // -1: the modem gave a bare error or no answer
                if (result == -1)
                    result = (int)ErrorCodes.sonuclar.UNKNOWN_ERROR;
                // A result that is not a key of codes.statu is taken as success and shows nothing.
                // A failure shows a dialog, and the loop still goes on to the next recipient.
                if (codes.statu.ContainsKey(result))
                {
                    MyDialogBox.ShowBox(Program.staticStrings[84] + " (" + no + "): " + codes.statu[result], 1);
                }
            }
            smsNumber = 0;
            // The form closes after the whole batch, whether or not some sends failed.
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
