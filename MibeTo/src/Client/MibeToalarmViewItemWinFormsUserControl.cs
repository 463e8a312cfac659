/*
 * Provides an empty WinForms user control whose constructor runs InitializeComponent, which sets
 * font-based auto-scaling, the control name and a 1050×658 size; Dispose frees the designer
 * container before the base class.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using VideoOS.Platform.Client;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

using MibeTo.Global;

namespace MibeTo.Client
{
    public class MibeToalarmViewItemWinFormsUserControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the MibeToalarmViewItemWinFormsUserControl class.
        /// </summary>
        public MibeToalarmViewItemWinFormsUserControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose call, and only if designer
            // code created it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MibeToalarmViewItemWinFormsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MibeToalarmViewItemWinFormsUserControl";
            this.Size = new System.Drawing.Size(1050, 658);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
