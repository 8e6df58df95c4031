namespace SmartFrame.App.Controls.Plot {
    partial class DataSelectorBar {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnFreq = new System.Windows.Forms.Button();
            this.btnAntenna = new System.Windows.Forms.Button();
            this.btnChirp = new System.Windows.Forms.Button();
            this.btnChip = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnFreq
            // 
            this.btnFreq.Location = new System.Drawing.Point(246, 5);
            this.btnFreq.Name = "btnFreq";
            this.btnFreq.Size = new System.Drawing.Size(75, 23);
            this.btnFreq.TabIndex = 6;
            this.btnFreq.Text = "Freq 0";
            this.btnFreq.UseVisualStyleBackColor = true;
            this.btnFreq.Click += new System.EventHandler(this.btnFreq_Click);
            // 
            // btnAntenna
            // 
            this.btnAntenna.Location = new System.Drawing.Point(165, 5);
            this.btnAntenna.Name = "btnAntenna";
            this.btnAntenna.Size = new System.Drawing.Size(75, 23);
            this.btnAntenna.TabIndex = 5;
            this.btnAntenna.Text = "Antenna 0";
            this.btnAntenna.UseVisualStyleBackColor = true;
            this.btnAntenna.Click += new System.EventHandler(this.btnAntenna_Click);
            // 
            // btnChirp
            // 
            this.btnChirp.Location = new System.Drawing.Point(84, 5);
            this.btnChirp.Name = "btnChirp";
            this.btnChirp.Size = new System.Drawing.Size(75, 23);
            this.btnChirp.TabIndex = 4;
            this.btnChirp.Text = "Chirp 0";
            this.btnChirp.UseVisualStyleBackColor = true;
            this.btnChirp.Click += new System.EventHandler(this.btnChirp_Click);
            // 
            // btnChip
            // 
            this.btnChip.Location = new System.Drawing.Point(3, 5);
            this.btnChip.Name = "btnChip";
            this.btnChip.Size = new System.Drawing.Size(75, 23);
            this.btnChip.TabIndex = 7;
            this.btnChip.Text = "Chip 0";
            this.btnChip.UseVisualStyleBackColor = true;
            this.btnChip.Click += new System.EventHandler(this.btnChip_Click);
            // 
            // DataSelectorBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnChip);
            this.Controls.Add(this.btnFreq);
            this.Controls.Add(this.btnAntenna);
            this.Controls.Add(this.btnChirp);
            this.Name = "DataSelectorBar";
            this.Size = new System.Drawing.Size(360, 31);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnFreq;
        private System.Windows.Forms.Button btnAntenna;
        private System.Windows.Forms.Button btnChirp;
        private System.Windows.Forms.Button btnChip;
    }
}
