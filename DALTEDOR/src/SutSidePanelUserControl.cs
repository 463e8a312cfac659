/*
 * Builds a fixed 4-by-8 grid of 32 numbered shortcut buttons, plus Quick Populate and Clear All
 * buttons, a label and a license text box, for a side panel. Each button's caption and tooltip
 * come from its entry in the "Buttons" section of sut.ini. Buttons 30 to 32 are always fixed
 * functions, and 28 and 29 are fixed only when alarm reset is enabled. Every other button goes
 * into m_lButtons and opens a choice dialog when clicked; the dialog reports the choice through
 * setSelect. The handler then assigns a camera, event, preset or tile action, or clears the
 * button, and writes or deletes that button's INI key to match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using VideoOS.Platform;
using VideoOS.Platform.UI;

namespace DALTEDOR
{
    // The side panel user control to be loadet on the ISideWindow
    public partial class SutSidePanelUserControl : VideoOS.Platform.Client.SidePanelUserControl
    {
        // List of the includet buttons
        public Dictionary<int, Button> m_mButtonList = new Dictionary<int, Button>();
        /// <summary>
        /// Reverse lookup from a clicked Button back to its 1-based grid number. The click handlers
        /// use it to find which INI key and tooltip belong to the sender.
        /// </summary>
        public Dictionary<Button, int> m_mButton2number = new Dictionary<Button, int>();
		/// <summary>
		/// Tooltip for each grid number, 1 to 32. Handlers change a button's tooltip through this
		/// map rather than through the button itself.
		/// </summary>
		public Dictionary<int, ToolTip> m_mToolTipList = new Dictionary<int, ToolTip>();
        public Dictionary<ToolTip, int> m_mToolTip2number = new Dictionary<ToolTip, int>();
        /// <summary>
        /// Holds only the reassignable buttons, in grid order, so its Count sets the upper bound
        /// for Clear All and Quick Populate. That bound is 27 when alarm reset is enabled and 29
        /// when it is not.
        /// </summary>
        private List<Button> m_lButtons = new List<Button>();
        // Ini file
		private IniFile m_pIniSut = null;
        /// <summary>
        /// License key last read from or stored to sut.ini. The text box is compared against it to
        /// decide whether to prompt.
        /// </summary>
        private string m_pLicensekey = "";
        private TextBox m_pTextBox = null;
        private Label m_pLabel = null;
        // Layout
        private int iLines = 4;
        private int iColumns = 8;
        /// <summary>
        /// Choice written by the ask dialog through setSelect. A value of -1 means nothing was
        /// chosen, and buttonClicked resets it to -1 after every dispatch.
        /// </summary>
        private int m_iSelect = -1;
        public SutSidePanelUserControl()
        {
			// Initialization
			m_pIniSut = new IniFile("sut.ini");
            // The key is only read when it exists, so a missing entry leaves the empty string. The
            // text box then falls back to Global.global.Instance.MacAddress.
            if (m_pIniSut.KeyExists("Licensekey", "SUT")) m_pLicensekey = m_pIniSut.Read("Licensekey", "SUT");

            // Array of buttons generelle Tasten
            int iButtonSize = 30;
            int iDistance = 3;
            int iButtonNumber = 1;
			// Numbers run row by row from 1. Row 3, column 3 gives 3*8+3+1 = 28, so the fixed
			// buttons 28 to 32 are the last five cells of the bottom row.
			for (int iLine = 0; iLine < iLines; iLine++)
            {
                for (int iColumn = 0; iColumn < iColumns; iColumn++)
                {
                    // Genelle Taste
                    Button button = new Button();
                    button.Padding = new Padding(0);
                    button.Size = new Size(iButtonSize, iButtonSize);
                    button.Location = new Point(iColumn * (iButtonSize + iDistance), iLine * (iButtonSize + iDistance));
                    button.Text = "";
                    ToolTip toolTip = new ToolTip();
                    // Set up the delays for the ToolTip.      
                    toolTip.AutoPopDelay = 1000;
                    toolTip.InitialDelay = 1000;
                    toolTip.ReshowDelay = 500;
                    // Force the ToolTip text to be displayed whether or not the form is active.
                    toolTip.ShowAlways = true;

                    // Every number gets a tooltip, fixed buttons included, so the later lookups in
                    // m_mToolTipList never miss for 1 to 32.
                    m_mToolTipList[iButtonNumber] = toolTip;
                    m_mToolTip2number[toolTip] = iButtonNumber;
                    string sValue = "";

                    // 28 Neueste Alarme schließen
                    if (iButtonNumber == 28 && Global.global.bAlarm_Reset_Enabled)
                    {
						// Buttons 28 and 29 only get these fixed captions when alarm reset is
						// enabled. Otherwise they fall through to the INI branch and become
						// ordinary reassignable buttons.
						button.Text = "C>";
						button.Font = new Font(button.Font.Name, button.Font.Size, System.Drawing.FontStyle.Bold);
                        toolTip.SetToolTip(button, "Neueste Alarme schlie\u00dfen");
                    }
                    // 29 Älteste Alarme schließen
                    else if (iButtonNumber == 29 && Global.global.bAlarm_Reset_Enabled)
                    {
						button.Text = "C<";
						button.Font = new Font(button.Font.Name, button.Font.Size, System.Drawing.FontStyle.Bold);
                        toolTip.SetToolTip(button, "\u00c4lteste Alarme schlie\u00dfen");
                    }
                    // 30 Umschaltung
                    else if (iButtonNumber == 30)
                    {
                        button.Text = "N";
						button.Font = new Font(button.Font.Name, button.Font.Size, System.Drawing.FontStyle.Bold);
                        toolTip.SetToolTip(button, "Umschaltung numerisch / direkt");
                    }
                    // 31 Position
                    else if (iButtonNumber == 31)
                    {
                        button.Text = "H";
						button.Font = new Font(button.Font.Name, button.Font.Size, System.Drawing.FontStyle.Bold);
                        toolTip.SetToolTip(button, "(Heimat) Position");
                    }
                    // 32 Dunkelschaltung
                    else if (iButtonNumber == 32)
                    {
                        button.Text = "D";
						button.Font = new Font(button.Font.Name, button.Font.Size, System.Drawing.FontStyle.Bold);
                        toolTip.SetToolTip(button, "Dunkelschaltung");
                    }
                    else
                    {
                        // Funktionen aus der INI Datei
                        if (m_pIniSut != null)
                        {
                            sValue = "";
                            // The INI key is the button number as text, for example "7", in
                            // section "Buttons".
                            if (m_pIniSut.KeyExists(Convert.ToString(iButtonNumber), "Buttons")) sValue = m_pIniSut.Read(Convert.ToString(iButtonNumber), "Buttons");
                            string sNumBlock = "";
                            if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) sNumBlock = DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
                            // Text was set to "" just above, so this always leaves the caption as
                            // the numeric-block label, or empty when the button has none.
                            if (button.Text != "") { if (sNumBlock != "") button.Text = button.Text + " " + sNumBlock; else button.Text = button.Text; }
                            else { if (sNumBlock != "") button.Text = sNumBlock; else button.Text = ""; }

                            if (sValue != "" || sNumBlock != "")
                            {
                                // Stored values use '_' as separator. Camera, event and preset
                                // entries split into three or more parts, and tile entries
                                // ("K_Max"/"K_Min") split into two. A name that itself contains
                                // '_' is cut, because only sSplit[2] is shown.
                                string[] sSplit = sValue.Split('_');
                                // For example, "E_<id>_Door" gives caption "E" and tooltip "E
                                // Door". For a preset "P_<id>_Home_<parent>", only "Home" is shown
                                // and the parent part is ignored here.
                                if (sSplit.Length > 2)
                                {
                                    if (sNumBlock != "")
                                    {
                                        button.Text = sSplit[0] + " " + sNumBlock;
                                        toolTip.SetToolTip(button, sSplit[0] + " " + sSplit[2] + " [" + sNumBlock + "]");
                                    }
                                    else
                                    {
                                        button.Text = sSplit[0];
                                        toolTip.SetToolTip(button, sSplit[0] + " " + sSplit[2]);
                                    }
                                }
                                else if (sSplit.Length > 1)
                                {
                                    // Any second part other than "MIN" (case-insensitive) is shown
                                    // as maximize. So "K_Max" gives caption "K+" and "K_Min" gives
                                    // caption "K-".
                                    string sSign = "+";
                                    string sInfo = "Kachel maximieren";
                                    if (sSplit[1].ToUpper() == "MIN")
                                    {
                                        sSign = "-";
                                        sInfo = "Kachel normalisieren";
                                    }
                                    if (sNumBlock != "")
                                    {
                                        button.Text = sSplit[0] + sSign + sNumBlock;
                                        toolTip.SetToolTip(button, sInfo + " [" + sNumBlock + "]");
                                    }
                                    else
                                    {
                                        button.Text = sSplit[0] + sSign;
                                        toolTip.SetToolTip(button, sInfo);
                                    }
                                }
                                else
                                {
                                    // Reached with no usable INI value but with a numeric-block
                                    // label, so only that label shows in the tooltip.
                                    if (sNumBlock != "") toolTip.SetToolTip(button, "[" + sNumBlock + "]");
                                }
                            }
                        }
                        // Generelle Button
                        m_lButtons.Add(button);
                        // Only reassignable buttons get the click handler. The five fixed ones are
                        // added to the grid without one here.
                        button.Click += new EventHandler(this.buttonClicked);
                    }
                    // All 32 buttons, fixed or not, go into both lookup maps, so every number from
                    // 1 to 32 resolves to a Button.
                    Controls.Add(button);
                    m_mButtonList[iButtonNumber] = button;
                    m_mButton2number[button] = iButtonNumber;
                    iButtonNumber++;
                }
            }

            // Quick Populate Button
            Button btnPopulate = new Button();
            // Half the row minus one gap: (33*8/2)-3 = 129 px wide, placed one row below the grid
            // at y = 4*33+3 = 135.
            btnPopulate.Size = new Size(((iButtonSize + iDistance) * iColumns / 2) - iDistance, iButtonSize);
            btnPopulate.Location = new Point(0, iLines * (iButtonSize + iDistance) + iDistance);
            btnPopulate.Text = "Quick Populate";
            Controls.Add(btnPopulate);
            btnPopulate.Click += new EventHandler(this.button4populate);


            // Clear All Button
            Button btnClear = new Button();
            btnClear.Size = new Size(((iButtonSize + iDistance) * iColumns / 2) - iDistance, iButtonSize);
            // Starts at column 4, x = 4*33 = 132, so the two halves of the row are separated by a
            // 3 px gap.
            btnClear.Location = new Point((iColumns / 2) * (iButtonSize + iDistance), iLines * (iButtonSize + iDistance) + iDistance);
            btnClear.Text = "Clear All";
            Controls.Add(btnClear);
            btnClear.Click += new EventHandler(this.button4clear);

			// Lizenzinformationen
                m_pLabel = new Label();
                // Integer math: 33*8/6 = 44, so the label is 44*2-3 = 85 px wide at y = 5*33+3 =
                // 168.
                m_pLabel.Size = new Size(((iButtonSize + iDistance) * iColumns / 6) * 2 - iDistance, iButtonSize);
                m_pLabel.Location = new Point(0, (iLines+1) * (iButtonSize + iDistance) + iDistance);
                if ((Global.global.Instance.LicenseKey != null) && (Global.global.Instance.LicenseKey != "")) m_pLabel.Text = "Licensekey:";
                else m_pLabel.Text = "Kennung:";
                Controls.Add(m_pLabel);

                m_pTextBox = new TextBox();
                m_pTextBox.Size = new Size(((iButtonSize + iDistance) * iColumns / 8) * 6 - iDistance, iButtonSize);
                m_pTextBox.Location = new Point(((iButtonSize + iDistance) * iColumns / 6) * 2, (iLines + 1) * (iButtonSize + iDistance) + iDistance);
                // Shows the stored key when one exists; otherwise the text box shows the fallback
                // identifier, which is why the label reads "Kennung:".
                if (m_pLicensekey != "") m_pTextBox.Text = m_pLicensekey; else m_pTextBox.Text = Global.global.Instance.MacAddress;
                Controls.Add(m_pTextBox);                
                // Return in the text box, leaving it and losing focus all funnel into the same
                // check. After a Yes or No the text equals m_pLicensekey again, so a second event
                // from the same exit does not prompt twice.
                m_pTextBox.KeyDown += new KeyEventHandler(licencekeyChanged);
                m_pTextBox.Leave += new EventHandler(licencekeyChanged);
                m_pTextBox.LostFocus += new EventHandler(licencekeyChanged);

            // UserControl Eigenschaften initialisieren
            Name = "SutSidePanelUserControl";
            // 8*30 + 9*3 = 267 px wide.
            int iNewWidth = iColumns * iButtonSize + (iColumns + 1) * iDistance;
            // (4+2)*30 + (4+3)*3 = 201 px high, enough for the grid plus the action row and the
            // license row.
            int iNewHeight = (iLines + 2) * iButtonSize + (iLines + 3) * iDistance;
            Size = new Size(iNewWidth, iNewHeight);
			Load += new EventHandler(this.SutSidePanelUserControl_Load);
            ResumeLayout(false);
        }

        private void SutSidePanelUserControl_Load(object sender, EventArgs e)
        {
			
        }
        /// <summary>
        /// Ignores every key except Return, so typing does not prompt until Enter or leaving the
        /// box.
        /// </summary>
        private void licencekeyChanged(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                licencekeyChanged();
            }
            Trace.WriteLine("LicenceKey changed");
        }
        /// <summary>
        /// Shared by the Leave and LostFocus events, which carry no key information.
        /// </summary>
        private void licencekeyChanged(object sender, EventArgs e)
        {
            licencekeyChanged();
        }
		/// <summary>
		/// Stores the new key only after a Yes. On No it restores the previous key into the text
		/// box, so the control and sut.ini stay in agreement.
		/// </summary>
		private void licencekeyChanged()
        {
			if (m_pTextBox.Text != m_pLicensekey) // Neu definieren
			{
				string message = "Licensekey has changed, do you want to store?";
				string title = "Change Lisense";
				MessageBoxButtons button = MessageBoxButtons.YesNo;
				DialogResult result;

				// Displays the MessageBox.
				result = MessageBox.Show(message, title, button);
				if (result == DialogResult.Yes)
				{
					// Extra Ini-File
					m_pIniSut.Write("Licensekey", m_pTextBox.Text, "SUT");
					// Updated before the label check so the label follows the new global key. An
					// empty entry switches the label back to "Kennung:".
					m_pLicensekey = m_pTextBox.Text;
                    DALTEDOR.Global.global.Instance.LicenseKey = m_pLicensekey;
                    if (Global.global.Instance.LicenseKey != "") m_pLabel.Text = "Licensekey:";
                    else m_pLabel.Text = "Kennung:";
                }
				else m_pTextBox.Text = m_pLicensekey;
                // Close is overridden below with an empty body, so this leaves the panel as it is.
                Close();
            }
            Trace.WriteLine("LicenceKey changed");
        }
        /// <summary>
        /// Called by the ask dialog while it is open modally, before buttonClicked reads the value.
        /// </summary>
        public void setSelect(int iSelect)
        {
            m_iSelect = iSelect;
        }
		/// <summary>
		/// The dialog gets this control so it can call setSelect. Its DialogResult is not used,
		/// only m_iSelect. For example, a choice of 2 routes to the event picker for the clicked
		/// button.
		/// </summary>
		private void buttonClicked(object sender, EventArgs e)
        {
            DALTEDOR.source.SUT.SutSidePanelUserControlAsk frmDialog = new DALTEDOR.source.SUT.SutSidePanelUserControlAsk(this);
            DialogResult result2 = frmDialog.ShowDialog();
            frmDialog.Dispose();

            // Dispatch by choice: 0 clears, 1 camera, 2 event, 3 preset, 4 maximize tile, 5
            // normalize tile. Any other value does nothing.
            if (m_iSelect == 0) button2clear(sender, e);
            else if (m_iSelect == 1) button4camera(sender, e);
            else if (m_iSelect == 2) button4event(sender, e);
            else if (m_iSelect == 3) button4position(sender, e);
            else if (m_iSelect == 4) button4kachelmax(sender, e);
            else if (m_iSelect == 5) button4kachelnorm(sender, e);

            // Reset so a later dialog closed without a choice does not repeat this action.
            m_iSelect = -1;
        }
        /// <summary>
        /// Returns a button to its unassigned state: caption and tooltip become only the
        /// numeric-block label, and its INI key is removed. A sender not found in the map is
        /// ignored.
        /// </summary>
        private void button2clear(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];
                    string sNumBlock = "";
                    // The label is prefixed with a space, so an unassigned numeric-block button
                    // shows, for example, " 5" rather than "5".
                    if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) sNumBlock = " " + DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
                    m_mButtonList[iButtonNumber].Text = sNumBlock;
					m_mToolTipList[iButtonNumber].SetToolTip(btn, sNumBlock);

                    // Ini-File
                    if (m_pIniSut != null) m_pIniSut.DeleteKey(Convert.ToString(iButtonNumber), "Buttons");
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl", ex);
            }
        }

        /// <summary>
        /// After confirmation, resets captions, tooltips and INI keys for numbers 1 to
        /// m_lButtons.Count, the same way button2clear handles one button.
        /// </summary>
        private void button4clear(object sender, EventArgs e)
        {
            string message = "Are you sure you want to clarify the assignment of all buttons?";
            string title = "Clear All";
            MessageBoxButtons button = MessageBoxButtons.YesNo;
            DialogResult result;

            // Displays the MessageBox.
            result = MessageBox.Show(message, title, button);
            if (result == DialogResult.Yes)
            {
                // Loops by number rather than over m_lButtons. With alarm reset enabled, Count is
                // 27, so fixed buttons 28 to 32 are untouched.
                for (int i = 1; i <= m_lButtons.Count; i++)
                {
                    string sNumBlock = "";
                    if (DALTEDOR.Global.global.Instance.isNumBlock(i)) sNumBlock = " " + DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(i);
                    m_mButtonList[i].Text = sNumBlock;
					m_mToolTipList[i].SetToolTip(m_mButtonList[i], sNumBlock);
                    // Ini-File
                    if (m_pIniSut != null) m_pIniSut.DeleteKey(Convert.ToString(i), "Buttons");
                }
                Close();
            }
        }

		/// <summary>
		/// After confirmation, assigns every camera, then every event, to consecutive button
		/// numbers from 1 and writes each to sut.ini. Buttons past the last item keep their current
		/// assignment.
		/// </summary>
		private void button4populate(object sender, EventArgs e)
		{
			string message = "Are you sure you want to quick polupate all the buttons? Everything is overwritten!";
			string title = "Quick Populate";
			MessageBoxButtons button = MessageBoxButtons.YesNo;
			DialogResult result;

			// Displays the MessageBox.
			result = MessageBox.Show(message, title, button);
			if (result == DialogResult.Yes)
			{
				int iButtonNumber = 1;
				
				// For example, with 3 cameras and 2 events, buttons 1 to 3 become "K" and buttons
				// 4 and 5 become "E".
				foreach (KeyValuePair<string, Item> entry in DALTEDOR.Global.global.Instance.m_mCameraList)
				{
					// Items beyond the reassignable range are skipped, so fixed buttons are never
					// overwritten.
					if (iButtonNumber <= m_lButtons.Count)
					{
						string sNumBlock = "";
						if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) sNumBlock = " " + DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
						m_mButtonList[iButtonNumber].Text = "K" + sNumBlock;
						m_mToolTipList[iButtonNumber].SetToolTip(m_mButtonList[iButtonNumber], "K " + entry.Value.Name);
						// Ini-File
						if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "K_" + entry.Value.FQID.ObjectId.ToString() + "_" + entry.Value.Name, "Buttons");
					}
					// Incremented even when skipped, so once the range is full every later camera
					// and event is also skipped.
					iButtonNumber++;
				}

				// Continues numbering where the cameras stopped, so events always follow cameras.
				foreach (KeyValuePair<string, Item> entry in DALTEDOR.Global.global.Instance.m_mEventList)
				{
					if (iButtonNumber <= m_lButtons.Count)
					{
						string sNumBlock = "";
						if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) sNumBlock = " " + DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
						m_mButtonList[iButtonNumber].Text = "E" + sNumBlock;
						m_mToolTipList[iButtonNumber].SetToolTip(m_mButtonList[iButtonNumber], "E " + entry.Value.Name);
						// Ini-File
						if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "E_" + entry.Value.FQID.ObjectId.ToString() + "_" + entry.Value.Name, "Buttons");
					}
					iButtonNumber++;
				}

				// Ende
				Close();
			}
		}

		/// <summary>
		/// Lets the user pick a trigger event and binds it to the clicked button as
		/// "E_&lt;ObjectId&gt;_&lt;Name&gt;". Cancelling the picker leaves the caption, tooltip and
		/// INI entry unchanged.
		/// </summary>
		private void button4event(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];

                    // The picker is limited to items of the TriggerEvent kind from the current
                    // configuration, and is disposed after it closes.
                    var picker = new ItemPickerForm();
                    picker.TopLabel = "";
                    picker.TopLevelControl.Text = "Ereignis auf Taste";
                    picker.KindFilter = Kind.TriggerEvent;
                    picker.AutoAccept = true;
                    picker.Init(Configuration.Instance.GetItems());
                    // Only OK applies the choice, so cancelling changes nothing.
                    if (picker.ShowDialog() == DialogResult.OK)
                    {
                        var pickedItem = picker.SelectedItem;
                        DALTEDOR.Global.global.Instance.addToLog(pickedItem.Name + " " + pickedItem.FQID.ObjectId.ToString());

                        string sNumBlock = "";
                        if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) sNumBlock = " " + DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
                        btn.Text = "E" + sNumBlock;
						m_mToolTipList[iButtonNumber].SetToolTip(btn, "E " + pickedItem.Name);

                        // Ini-File
                        if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "E_" + pickedItem.FQID.ObjectId.ToString() + "_" + pickedItem.Name, "Buttons");
                    }
                    picker.Dispose();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Event", ex);
            }
        }

        /// <summary>
        /// Same flow as button4event but for cameras, stored as "K_&lt;ObjectId&gt;_&lt;Name&gt;".
        /// </summary>
        private void button4camera(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];

                    var picker = new ItemPickerForm();
                    picker.KindFilter = Kind.Camera;
                    picker.AutoAccept = true;
                    picker.TopLabel = "";
                    picker.TopLevelControl.Text = "Kamera auf Taste";
                    picker.Init(Configuration.Instance.GetItems());
                    if (picker.ShowDialog() == DialogResult.OK)
                    {
                        var pickedItem = picker.SelectedItem;
                        DALTEDOR.Global.global.Instance.addToLog(pickedItem.Name + " " + pickedItem.FQID.ObjectId.ToString());

                        // Fetched whether or not the button is in the numeric block; only the
                        // caption depends on isNumBlock, while the tooltip always appends this
                        // value.
                        string sNumBlock = DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
                        if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber)) btn.Text = "K." + sNumBlock;
                        else btn.Text = "K";
						m_mToolTipList[iButtonNumber].SetToolTip(btn, "K " + pickedItem.Name + " " + sNumBlock);

                        // Ini-File
                        if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "K_" + pickedItem.FQID.ObjectId.ToString() + "_" + pickedItem.Name, "Buttons");
                    }
                    picker.Dispose();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Camera", ex);
            }
        }

        /// <summary>
        /// Binds a preset to the button. The stored value has four parts,
        /// "P_&lt;ObjectId&gt;_&lt;Name&gt;_&lt;ParentId&gt;", so the parent needed to find the
        /// preset is kept as well.
        /// </summary>
        private void button4position(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];

                    var picker = new ItemPickerForm();
                    picker.KindFilter = Kind.Preset;
                    picker.AutoAccept = true;
                    picker.TopLabel = "";
                    picker.TopLevelControl.Text = "Position auf Taste";
                    picker.Init(Configuration.Instance.GetItems());
                    if (picker.ShowDialog() == DialogResult.OK)
                    {
                        var pickedItem = picker.SelectedItem;
                        // Logs both the preset's own id and its parent id, matching the four-part
                        // INI value written below.
                        DALTEDOR.Global.global.Instance.addToLog(pickedItem.Name + " " + pickedItem.FQID.ObjectId.ToString() + "-" + pickedItem.FQID.ParentId.ToString());

                        string sNumBlock = DALTEDOR.Global.global.Instance.getStringFromNumBlockButton(iButtonNumber);
                        if (DALTEDOR.Global.global.Instance.isNumBlock(iButtonNumber))
                        {
                            btn.Text = "P." + sNumBlock;
							m_mToolTipList[iButtonNumber].SetToolTip(btn, "Pos. " + pickedItem.Name + "- " + sNumBlock);
                            }
						else
                        {
                            btn.Text = "P";
							m_mToolTipList[iButtonNumber].SetToolTip(btn, "Pos. " + pickedItem.Name + "-");
                        }

                        // Ini-File
                        if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "P_" + pickedItem.FQID.ObjectId.ToString() + "_" + pickedItem.Name + "_" + pickedItem.FQID.ParentId.ToString(), "Buttons");
                    }
                    picker.Dispose();
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Preset", ex);
            }
        }

        /// <summary>
        /// Binds the maximize-tile action with no picker. It writes "K_Max", which the constructor
        /// later reads back as caption "K+".
        /// </summary>
        private void button4kachelmax(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];
                    btn.Text = "K+";
					m_mToolTipList[iButtonNumber].SetToolTip(btn, "Kachel maximieren");

                    // Ini-File
                    if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "K_Max", "Buttons");
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Kachel max", ex);
            }
        }
        /// <summary>
        /// Counterpart of button4kachelmax. It writes "K_Min", which the constructor shows as
        /// caption "K-" with the normalize tooltip.
        /// </summary>
        private void button4kachelnorm(object sender, EventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (m_mButton2number.ContainsKey(btn))
                {
                    int iButtonNumber = m_mButton2number[btn];
                    btn.Text = "K-";
					m_mToolTipList[iButtonNumber].SetToolTip(btn, "Kachel normalisieren");

                    // Ini-File
                    if (m_pIniSut != null) m_pIniSut.Write(Convert.ToString(iButtonNumber), "K_Min", "Buttons");
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionDialog("SutSidePanelUserControl-Kachel normal", ex);
            }
        }

        /// <summary>
        /// Empty override, so the Close calls in the license, clear and populate handlers have no
        /// effect on this control.
        /// </summary>
        public override void Close()
        {
        }
    }
}
