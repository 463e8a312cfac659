/*
 * Dialog with six buttons; each click passes a fixed selection code to the owning panel through
 * setSelect and closes the form: cameras 1, events 2, positions 3, clear 0, tile max 4, tile norm
 * 5.
 */
using System;
using System.Windows.Forms;

namespace DALTEDOR.source.SUT
{
    public partial class SutSidePanelUserControlAsk : Form
    {
        /// <summary>
        /// Every handler calls setSelect on uc, so a null panel fails at the first click.
        /// </summary>
        public SutSidePanelUserControlAsk(SutSidePanelUserControl uc)
        {
            m_uc = uc;
            InitializeComponent();
        }

        private void pbCameras_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(1);
            this.Close();
        }

        private void pbEvents_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(2);
            this.Close();
        }

        private void pbPosition_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(3);
            this.Close();
        }
        private void pbClear_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(0);
            this.Close();
        }

        private void pbMax_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(4);
            this.Close();
        }

        private void pbNorm_Click(object sender, EventArgs e)
        {
            m_uc.setSelect(5);
            this.Close();
        }
    }
}
