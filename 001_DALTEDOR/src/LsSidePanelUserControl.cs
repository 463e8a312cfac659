using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using VideoOS.Platform.Client;
using DALTEDOR.Global;

namespace DALTEDOR
{
    /// <summary>
    /// Side panel that mirrors three settings kept in daltedor.ini: the LogicServer port, the
    /// LogicServer enabled flag and the SUT enabled flag.
    /// </summary>
    public class LsSidePanelUserControl : SidePanelUserControl
    {
        private TextBox textBox1;
        private CheckBox checkBox1;
        private Label label1;
        private CheckBox cbSUT;
        Button button1;
        IniFile m_pIniLs = null;
        private System.ComponentModel.IContainer components = null;

        public LsSidePanelUserControl()
        {
            InitializeComponent();
            m_pIniLs = new IniFile("daltedor.ini"); // this is where the Initiation file stored in of the DALTEDOR Plugin
            try
            {
                if (m_pIniLs != null)
                {
                    if (m_pIniLs.KeyExists("ListeningPort", "LogicServer"))
                        textBox1.Text = m_pIniLs.Read("Listeningport", "LogicServer");
                    if (m_pIniLs.KeyExists("Enabled", "LogicServer"))
                    {
                        // Convert.ToBoolean accepts only "True" or "False", ignoring case. Any
                        // other text throws, and the catch below logs it and skips every setting
                        // not yet read.
                        Boolean bEnabled = Convert.ToBoolean(m_pIniLs.Read("Enabled", "LogicServer"));
                        if (bEnabled)
                        {
                            // This raises checkBox1_CheckedChanged only when the value changes,
                            // which writes the same flag back to the file.
                            checkBox1.Checked = true;
                            textBox1.Visible = true;
                            label1.Visible = true;

                        }
                        else
                        {
                            checkBox1.Checked = false;
                            textBox1.Visible = false;
                            label1.Visible = false;

                        }
                    }
                    if (m_pIniLs.KeyExists("Enabled", "SUT"))
                    {
                        Boolean bEnabled = Convert.ToBoolean(m_pIniLs.Read("Enabled", "SUT"));
                        if (bEnabled)
                        {
                            cbSUT.Checked = true;
                        }
                        else
                        {
                            cbSUT.Checked = false;
                        }
                    }//if (m_pIniLs.KeyExists("Enabled", "SUT"))
                }
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsSidePanelUserControl: " + e.Message);
            }
        }
    
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                char[] qq = { ' ' };

                // Only spaces are trimmed; tabs and newlines stay, and the text is stored without
                // checking that it is a number.
                m_pIniLs.Write("ListeningPort", textBox1.Text.Trim(qq), "LogicServer"); // write the string and delete the whitespace                
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                Boolean bChecked = checkBox1.Checked;
                // Convert.ToString gives "True" or "False", the form the constructor parses back.
                m_pIniLs.Write("Enabled", Convert.ToString(bChecked),"LogicServer");
                if (bChecked)
                {
                    textBox1.Visible = true;
                    label1.Visible = true;

                }
                else
                {
                    textBox1.Visible = false;
                    label1.Visible = false;
                }
            }

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            m_pIniLs.Write("Enabled", Convert.ToString(cbSUT.Checked), "SUT");                

        }

        private void button1_Click(object sender, EventArgs e)
        {
            // send client desired fix windows positions
            if (!Global.@global.Instance.bStartMatrix)
                return;
            // This form is never shown. It only owns the result message box and is closed two
            // seconds after the operator answers.
            Form _pTmpForm = new Form();
            _pTmpForm.Size = new System.Drawing.Size(110, 500);
            _pTmpForm.Width = 100;
            _pTmpForm.Height = 30;
            _pTmpForm.StartPosition = FormStartPosition.CenterScreen;
            if (!Global.@global.Instance.bStartMatrix)
                MessageBox.Show("Übertragung noch nicht möglich" + 
                "gestartet!", "Fenster im Aufbau !", MessageBoxButtons.OKCancel);
            DialogResult result = MessageBox.Show("Sollen sie Positionen der offenen \"Beweglichen Fenster\" an den Gateway-Server zurueckgeschrieben werden?",
    "Fensterpositionen",
    MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // The delay starts before the modal Show below blocks this thread. The captured UI
                // context runs Close on the UI thread.
                Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(t => _pTmpForm.Close(), TaskScheduler.FromCurrentSynchronizationContext());
                // The transfer is started before the confirmation text appears.
                Global.@global.Instance.LS.sendOpenWindowsSize();
                MessageBox.Show(_pTmpForm, "Übertragung gestartet!", "Fensterpositionen");


            }
            else if (result == DialogResult.No)
            {
                Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(t => _pTmpForm.Close(), TaskScheduler.FromCurrentSynchronizationContext());
                MessageBox.Show(_pTmpForm, "Übertragung abgebrochen!", "Fensterpositionen");

            }

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            textBox1 = new TextBox();
            checkBox1 = new CheckBox();
            label1 = new Label();
            cbSUT = new CheckBox();
            button1 = new Button();
            SuspendLayout();
            // 
            // textBox1
            // 
            textBox1.Enabled = false;
            textBox1.Location = new System.Drawing.Point(47, 1);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(66, 20);
            textBox1.TabIndex = 0;
            textBox1.Visible = false;
            textBox1.TextChanged += textBox1_TextChanged;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Enabled = false;
            checkBox1.Location = new System.Drawing.Point(4, 4);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(15, 14);
            checkBox1.TabIndex = 1;
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(17, 4);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(29, 13);
            label1.TabIndex = 2;
            label1.Text = "Port:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            label1.Visible = false;
            label1.Click += label1_Click;
            // 
            // cbSUT
            // 
            cbSUT.AutoSize = true;
            cbSUT.Enabled = false;
            cbSUT.Location = new System.Drawing.Point(125, 3);
            cbSUT.Name = "cbSUT";
            cbSUT.Size = new System.Drawing.Size(60, 17);
            cbSUT.TabIndex = 5;
            cbSUT.Text = "SUT50";
            cbSUT.UseVisualStyleBackColor = true;
            cbSUT.CheckedChanged += checkBox2_CheckedChanged;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(0, 20);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(276, 23);
            button1.TabIndex = 6;
            button1.Text = "Fensterpositionen zurueckschreiben";
            button1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // LsSidePanelUserControl
            // 
            Controls.Add(button1);
            Controls.Add(cbSUT);
            Controls.Add(label1);
            Controls.Add(checkBox1);
            Controls.Add(textBox1);
            Name = "LsSidePanelUserControl";
            Size = new System.Drawing.Size(360, 43);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

    }
}
