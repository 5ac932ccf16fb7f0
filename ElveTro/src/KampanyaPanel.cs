/*
 * Shows one campaign in a bordered white panel: a bold heading, a description below it, and a
 * checkbox captioned from Program.staticStrings. The three controls are public so the hosting form
 * can read them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// One campaign in KampanyaForm: its heading, its description and the box that selects it.
    /// </summary>
    public class KampanyaPanel : UserControl
    {
        private IContainer components = null;

        public Label label1;

        public Label label2;

        /// <summary>
        /// Public so the owning form can read whether this campaign was chosen.
        /// </summary>
        public CheckBox checkBox1;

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
            this.label2 = new Label();
            this.checkBox1 = new CheckBox();
            this.SuspendLayout();
            this.label1.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, (byte)162);
            this.label1.ForeColor = Color.FromArgb(64, 64, 64);
            this.label1.Location = new Point(8, 6);
            this.label1.Name = "label1";
            this.label1.Size = new Size(450, 20);
            this.label2.Location = new Point(8, 30);
            this.label2.Name = "label2";
            this.label2.Size = new Size(450, 50);
            this.checkBox1.Location = new Point(8, 84);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(200, 22);
            this.checkBox1.TabIndex = 0;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBox1);
            this.Name = "KampanyaPanel";
            this.Size = new Size(470, 115);
            this.ResumeLayout(false);
        }

        public KampanyaPanel(string head, string desc)
        {
            InitializeComponent();
            label1.Text = head;
            label2.Text = desc;
            checkBox1.Text = Program.staticStrings[138];
        }
    }
}
