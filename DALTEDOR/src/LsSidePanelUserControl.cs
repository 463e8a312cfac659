/*
 * Loads the LogicServer port, the LogicServer enabled flag and the SUT flag from the ini file when
 * the panel is built, and writes each later control change straight back to the same file, so
 * there is no separate save step. Setting control values while loading can raise the change
 * handlers that InitializeComponent wires up, so the handlers must exist before the file is read.
 * The button asks for confirmation and then tells the shared global LogicServer object to send the
 * open window sizes, but only when the global bStartMatrix flag is set.
 */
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
        private TextBox tbPort;
        private CheckBox cbLsEnabled;
        private Label lblPort;
        private CheckBox cbSUT;
        Button btnWindowPositions;
        /// <summary>
        /// Every handler reads and writes the ini file through this one object.
        /// </summary>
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
                        tbPort.Text = m_pIniLs.Read("Listeningport", "LogicServer");
                    if (m_pIniLs.KeyExists("Enabled", "LogicServer"))
                    {
                        // Convert.ToBoolean accepts only "True" or "False", ignoring case. Any
                        // other text throws, and the catch below logs it and skips every setting
                        // not yet read.
                        Boolean bEnabled = Convert.ToBoolean(m_pIniLs.Read("Enabled", "LogicServer"));
                        // The CheckedChanged handler only runs when the value actually changes, so
                        // visibility is also set here. For example, a stored "False" leaves the
                        // box at its default false, the handler never fires, and only the else
                        // branch hides the port field.
                        if (bEnabled)
                        {
                            // This raises cbLsEnabled_CheckedChanged only when the value changes,
                            // which writes the same flag back to the file.
                            cbLsEnabled.Checked = true;
                            tbPort.Visible = true;
                            lblPort.Visible = true;

                        }
                        else
                        {
                            cbLsEnabled.Checked = false;
                            tbPort.Visible = false;
                            lblPort.Visible = false;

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
                // Any failure while loading is logged with this class prefix instead of being
                // thrown, so the panel is still built with whatever values were read before the
                // error.
                global.Instance.addToErrorLog("LsSidePanelUserControl: " + e.Message);
            }
        }
    
        private void tbPort_TextChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                char[] trimChars = { ' ' };

                // This runs on every text change, and the port text is not checked before it is
                // written. Only spaces are trimmed, so " 5000 " is stored as "5000".
                m_pIniLs.Write("ListeningPort", tbPort.Text.Trim(trimChars), "LogicServer"); // write the string and delete the whitespace                
            }
        }

        private void cbLsEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (m_pIniLs != null)
            {
                Boolean bChecked = cbLsEnabled.Checked;
                // Convert.ToString on a bool gives "True" or "False", which the constructor can
                // read back with Convert.ToBoolean.
                m_pIniLs.Write("Enabled", Convert.ToString(bChecked),"LogicServer");
                if (bChecked)
                {
                    tbPort.Visible = true;
                    lblPort.Visible = true;

                }
                else
                {
                    tbPort.Visible = false;
                    lblPort.Visible = false;
                }
            }

        }

        private void lblPort_Click(object sender, EventArgs e)
        {

        }

        private void cbSUT_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox state is stored as "True" or "False" under the SUT section, using the
            // same key name as the LogicServer flag.
            m_pIniLs.Write("Enabled", Convert.ToString(cbSUT.Checked), "SUT");                

        }

        private void btnWindowPositions_Click(object sender, EventArgs e)
        {
            // send client desired fix windows positions
            if (!Global.@global.Instance.bStartMatrix)
                return;
            Form _pTmpForm = new Form();
            _pTmpForm.Size = new System.Drawing.Size(110, 500);
            // Width and Height override the Size set just above, so the helper form ends up 100 by
            // 30.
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
                // The close is scheduled on the UI thread before the modal box blocks. The message
                // loop of that box keeps running, so the form is closed about two seconds later.
                Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(t => _pTmpForm.Close(), TaskScheduler.FromCurrentSynchronizationContext());
                // The send starts before the confirmation box is shown, so that box only reports
                // the result and does not gate the send.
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
            // The designer container is disposed only on an explicit Dispose call, not from a
            // finalizer.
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
            tbPort = new TextBox();
            cbLsEnabled = new CheckBox();
            lblPort = new Label();
            cbSUT = new CheckBox();
            btnWindowPositions = new Button();
            SuspendLayout();
            // 
            // tbPort
            // 
            tbPort.Enabled = false;
            tbPort.Location = new System.Drawing.Point(47, 1);
            tbPort.Name = "tbPort";
            tbPort.Size = new System.Drawing.Size(66, 20);
            tbPort.TabIndex = 0;
            tbPort.Visible = false;
            tbPort.TextChanged += tbPort_TextChanged;
            // 
            // cbLsEnabled
            // 
            cbLsEnabled.AutoSize = true;
            cbLsEnabled.Enabled = false;
            cbLsEnabled.Location = new System.Drawing.Point(4, 4);
            cbLsEnabled.Name = "cbLsEnabled";
            cbLsEnabled.Size = new System.Drawing.Size(15, 14);
            cbLsEnabled.TabIndex = 1;
            cbLsEnabled.UseVisualStyleBackColor = true;
            cbLsEnabled.CheckedChanged += cbLsEnabled_CheckedChanged;
            // 
            // lblPort
            // 
            lblPort.AutoSize = true;
            lblPort.Location = new System.Drawing.Point(17, 4);
            lblPort.Name = "lblPort";
            lblPort.Size = new System.Drawing.Size(29, 13);
            lblPort.TabIndex = 2;
            lblPort.Text = "Port:";
            lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lblPort.Visible = false;
            lblPort.Click += lblPort_Click;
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
            cbSUT.CheckedChanged += cbSUT_CheckedChanged;
            // 
            // btnWindowPositions
            // 
            btnWindowPositions.Location = new System.Drawing.Point(0, 20);
            btnWindowPositions.Name = "btnWindowPositions";
            btnWindowPositions.Size = new System.Drawing.Size(276, 23);
            btnWindowPositions.TabIndex = 6;
            btnWindowPositions.Text = "Fensterpositionen zurueckschreiben";
            btnWindowPositions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnWindowPositions.UseVisualStyleBackColor = true;
            btnWindowPositions.Click += btnWindowPositions_Click;
            // 
            // LsSidePanelUserControl
            // 
            Controls.Add(btnWindowPositions);
            Controls.Add(cbSUT);
            Controls.Add(lblPort);
            Controls.Add(cbLsEnabled);
            Controls.Add(tbPort);
            Name = "LsSidePanelUserControl";
            Size = new System.Drawing.Size(360, 43);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

    }
}
