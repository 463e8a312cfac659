#pragma warning disable
namespace DALTEDOR.source.SUT
{
    partial class SutSidePanelUserControlAsk
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button pbCameras;
        private System.Windows.Forms.Button pbEvents;
        private System.Windows.Forms.Button pbClear;
        private System.Windows.Forms.Button pbPosition;
        private System.Windows.Forms.Button pbMax;
        private System.Windows.Forms.Button pbNorm;
        private SutSidePanelUserControl m_uc = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows-Formular-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbCameras = new System.Windows.Forms.Button();
            this.pbEvents = new System.Windows.Forms.Button();
            this.pbClear = new System.Windows.Forms.Button();
            this.pbPosition = new System.Windows.Forms.Button();
            this.pbMax = new System.Windows.Forms.Button();
            this.pbNorm = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // pb Camera
            this.pbCameras.AutoSize = true;
            this.pbCameras.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbCameras.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbCameras.Location = new System.Drawing.Point(0, 0);
            this.pbCameras.Margin = new System.Windows.Forms.Padding(2);
            this.pbCameras.Name = "pbCameras";
            this.pbCameras.Size = new System.Drawing.Size(235, 23);
            this.pbCameras.TabIndex = 0;
            this.pbCameras.Text = "Kameras";
            this.pbCameras.UseVisualStyleBackColor = true;
            this.pbCameras.Click += new System.EventHandler(this.pbCameras_Click);

            // pb Events
            this.pbEvents.AutoSize = true;
            this.pbEvents.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbEvents.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbEvents.Location = new System.Drawing.Point(0, 23);
            this.pbEvents.Margin = new System.Windows.Forms.Padding(2);
            this.pbEvents.Name = "pbEvents";
            this.pbEvents.Size = new System.Drawing.Size(235, 23);
            this.pbEvents.TabIndex = 1;
            this.pbEvents.Text = "Ereignisse";
            this.pbEvents.UseVisualStyleBackColor = true;
            this.pbEvents.Click += new System.EventHandler(this.pbEvents_Click);
            
            // pb Clear
            this.pbClear.AutoSize = true;
            this.pbClear.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbClear.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pbClear.Location = new System.Drawing.Point(0, 103);
            this.pbClear.Margin = new System.Windows.Forms.Padding(2);
            this.pbClear.Name = "pbClear";
            this.pbClear.Size = new System.Drawing.Size(235, 23);
            this.pbClear.TabIndex = 3;
            this.pbClear.Text = "Löschen";
            this.pbClear.UseVisualStyleBackColor = true;
            this.pbClear.Click += new System.EventHandler(this.pbClear_Click);

            // pb Position

            this.pbPosition.AutoSize = true;
            this.pbPosition.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbPosition.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbPosition.Location = new System.Drawing.Point(0, 46);
            this.pbPosition.Margin = new System.Windows.Forms.Padding(2);
            this.pbPosition.Name = "pbPosition";
            this.pbPosition.Size = new System.Drawing.Size(235, 23);
            this.pbPosition.TabIndex = 2;
            this.pbPosition.Text = "Positionen";
            this.pbPosition.UseVisualStyleBackColor = true;
            this.pbPosition.Click += new System.EventHandler(this.pbPosition_Click);

            this.pbMax.Location = new System.Drawing.Point(12, 74);
            this.pbMax.Name = "pbMax";
            this.pbMax.Size = new System.Drawing.Size(102, 23);
            this.pbMax.TabIndex = 4;
            this.pbMax.Text = "Kachel max.";
            this.pbMax.UseVisualStyleBackColor = true;
            this.pbMax.Click += new System.EventHandler(this.pbMax_Click);
            // 
            // pbNorm
            // 
            this.pbNorm.Location = new System.Drawing.Point(120, 74);
            this.pbNorm.Name = "pbNorm";
            this.pbNorm.Size = new System.Drawing.Size(100, 23);
            this.pbNorm.TabIndex = 5;
            this.pbNorm.Text = "Kachel norm.";
            this.pbNorm.UseVisualStyleBackColor = true;
            this.pbNorm.Click += new System.EventHandler(this.pbNorm_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(235, 126);
            this.Controls.Add(this.pbNorm);
            this.Controls.Add(this.pbMax);
            this.Controls.Add(this.pbPosition);
            this.Controls.Add(this.pbClear);
            this.Controls.Add(this.pbEvents);
            this.Controls.Add(this.pbCameras);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "SutSidePanelUserControlAsk";
            this.Text = "Typauswahl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion


    }
}
