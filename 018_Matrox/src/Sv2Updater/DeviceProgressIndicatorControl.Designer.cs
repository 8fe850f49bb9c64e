namespace Sv2Updater
{
    partial class DeviceProgressIndicatorControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.labelIdentifier = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelUpdateStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelIdentifier
            // 
            this.labelIdentifier.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIdentifier.Location = new System.Drawing.Point(6, 4);
            this.labelIdentifier.Name = "labelIdentifier";
            this.labelIdentifier.Size = new System.Drawing.Size(97, 22);
            this.labelIdentifier.TabIndex = 0;
            this.labelIdentifier.Text = "Identifier";
            this.labelIdentifier.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelIdentifier.Click += new System.EventHandler(this.progressBar_Click);
            // 
            // progressBar
            // 
            this.progressBar.ForeColor = System.Drawing.Color.Green;
            this.progressBar.Location = new System.Drawing.Point(231, 4);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(202, 20);
            this.progressBar.TabIndex = 1;
            this.progressBar.Click += new System.EventHandler(this.progressBar_Click);
            // 
            // labelVersion
            // 
            this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.Location = new System.Drawing.Point(111, 3);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(109, 23);
            this.labelVersion.TabIndex = 2;
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelUpdateStatus
            // 
            this.labelUpdateStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.labelUpdateStatus.BackColor = System.Drawing.Color.Green;
            this.labelUpdateStatus.ForeColor = System.Drawing.Color.White;
            this.labelUpdateStatus.Location = new System.Drawing.Point(238, 7);
            this.labelUpdateStatus.Name = "labelUpdateStatus";
            this.labelUpdateStatus.Size = new System.Drawing.Size(189, 14);
            this.labelUpdateStatus.TabIndex = 4;
            this.labelUpdateStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelUpdateStatus.Click += new System.EventHandler(this.progressBar_Click);
            // 
            // DeviceProgressIndicator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelIdentifier);
            this.Controls.Add(this.labelUpdateStatus);
            this.Controls.Add(this.progressBar);
            this.Name = "DeviceProgressIndicatorControl";
            this.Size = new System.Drawing.Size(441, 32);
            this.Load += new System.EventHandler(this.DeviceProgressIndicator_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelIdentifier;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelUpdateStatus;
    }
}
