namespace DShowPlay
{
    partial class MainForm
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
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.comboDeviceOut = new DShowPlay.ComboDeviceOut();
            this.lblPlayDevice = new System.Windows.Forms.Label();
            this.lblFilePath = new System.Windows.Forms.Label();
            this.textFilePath = new System.Windows.Forms.TextBox();
            this.btnFiler = new System.Windows.Forms.Button();
            this.btnRewind = new System.Windows.Forms.Button();
            this.btnPlay = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            // 
            // comboDeviceOut
            // 
            this.comboDeviceOut.Index = -1;
            this.comboDeviceOut.Location = new System.Drawing.Point(88, 8);
            this.comboDeviceOut.Name = "comboDeviceOut";
            this.comboDeviceOut.Size = new System.Drawing.Size(228, 20);
            this.comboDeviceOut.TabIndex = 0;
            // 
            // lblPlayDevice
            // 
            this.lblPlayDevice.AutoSize = true;
            this.lblPlayDevice.Location = new System.Drawing.Point(8, 12);
            this.lblPlayDevice.Name = "lblPlayDevice";
            this.lblPlayDevice.Size = new System.Drawing.Size(76, 12);
            this.lblPlayDevice.TabIndex = 3;
            this.lblPlayDevice.Text = "RenderDevice";
            // 
            // lblFilePath
            // 
            this.lblFilePath.AutoSize = true;
            this.lblFilePath.Location = new System.Drawing.Point(8, 38);
            this.lblFilePath.Name = "lblFilePath";
            this.lblFilePath.Size = new System.Drawing.Size(47, 12);
            this.lblFilePath.TabIndex = 4;
            this.lblFilePath.Text = "FilePath";
            // 
            // textFilePath
            // 
            this.textFilePath.Location = new System.Drawing.Point(88, 35);
            this.textFilePath.Name = "textFilePath";
            this.textFilePath.Size = new System.Drawing.Size(228, 19);
            this.textFilePath.TabIndex = 5;
            // 
            // btnFiler
            // 
            this.btnFiler.Location = new System.Drawing.Point(322, 35);
            this.btnFiler.Name = "btnFiler";
            this.btnFiler.Size = new System.Drawing.Size(19, 19);
            this.btnFiler.TabIndex = 6;
            this.btnFiler.Text = "…";
            this.btnFiler.UseVisualStyleBackColor = true;
            this.btnFiler.Click += new System.EventHandler(this.btnFiler_Click);
            // 
            // btnRewind
            // 
            this.btnRewind.Location = new System.Drawing.Point(22, 61);
            this.btnRewind.Name = "btnRewind";
            this.btnRewind.Size = new System.Drawing.Size(52, 36);
            this.btnRewind.TabIndex = 7;
            this.btnRewind.Text = "Rewind";
            this.btnRewind.UseVisualStyleBackColor = true;
            this.btnRewind.Click += new System.EventHandler(this.btnRewind_Click);
            // 
            // btnPlay
            // 
            this.btnPlay.Location = new System.Drawing.Point(84, 61);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(52, 36);
            this.btnPlay.TabIndex = 8;
            this.btnPlay.Text = "Play";
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(146, 61);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(52, 36);
            this.btnStop.TabIndex = 9;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnExit
            // 
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnExit.Location = new System.Drawing.Point(262, 68);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 10;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(346, 102);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnPlay);
            this.Controls.Add(this.btnRewind);
            this.Controls.Add(this.btnFiler);
            this.Controls.Add(this.textFilePath);
            this.Controls.Add(this.lblPlayDevice);
            this.Controls.Add(this.lblFilePath);
            this.Controls.Add(this.comboDeviceOut);
            this.Name = "MainForm";
            this.Text = "DirectShow Player";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private ComboDeviceOut comboDeviceOut;
        private System.Windows.Forms.Label lblPlayDevice;
        private System.Windows.Forms.Label lblFilePath;
        private System.Windows.Forms.TextBox textFilePath;
        private System.Windows.Forms.Button btnFiler;
        private System.Windows.Forms.Button btnRewind;
        private System.Windows.Forms.Button btnPlay;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnExit;
    }
}
