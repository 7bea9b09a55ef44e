/*
 * Converts plugin files from one plugin type to another, either one file at a time (the "Single"
 * group) or every file in a folder (the "Mass" group). Each source type is taken from the file
 * extension (.dta, .ent or .cs become "DTA", "ENT" or "CS"), and that text is turned back into a
 * PluginManager.PluginType with Enum.Parse. The target type comes from combo boxes that are filled
 * with the enum's names. The browse buttons only fill the path text boxes. Those boxes'
 * TextChanged handlers then check the path and enable the matching Process button, which hands
 * each file to PluginManager.ConvertPlugin.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Extended;
using H3UtilityToolkit.PluginStuffs;

namespace Dranotra
{
    public class PluginConverter : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Extended.ExTextBox exTextBox28;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.ComboBox comboBox5;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Button button11;
        private System.Extended.ExTextBox exTextBox26;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Extended.ExTextBox exTextBox27;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.ComboBox comboBox4;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button button7;
        private System.Extended.ExTextBox exTextBox25;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.IContainer components = null;

        public PluginConverter()
        {
            InitializeComponent();

            // Caps the form at its designed size so it cannot be enlarged.
            MaximumSize = this.Size;

            // Both combo boxes list the enum names in declaration order; the handlers later parse
            // SelectedItem back by name, so the displayed strings must stay exact enum names.
            string[] pt = Enum.GetNames(typeof(PluginManager.PluginType));
            comboBox4.Items.AddRange(pt);
            comboBox4.SelectedIndex = 0;
            comboBox5.Items.AddRange((string[])pt.Clone());
            comboBox5.SelectedIndex = 0;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            OpenFileDialog opendlg = new OpenFileDialog();
            opendlg.Title = "Open File Dialog";
            opendlg.InitialDirectory = PluginManager.PluginDirectory;
            opendlg.Filter = "All Files (*.*)|*.*";
            if (opendlg.ShowDialog() == DialogResult.Cancel)
                return;
            exTextBox25.Text = opendlg.FileName;
        }

        /// <summary>
        /// Enables Process only for an existing file with one of three recognised extensions. The
        /// match is case-sensitive and includes the dot, so "x.DTA" shows "UNK" and leaves Process
        /// disabled. The shown type text is later fed to Enum.Parse, so each case must produce an
        /// enum name.
        /// </summary>
        private void exTextBox25_TextChanged(object sender, EventArgs e)
        {
            if (File.Exists(exTextBox25.Text))
            {
                button8.Enabled = true;
                switch (Path.GetExtension(exTextBox25.Text))
                {
                    case ".dta":
                        exTextBox27.Text = "DTA"; break;
                    case ".ent":
                        exTextBox27.Text = "ENT"; break;
                    case ".cs":
                        exTextBox27.Text = "CS"; break;
                    default:
                        exTextBox27.Text = "UNK";
                        button8.Enabled = false;
                        break;
                }
            }
            else
                button8.Enabled = false;
        }

        private void button8_Click(object sender, EventArgs e)
        {
            SaveFileDialog savedlg = new SaveFileDialog();
            savedlg.Title = "Save File Dialog";
            savedlg.FileName = Path.GetFileNameWithoutExtension(exTextBox25.Text);
            // Index 0, 1 and 2 select the DTA, ENT and CS filters; any other index leaves Filter
            // unset.
            switch (comboBox4.SelectedIndex)
            {
                case 0:
                    savedlg.Filter = "DTA Files (*.dta)|*.dta"; break;
                case 1:
                    savedlg.Filter = "ENT Files (*.ent)|*.ent"; break;
                case 2:
                    savedlg.Filter = "CS Files (*.cs)|*.cs"; break;
            }
            if (savedlg.ShowDialog() == DialogResult.Cancel)
                return;

            // With Maximum 1, the single step fills the bar before the conversion call, and the
            // bar is cleared once ConvertPlugin returns.
            progressBar1.Value = 0; progressBar1.Maximum = 1; progressBar1.Step = 1;
            progressBar1.PerformStep();
            PluginManager.ConvertPlugin(exTextBox25.Text, (PluginManager.PluginType)Enum.Parse(typeof(PluginManager.PluginType), exTextBox27.Text), savedlg.FileName, (PluginManager.PluginType)Enum.Parse(typeof(PluginManager.PluginType), comboBox4.SelectedItem.ToString()));
            progressBar1.Value = 0;
        }

        private void button11_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folddlg = new FolderBrowserDialog();
            folddlg.Description = "Please select the folder containing the plugins you wish to convert.";
            folddlg.SelectedPath = PluginManager.PluginDirectory;
            if (folddlg.ShowDialog() == DialogResult.Cancel)
                return;
            exTextBox26.Text = folddlg.SelectedPath;
        }

        /// <summary>
        /// Summarises the distinct recognised types among the folder's top-level files. For
        /// example, a.dta, b.cs and c.dta give "DTA, CS". Process is enabled for any existing
        /// folder, even one with no recognised files.
        /// </summary>
        private void exTextBox26_TextChanged(object sender, EventArgs e)
        {
            if (Directory.Exists(exTextBox26.Text))
            {
                button10.Enabled = true;
                exTextBox28.Text = string.Empty;
                string tempS = string.Empty;
                FileInfo[] plugins = new DirectoryInfo(exTextBox26.Text).GetFiles();
                foreach (FileInfo fo in plugins)
                {
                    switch (fo.Extension)
                    {
                        case ".dta":
                            tempS = "DTA"; break;
                        case ".ent":
                            tempS = "ENT"; break;
                        case ".cs":
                            tempS = "CS"; break;
                        default:
                            tempS = string.Empty;
                            break;
                    }
                    if (tempS != string.Empty)
                    {
                        // The Contains test on the whole summary keeps each type listed once. It
                        // works because none of "DTA", "ENT" and "CS" is a substring of another.
                        if (!exTextBox28.Text.Contains(tempS))
                            exTextBox28.Text += (exTextBox28.TextLength == 0 ? string.Empty : ", ") + tempS;
                    }
                }
            }
            else
                button10.Enabled = false;
        }

        private void button10_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folddlg = new FolderBrowserDialog();
            folddlg.Description = "Please select the folder in which you want the new plugins to be saved.";
            folddlg.SelectedPath = PluginManager.PluginDirectory;
            if (folddlg.ShowDialog() == DialogResult.Cancel)
                return;

            // The output extension is the lower-cased target name, so target "ENT" writes files
            // ending in ".ent".
            string ext = comboBox5.SelectedItem.ToString().ToLower();
            PluginManager.PluginType newp = (PluginManager.PluginType)Enum.Parse(typeof(PluginManager.PluginType), comboBox5.SelectedItem.ToString());
            FileInfo[] plugins = new DirectoryInfo(exTextBox26.Text).GetFiles();
            string pt = string.Empty;
            // Maximum counts every file, including unrecognised ones, and each file steps once, so
            // the bar is full after the last file whether or not it was converted.
            progressBar1.Value = 0; progressBar1.Maximum = plugins.Length; progressBar1.Step = 1;
            foreach (FileInfo fo in plugins)
            {
                progressBar1.PerformStep();
                switch (fo.Extension)
                {
                    case ".dta":
                        pt = "DTA"; break;
                    case ".ent":
                        pt = "ENT"; break;
                    case ".cs":
                        pt = "CS"; break;
                    default:
                        pt = string.Empty;
                        break;
                }
                if (pt != string.Empty)
                {
                    string file = Path.GetFileNameWithoutExtension(fo.Name);
                    string output = Path.Combine(folddlg.SelectedPath, string.Format("{0}.{1}", file, ext));
                    // Avoids overwriting. If x.ent exists it tries x(2).ent, then x(3).ent, and so
                    // on. Files written earlier in this same run also count as existing, so the
                    // a.cs/a.dta pair becomes a.ent and a(2).ent.
                    int i = 2;
                    while (File.Exists(output))
                    {
                        output = Path.Combine(folddlg.SelectedPath, string.Format("{0}({1}).{2}", file, i, ext));
                        i++;
                    }
                    PluginManager.ConvertPlugin(fo.FullName, (PluginManager.PluginType)Enum.Parse(typeof(PluginManager.PluginType), pt), output, newp);
                }
            }
            progressBar1.Value = 0;
        }

        /// <summary>
        /// Disposes the designer components container only on an explicit dispose, then lets the
        /// base form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.exTextBox28 = new System.Extended.ExTextBox();
            this.button10 = new System.Windows.Forms.Button();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.button11 = new System.Windows.Forms.Button();
            this.exTextBox26 = new System.Extended.ExTextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.exTextBox27 = new System.Extended.ExTextBox();
            this.button8 = new System.Windows.Forms.Button();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.button7 = new System.Windows.Forms.Button();
            this.exTextBox25 = new System.Extended.ExTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox10.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.exTextBox28);
            this.groupBox10.Controls.Add(this.button10);
            this.groupBox10.Controls.Add(this.comboBox5);
            this.groupBox10.Controls.Add(this.label21);
            this.groupBox10.Controls.Add(this.label22);
            this.groupBox10.Controls.Add(this.button11);
            this.groupBox10.Controls.Add(this.exTextBox26);
            this.groupBox10.Controls.Add(this.label23);
            this.groupBox10.Location = new System.Drawing.Point(218, 12);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(200, 266);
            this.groupBox10.TabIndex = 3;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Mass";
            // 
            // exTextBox28
            // 
            this.exTextBox28.Location = new System.Drawing.Point(18, 96);
            this.exTextBox28.Name = "exTextBox28";
            this.exTextBox28.ReadOnly = true;
            this.exTextBox28.Size = new System.Drawing.Size(166, 20);
            this.exTextBox28.TabIndex = 16;
            // 
            // button10
            // 
            this.button10.Enabled = false;
            this.button10.Location = new System.Drawing.Point(109, 225);
            this.button10.Name = "button10";
            this.button10.Size = new System.Drawing.Size(75, 23);
            this.button10.TabIndex = 15;
            this.button10.Text = "Process";
            this.button10.UseVisualStyleBackColor = true;
            this.button10.Click += new System.EventHandler(this.button10_Click);
            // 
            // comboBox5
            // 
            this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox5.FormattingEnabled = true;
            this.comboBox5.Location = new System.Drawing.Point(18, 151);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(166, 21);
            this.comboBox5.TabIndex = 14;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(15, 135);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(60, 13);
            this.label21.TabIndex = 13;
            this.label21.Text = "Convert To";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(15, 80);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(79, 13);
            this.label22.TabIndex = 11;
            this.label22.Text = "Current Type(s)";
            // 
            // button11
            // 
            this.button11.Location = new System.Drawing.Point(160, 39);
            this.button11.Name = "button11";
            this.button11.Size = new System.Drawing.Size(24, 23);
            this.button11.TabIndex = 10;
            this.button11.Text = "...";
            this.button11.UseVisualStyleBackColor = true;
            this.button11.Click += new System.EventHandler(this.button11_Click);
            // 
            // exTextBox26
            // 
            this.exTextBox26.Location = new System.Drawing.Point(18, 41);
            this.exTextBox26.Name = "exTextBox26";
            this.exTextBox26.Size = new System.Drawing.Size(136, 20);
            this.exTextBox26.TabIndex = 9;
            this.exTextBox26.TextChanged += new System.EventHandler(this.exTextBox26_TextChanged);
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(15, 25);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(68, 13);
            this.label23.TabIndex = 8;
            this.label23.Text = "Plugin Folder";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.exTextBox27);
            this.groupBox8.Controls.Add(this.button8);
            this.groupBox8.Controls.Add(this.comboBox4);
            this.groupBox8.Controls.Add(this.label20);
            this.groupBox8.Controls.Add(this.label19);
            this.groupBox8.Controls.Add(this.button7);
            this.groupBox8.Controls.Add(this.exTextBox25);
            this.groupBox8.Controls.Add(this.label10);
            this.groupBox8.Location = new System.Drawing.Point(12, 12);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(200, 266);
            this.groupBox8.TabIndex = 2;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Single";
            // 
            // exTextBox27
            // 
            this.exTextBox27.Location = new System.Drawing.Point(18, 96);
            this.exTextBox27.Name = "exTextBox27";
            this.exTextBox27.ReadOnly = true;
            this.exTextBox27.Size = new System.Drawing.Size(166, 20);
            this.exTextBox27.TabIndex = 8;
            // 
            // button8
            // 
            this.button8.Enabled = false;
            this.button8.Location = new System.Drawing.Point(109, 225);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(75, 23);
            this.button8.TabIndex = 7;
            this.button8.Text = "Process";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // comboBox4
            // 
            this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox4.FormattingEnabled = true;
            this.comboBox4.Location = new System.Drawing.Point(18, 151);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new System.Drawing.Size(166, 21);
            this.comboBox4.TabIndex = 6;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(15, 135);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(60, 13);
            this.label20.TabIndex = 5;
            this.label20.Text = "Convert To";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(15, 80);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(68, 13);
            this.label19.TabIndex = 3;
            this.label19.Text = "Current Type";
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(160, 39);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(24, 23);
            this.button7.TabIndex = 2;
            this.button7.Text = "...";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // exTextBox25
            // 
            this.exTextBox25.Location = new System.Drawing.Point(18, 41);
            this.exTextBox25.Name = "exTextBox25";
            this.exTextBox25.Size = new System.Drawing.Size(136, 20);
            this.exTextBox25.TabIndex = 1;
            this.exTextBox25.TextChanged += new System.EventHandler(this.exTextBox25_TextChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(15, 25);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(55, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Plugin File";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 284);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(406, 10);
            this.progressBar1.TabIndex = 4;
            // 
            // PluginConverter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 307);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.groupBox10);
            this.Controls.Add(this.groupBox8);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "PluginConverter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Plugin Converter";
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
