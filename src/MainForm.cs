using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

namespace QuickCrypt
{
    /// <summary>
    /// Small always-on-top window with mount, dismount and config actions, driven by values read
    /// from Config.xml.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Drive letter from Drive4Img, for example "F:"; used as the directory probe for whether
        /// the volume is mounted.
        /// </summary>
        public string path;
        public string TrueCryptEXE;
        public string CryptDataFileName;
        public string CloseOnDeCrypt;
               
        public DataIO DatenIO = new DataIO();
            
        public string FileExplorer= "explorer";
        private Button button1;
        private Button button2;
        private LinkLabel ConfigLink;
       

        /// <summary>
        /// A failed first read already showed the config dialog, and that dialog's close calls
        /// setDaten again, so this third read sees the saved values.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            if(!setDaten())
            {
                setDaten();
            }
        }

        /// <summary>
        /// Reads all four settings. On success the program folder becomes the full exe path, e.g.
        /// "C:\Tools" becomes "C:\Tools\truecrypt.exe"; every successful call appends this again to
        /// the freshly read folder.
        /// </summary>
        public bool setDaten()
        {
            //Lese die Daten aus den 3 Variablen aus der XML Datei und setzt sie in die Variablen
            path = DatenIO.readData("Drive4Img");
            TrueCryptEXE = DatenIO.readData("ThueImagePath");
            CryptDataFileName = DatenIO.readData("ImageFile");
            CloseOnDeCrypt = DatenIO.readData("CloseOnDecrypt");
             //Wenn etwas Fehlt gibt es einen Error
             if (path == "xx" || TrueCryptEXE == "xx" || CryptDataFileName == "xx" || CloseOnDeCrypt=="xx")
                {
                    OpenConfig();
                    return false; // gibt false zurueich damit man nochmal versucht es zu bauen.
             }
                else
             {
                TrueCryptEXE += @"\truecrypt.exe";
                return true;
             }


            
        }
        public bool checkVorgaben()
        {

            // Minimal length check: a drive letter needs at least "F:" (2 characters), the
            // TrueCrypt folder 3 before "\truecrypt.exe". Empty fields from a recreated file fail here.
            if (path.Length < 2 || TrueCryptEXE.Length < 3 + @"\truecrypt.exe".Length || CryptDataFileName.Length < 3 )//Wenn ein Feld nicht ausgefuellt ist Fehler
            {
                MessageBox.Show("Required data is not configured correctly");
                OpenConfig();
                return false;
            }
            return true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            //Folgende Lines für das Drive wo das Passwort geholt wird.
            FileInfo fi;
            Process CryptMounter;
            string IDNummer;
            Process Explorer;

            // Stops before any key presses or disabling if the settings are unusable.
            if (!checkVorgaben()) return;

            //Ein Tabdruck damit als erstes Textfeld das PasswortFeld ist.
            SendKeys.SendWait("{TAB}");
            // Button stays disabled after a successful mount; only a failed mount or a dismount
            // enables it again.
            button1.Enabled = false;
            // ABER Das Drive ist nich vorhanden und dann fange ich an zu mounten
            if (!Directory.Exists(path))
            {
                fi = new FileInfo(CryptDataFileName);
                CryptMounter = new Process();

                //IDNummer holt sich die Nummer des Drives wo der Pfad Lautet 
                IDNummer = path.Replace(@":\", "");
                IDNummer = IDNummer.Replace(@":", "");

                // Working directory is set to the container's folder, so only its file name is
                // passed to /v.
                CryptMounter.StartInfo.WorkingDirectory = fi.DirectoryName;                
                // For container "C:\data\box.tc" and drive "F:" this builds: /q /c n /v "box.tc"
                // /lF /a /b
                CryptMounter.StartInfo.Arguments = @"/q /c n /v " + "\"" + fi.Name + "\"" + @" /l" + IDNummer + @" /a /b ";
                CryptMounter.StartInfo.FileName = TrueCryptEXE;
                CryptMounter.StartInfo.UseShellExecute = false;
                CryptMounter.StartInfo.RedirectStandardError = true;
                try
                {
                    CryptMounter.Start();
                    // Blocks the UI thread until the mounter exits so the directory check below
                    // sees the final state.
                    CryptMounter.WaitForExit();
                }
                catch
                {
                    MessageBox.Show("TrueImage.exe can not be found");
                }
                //Gültigkeitcheck ob er sich beim Mounten aufgehangen hat.
                if (Directory.Exists(path))
                {
                    Explorer = new Process();
                    Explorer.StartInfo.CreateNoWindow = true;
                    Explorer.StartInfo.Arguments = path;
                    Explorer.StartInfo.FileName = FileExplorer;
                    Explorer.Start();


                }
                else
                {
                    MessageBox.Show("Error loading");
                    button1.Enabled = true;
                    SendKeys.SendWait("{TAB}");
                }

            }
            else
                MessageBox.Show("Drive already mounted");
        }


     
        /// <summary>
        /// Dismounts all volumes via /d; it does not wait for the process before exiting or
        /// re-enabling. If truecrypt.exe can't be started it says so and does neither.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            //Dismount of the Truecrypt Container            
            Process Dismounter;
            Dismounter = new Process();
            Dismounter.StartInfo.Arguments = @"/d /s /q";
            Dismounter.StartInfo.FileName = TrueCryptEXE;
            try
            {
                Dismounter.Start();
            }
            catch
            {
                MessageBox.Show("TrueImage.exe can not be found");
                return;
            }
            
            //Sets of the config if close of after that teh Form            
            if (CloseOnDeCrypt.ToLower() == "true")           
                Application.Exit();
            else
            {                
                button1.Enabled = true;
                SendKeys.SendWait("{TAB}{TAB}");
            }
            
            
        }

        private void ConfigLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenConfig();
        }
        /// <summary>
        /// Modal, so setDaten rereads the file only after the dialog closes.
        /// </summary>
        public void OpenConfig()
        {
            Config c = new Config();
            c.ShowDialog();
            setDaten();
        }

        #region Not Benoetigter Code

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
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            button1 = new Button();
            button2 = new Button();
            ConfigLink = new LinkLabel();
            SuspendLayout();
            button1.Location = new Point(5, 6);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button1.Text = "Crypt";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            button2.Location = new Point(86, 6);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.Text = "DeCrypt";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            ConfigLink.AutoSize = true;
            ConfigLink.LinkBehavior = LinkBehavior.NeverUnderline;
            ConfigLink.LinkColor = Color.Black;
            ConfigLink.Location = new Point(131, 32);
            ConfigLink.Name = "ConfigLink";
            ConfigLink.Size = new Size(37, 13);
            ConfigLink.TabIndex = 2;
            ConfigLink.TabStop = true;
            ConfigLink.Text = "Config";
            ConfigLink.LinkClicked += new LinkLabelLinkClickedEventHandler(ConfigLink_LinkClicked);
            
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(165, 45);
            Controls.Add(ConfigLink);
            Controls.Add(button2);
            Controls.Add(button1);            
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "MainForm";
            StartPosition = FormStartPosition.Manual;
            Text = "QuickCrypt";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
            #region DataIO
            /// <summary>
            /// Reads one element of Config.xml per call, reloading the file each time.
            /// </summary>
            public class DataIO
        {          

            //Liest Daten aus dem XML
            public string readData(string ConfigTyp)
            {
            
                try
                {
                    

                        XmlDocument doc = new XmlDocument();
                        doc.Load(System.Windows.Forms.Application.StartupPath + @"\Config.xml");
                        XmlNode node = doc.SelectSingleNode("/config/" + ConfigTyp);

                        return node.InnerText;
                   

                 }
                catch //Wenn garnichts gefunden wurde.
                {
                   
                    // "xx" stands for a missing file or element; setDaten checks all four values
                    // for it.
                    return "xx";
                }


            }

             

        }
        #endregion
    }
}
