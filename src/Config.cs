/*
 * Edits four settings kept in Config.xml in the application's startup folder and shows them in a
 * small fixed dialog. The constructor builds the controls, then calls readData to fill them from
 * the file. Save writes each setting back through its own load, change and save of the file, then
 * closes the dialog. A read or write that hits a missing element ends in failXML, which reports it
 * and replaces the file with a template of the four empty elements. The browse buttons fill the
 * two path boxes from folder and file pickers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
namespace QuickCrypt
{
    public class Config : Form
    {
        private Button buttonSave;
        private TextBox textBoxTruePath;
        private Label labelTruePath;
        private Label labelImagePath;
        private Label labelMountDev;
        private TextBox textBoxImgPath;
        private ComboBox comboBoxDrive;
        private Button ButSearchTruePath;
        private Button ButSearchImgPath;
        private CheckBox checkBoxDecrypt;


        /// <summary>
        /// Reads the elements in order. A missing element gives a null node, so the first gap
        /// throws and the catch runs failXML. Controls filled before the gap keep their values: a
        /// file lacking only CloseOnDecrypt still shows the three paths.
        /// </summary>
        public void readData()	//Liesst Vergangene Daten aus XML
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.StartupPath + @"\Config.xml");

                XmlNode node = doc.SelectSingleNode("/config/ThueImagePath");            
                textBoxTruePath.Text = node.InnerText;

                node = doc.SelectSingleNode("/config/ImageFile");
                textBoxImgPath.Text = node.InnerText;

                node = doc.SelectSingleNode("/config/Drive4Img");
                comboBoxDrive.Text = node.InnerText;
                
                node = doc.SelectSingleNode("/config/CloseOnDecrypt");

                // Only the text false, in any case, clears the box, so empty text from a recreated
                // template checks it.
                if (node.InnerText.ToLower() == "false")
                    checkBoxDecrypt.Checked = false;
                else
                    checkBoxDecrypt.Checked = true;
                
            
            }
            catch
            {                
                failXML();
            }
            

        }
        public Config()
        {
            // InitializeComponent must come first, since readData writes into the controls it
            // creates.
            InitializeComponent();
            readData(); //Liesst vorhandene Daten aus dem XML ein und setzt diese zurueck in den Textbox
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            //Sicherung der Daten in die Config 
            SetData("ThueImagePath", textBoxTruePath);
            // Each call reloads the file. If one write fails and failXML recreates the file, the
            // later calls write into the new template, and values written before the failure are
            // gone.
            SetData("ImageFile", textBoxImgPath);            
            SetDataCombo("Drive4Img", comboBoxDrive);

            if (checkBoxDecrypt.Checked)
                SetDataCheckBox("CloseOnDecrypt","true");
            else
                SetDataCheckBox("CloseOnDecrypt", "false");
            Close();

        }
      
        private void SetDataCombo(string ElementName, ComboBox thisComboBox)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Application.StartupPath + @"\Config.xml");

            try
            {
                // The relative path config/ resolves from the document node, so it finds the same
                // root child as the absolute path that readData uses.
                XmlNode node = doc.SelectSingleNode(@"config/"+ ElementName);
                node.InnerText = thisComboBox.Text;
                doc.Save(Application.StartupPath + @"\Config.xml");
            }
            catch
            {
                failXML();
            }

        }

        private void SetData(string ElementName,TextBox thisTextbox)
        {
            
            XmlDocument doc = new XmlDocument();
            doc.Load(Application.StartupPath + @"\Config.xml");

            try
            {
                XmlNode node = doc.SelectSingleNode(@"config/"+ ElementName);
                node.InnerText = thisTextbox.Text;
                doc.Save(Application.StartupPath + @"\Config.xml");
            }
            catch
            {
                failXML();
            }

        }

        private void SetDataCheckBox(string ElementName, string ConfigString)
        {
           
            XmlDocument doc = new XmlDocument();
            doc.Load(Application.StartupPath + @"\Config.xml");

            try
            {
                XmlNode node = doc.SelectSingleNode(@"config/" + ElementName);
                node.InnerText = ConfigString;
                doc.Save(Application.StartupPath + @"\Config.xml");
            }
            catch
            {
                failXML();
            }

        }

        public void failXML()
        {       
            // The file is overwritten whole, or created if absent, with all four elements empty.
            // MainForm's length checks then reject these values until the user saves new ones.
            MessageBox.Show("Incorrect XML was newly created\nPlease Reconfigure");
            StreamWriter sr = new StreamWriter(Application.StartupPath + @"\Config.xml");
            sr.WriteLine("<config>\r\n  <ThueImagePath></ThueImagePath>\r\n  <ImageFile></ImageFile>\r\n  <Drive4Img></Drive4Img>\r\n  <CloseOnDecrypt></CloseOnDecrypt>\r\n</config>");
            sr.Close();
        }
       
        /// <summary>
        /// Returns "xx" on cancel, the marker MainForm treats as a missing setting, so the browse
        /// buttons then keep the text that is already there.
        /// </summary>
        public string pathData()
        {            
            FolderBrowserDialog FolderBrowserDialog1 = new FolderBrowserDialog();
            DialogResult r = FolderBrowserDialog1.ShowDialog(this);
            if (r == DialogResult.OK)
            {
                return FolderBrowserDialog1.SelectedPath;
            }
            else
            {
                MessageBox.Show("select any folder");
                return "xx";
            }

        }

        public string fileData()
        {
            //Legt Datei Browser fest
            OpenFileDialog DateiAuswahlBox = new OpenFileDialog();
            DialogResult r = DateiAuswahlBox.ShowDialog(this);

            if (r == DialogResult.OK)
            {
                return DateiAuswahlBox.FileName;
            }
            else
            {
                MessageBox.Show("selected a new file");
                return "xx";
            }
        }

        private void ButSearchTruePath_Click(object sender, EventArgs e)
        {
            //TruePath        
            string folder = pathData();
            if (folder != "xx")
                textBoxTruePath.Text = folder;
            
        }

        private void ButSearchImgPath_Click(object sender, EventArgs e)
        {
            //Image  
            string file = fileData();
            if (file != "xx")
                textBoxImgPath.Text = file;
        }


        #region NotAndereDaten

        private IContainer components = null;


        protected override void
        Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Lays out the dialog. The drive box lists D: to Z: but stays editable, so Save stores
        /// whatever its Text holds rather than a selected item.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Config));
            buttonSave = new Button();
            textBoxTruePath = new TextBox();
            labelTruePath = new Label();
            labelImagePath = new Label();
            labelMountDev = new Label();
            textBoxImgPath = new TextBox();
            comboBoxDrive = new ComboBox();
            ButSearchTruePath = new Button();
            ButSearchImgPath = new Button();
            checkBoxDecrypt = new CheckBox();
           
            SuspendLayout();            
            buttonSave.Location = new Point(188, 123);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(75, 28);
            buttonSave.TabIndex = 0;
            buttonSave.Text = "Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += new EventHandler(buttonSave_Click);
            //TrueCryptPath          
            textBoxTruePath.Location = new Point(91, 34);
            textBoxTruePath.Name = "textBoxTruePath";
            textBoxTruePath.Size = new Size(172, 20);
            textBoxTruePath.TabIndex = 1;
            // 
            // labelTruePath
            // 
            labelTruePath.AutoSize = true;
            labelTruePath.Location = new Point(8, 38);
            labelTruePath.Name = "labelTruePath";
            labelTruePath.Size = new Size(78, 13);
            labelTruePath.TabIndex = 2;
            labelTruePath.Text = "TrueCrypt Path";
            // 
            // labelImagePath
            // 
            labelImagePath.AutoSize = true;
            labelImagePath.Location = new Point(27, 64);
            labelImagePath.Name = "labelImagePath";
            labelImagePath.Size = new Size(55, 13);
            labelImagePath.TabIndex = 3;
            labelImagePath.Text = "Image File";
            // 
            // labelMountDev
            // 
            labelMountDev.AutoSize = true;
            labelMountDev.Location = new Point(25, 93);
            labelMountDev.Name = "labelMountDev";
            labelMountDev.Size = new Size(61, 13);
            labelMountDev.TabIndex = 4;
            labelMountDev.Text = "Drive Label";
            // 
            // textBoxImgPath
            // 
            textBoxImgPath.Location = new Point(92, 61);
            textBoxImgPath.Name = "textBoxImgPath";
            textBoxImgPath.Size = new Size(171, 20);
            textBoxImgPath.TabIndex = 5;
            // 
            // comboBoxDrive
            // 
            comboBoxDrive.FormattingEnabled = true;
            comboBoxDrive.Items.AddRange(new object[] {
            "D:",
            "E:",
            "F:",
            "G:",
            "H:",
            "I:",
            "J:",
            "K:",
            "L:",
            "M:",
            "N:",
            "O:",
            "P:",
            "Q:",
            "R:",
            "S:",
            "T:",
            "U:",
            "V:",
            "W:",
            "X:",
            "Y:",
            "Z:"});
            comboBoxDrive.Location = new Point(91, 90);
            comboBoxDrive.Name = "comboBoxDrive";
            comboBoxDrive.Size = new Size(58, 21);
            comboBoxDrive.TabIndex = 7;
            //ButtonSearch
            ButSearchTruePath.Location = new Point(269, 33);
            ButSearchTruePath.Name = "ButSearchTruePath";
            ButSearchTruePath.Size = new Size(24, 20);
            ButSearchTruePath.TabIndex = 15;
            ButSearchTruePath.Text = "...";
            ButSearchTruePath.UseVisualStyleBackColor = true;
            ButSearchTruePath.Click += new EventHandler(ButSearchTruePath_Click);
            //ButtonSearchImgPath
            ButSearchImgPath.Location = new Point(269, 64);
            ButSearchImgPath.Name = "ButSearchImgPath";
            ButSearchImgPath.Size = new Size(24, 20);
            ButSearchImgPath.TabIndex = 16;
            ButSearchImgPath.Text = "...";
            ButSearchImgPath.UseVisualStyleBackColor = true;
            ButSearchImgPath.Click += new EventHandler(ButSearchImgPath_Click);
            
            // checkBoxDecrypt
            checkBoxDecrypt.AutoSize = true;
            checkBoxDecrypt.Location = new Point(28, 128);
            checkBoxDecrypt.Name = "checkBoxDecrypt";
            checkBoxDecrypt.Size = new Size(108, 17);
            checkBoxDecrypt.TabIndex = 17;
            checkBoxDecrypt.Text = "Close on DeCrypt";
            checkBoxDecrypt.UseVisualStyleBackColor = true;
            //
            // Config
            //
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(303, 157);
            Controls.Add(checkBoxDecrypt);            
            Controls.Add(ButSearchImgPath);
            Controls.Add(ButSearchTruePath);
            Controls.Add(comboBoxDrive);
            Controls.Add(textBoxImgPath);
            Controls.Add(labelMountDev);
            Controls.Add(labelImagePath);
            Controls.Add(labelTruePath);
            Controls.Add(textBoxTruePath);
            Controls.Add(buttonSave);          
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Config";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Config";
            TopMost = true;         
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }

}
