/*
 * Shows a two-button language choice. Either button calls chooseLanguage, which writes the code to
 * userSettings beside the executable, also stores it in Settings1, and restarts the program.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ElveTro
{
    /// <summary>
    /// First run: the user picks the language, which is written as the first line of userSettings
    /// beside the executable; the program then starts again with the main window.
    /// </summary>
    public class Setup : Form
    {
        private IContainer components = null;
        private Label label1;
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
            this.button1 = new Button();
            this.button2 = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(260, 20);
            this.label1.Text = "Dil seçiniz / Select your language";
            this.button1.Location = new Point(15, 45);
            this.button1.Name = "button1";
            this.button1.Size = new Size(120, 30);
            this.button1.Text = "Türkçe";
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(150, 45);
            this.button2.Name = "button2";
            this.button2.Size = new Size(120, 30);
            this.button2.Text = "English";
            this.button2.Click += new EventHandler(this.button2_Click);
            this.ClientSize = new Size(285, 90);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Setup";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ElveTro";
            this.ResumeLayout(false);
        }

        public Setup()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // tr makes Main load the file named strings, while en loads the file en.
            chooseLanguage("tr");
        }

        private void button2_Click(object sender, EventArgs e)
        {
            chooseLanguage("en");
        }

        private void chooseLanguage(string lang)
        {
            // Overwrites any earlier userSettings; Main reads only its first line.
            StreamWriter writer = new StreamWriter(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar)) + "\\userSettings");
            writer.WriteLine(lang);
            writer.Close();
            Settings1.Default.lang = lang;
            Settings1.Default.Save();
            // The new process finds userSettings, so Main loads the chosen text file and opens
            // Form1.
            Application.Restart();
        }
    }
}
