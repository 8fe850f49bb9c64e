namespace Sv2Updater
{
    partial class FirmwareUpdaterUI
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdaterUI));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.listBoxLog = new System.Windows.Forms.ListBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.flowLayoutPanelDeviceList = new System.Windows.Forms.FlowLayoutPanel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.backgroundWorkerUpdateFirmware = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerAddDevices = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerCheckSelection = new System.ComponentModel.BackgroundWorker();
            this.buttonShowHideLog = new System.Windows.Forms.Button();
            this.backgroundWorkerAutomaticallyStart = new System.ComponentModel.BackgroundWorker();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.groupBoxLine = new System.Windows.Forms.GroupBox();
            this.buttonBack = new System.Windows.Forms.Button();
            this.labelStatusColumn = new System.Windows.Forms.Label();
            this.labelVersionColumn = new System.Windows.Forms.Label();
            this.labelSerialNumberColumn = new System.Windows.Forms.Label();
            this.groupBoxLine.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(135, 400);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(278, 20);
            this.progressBar.TabIndex = 6;
            // 
            // listBoxLog
            // 
            this.listBoxLog.FormattingEnabled = true;
            this.listBoxLog.Location = new System.Drawing.Point(15, 869);
            this.listBoxLog.Name = "listBoxLog";
            this.listBoxLog.ScrollAlwaysVisible = true;
            this.listBoxLog.Size = new System.Drawing.Size(521, 160);
            this.listBoxLog.TabIndex = 8;
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUpdate.Location = new System.Drawing.Point(1304, 18);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(74, 22);
            this.buttonUpdate.TabIndex = 12;
            this.buttonUpdate.Text = "ButtonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // flowLayoutPanelDeviceList
            // 
            this.flowLayoutPanelDeviceList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelDeviceList.AutoScroll = true;
            this.flowLayoutPanelDeviceList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.flowLayoutPanelDeviceList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelDeviceList.Location = new System.Drawing.Point(13, 26);
            this.flowLayoutPanelDeviceList.Name = "flowLayoutPanelDeviceList";
            this.flowLayoutPanelDeviceList.Size = new System.Drawing.Size(466, 210);
            this.flowLayoutPanelDeviceList.TabIndex = 0;
            this.flowLayoutPanelDeviceList.WrapContents = false;
            // 
            // labelStatus
            // 
            this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelStatus.Location = new System.Drawing.Point(107, 390);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(278, 22);
            this.labelStatus.TabIndex = 10;
            this.labelStatus.Text = "labelStatus";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // backgroundWorkerUpdateFirmware
            // 
            this.backgroundWorkerUpdateFirmware.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerUpdateFirmware_DoWork);
            // 
            // backgroundWorkerAddDevices
            // 
            this.backgroundWorkerAddDevices.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerAddDevices_DoWork);
            // 
            // backgroundWorkerCheckSelection
            // 
            this.backgroundWorkerCheckSelection.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerCheckSelection_DoWork);
            // 
            // buttonShowHideLog
            // 
            this.buttonShowHideLog.Location = new System.Drawing.Point(424, 856);
            this.buttonShowHideLog.Name = "buttonShowHideLog";
            this.buttonShowHideLog.Size = new System.Drawing.Size(129, 22);
            this.buttonShowHideLog.TabIndex = 13;
            this.buttonShowHideLog.Text = "buttonShowHideLog";
            this.buttonShowHideLog.UseVisualStyleBackColor = true;
            this.buttonShowHideLog.Visible = false;
            this.buttonShowHideLog.Click += new System.EventHandler(this.buttonShowHideLog_Click);
            // 
            // backgroundWorkerAutomaticallyStart
            // 
            this.backgroundWorkerAutomaticallyStart.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerAutomaticallyStart_DoWork);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAbort.Location = new System.Drawing.Point(1395, 18);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(74, 22);
            this.buttonAbort.TabIndex = 14;
            this.buttonAbort.Text = "ButtonAbort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // groupBoxLine
            // 
            this.groupBoxLine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxLine.Controls.Add(this.buttonBack);
            this.groupBoxLine.Controls.Add(this.buttonUpdate);
            this.groupBoxLine.Controls.Add(this.buttonAbort);
            this.groupBoxLine.Location = new System.Drawing.Point(-990, 246);
            this.groupBoxLine.Name = "groupBoxLine";
            this.groupBoxLine.Size = new System.Drawing.Size(1505, 60);
            this.groupBoxLine.TabIndex = 15;
            this.groupBoxLine.TabStop = false;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.Enabled = false;
            this.buttonBack.Location = new System.Drawing.Point(1230, 18);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(74, 22);
            this.buttonBack.TabIndex = 15;
            this.buttonBack.Text = "ButtonBack";
            this.buttonBack.UseVisualStyleBackColor = true;
            // 
            // labelStatusColumn
            // 
            this.labelStatusColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatusColumn.AutoSize = true;
            this.labelStatusColumn.Location = new System.Drawing.Point(333, 13);
            this.labelStatusColumn.Name = "labelStatusColumn";
            this.labelStatusColumn.Size = new System.Drawing.Size(59, 13);
            this.labelStatusColumn.TabIndex = 16;
            this.labelStatusColumn.Text = "labelStatus";
            // 
            // labelVersionColumn
            // 
            this.labelVersionColumn.AutoSize = true;
            this.labelVersionColumn.Location = new System.Drawing.Point(149, 13);
            this.labelVersionColumn.Name = "labelVersionColumn";
            this.labelVersionColumn.Size = new System.Drawing.Size(64, 13);
            this.labelVersionColumn.TabIndex = 17;
            this.labelVersionColumn.Text = "labelVersion";
            // 
            // labelSerialNumberColumn
            // 
            this.labelSerialNumberColumn.AutoSize = true;
            this.labelSerialNumberColumn.Location = new System.Drawing.Point(24, 13);
            this.labelSerialNumberColumn.Name = "labelSerialNumberColumn";
            this.labelSerialNumberColumn.Size = new System.Drawing.Size(92, 13);
            this.labelSerialNumberColumn.TabIndex = 18;
            this.labelSerialNumberColumn.Text = "labelSerialNumber";
            // 
            // FirmwareUpdaterUI
            // 
            this.AcceptButton = this.buttonUpdate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(493, 302);
            this.Controls.Add(this.labelSerialNumberColumn);
            this.Controls.Add(this.labelVersionColumn);
            this.Controls.Add(this.labelStatusColumn);
            this.Controls.Add(this.groupBoxLine);
            this.Controls.Add(this.flowLayoutPanelDeviceList);
            this.Controls.Add(this.buttonShowHideLog);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.listBoxLog);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FirmwareUpdaterUI";
            this.Text = "PciUpdaterTitle";
            this.Load += new System.EventHandler(this.FirmwareUpdaterUI_Load);
            this.groupBoxLine.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ListBox listBoxLog;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelDeviceList;
        private System.Windows.Forms.Button buttonUpdate;
        private System.ComponentModel.BackgroundWorker backgroundWorkerUpdateFirmware;
        private System.ComponentModel.BackgroundWorker backgroundWorkerAddDevices;
        private System.ComponentModel.BackgroundWorker backgroundWorkerCheckSelection;
        private System.Windows.Forms.Label labelStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorkerAutomaticallyStart;
        public System.Windows.Forms.Button buttonShowHideLog;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.GroupBox groupBoxLine;
        private System.Windows.Forms.Button buttonBack;
        private System.Windows.Forms.Label labelStatusColumn;
        private System.Windows.Forms.Label labelVersionColumn;
        private System.Windows.Forms.Label labelSerialNumberColumn;
    }
}
