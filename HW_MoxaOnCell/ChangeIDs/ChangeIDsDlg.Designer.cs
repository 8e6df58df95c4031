using SmartFrame.Modules.HW.MoxaOnCell.Properties;
using SmartFrame.App;

namespace SmartFrame.Modules.HW.MoxaOnCell.ChangeIDs
{
    partial class ChangeIDsDlg
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeIDsDlg));
            this.grid = new System.Windows.Forms.DataGridView();
            this.colDoChange = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colConnection = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCurrentID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNewID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnChangeIds = new System.Windows.Forms.Button();
            this.btnFindUniqueIDs = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnDone = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AllowUserToResizeColumns = false;
            this.grid.AllowUserToResizeRows = false;
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDoChange,
            this.colConnection,
            this.colCurrentID,
            this.colNewID,
            this.colStatus});
            this.grid.Location = new System.Drawing.Point(12, 12);
            this.grid.Name = "grid";
            this.grid.RowHeadersVisible = false;
            this.grid.ShowCellErrors = false;
            this.grid.ShowCellToolTips = false;
            this.grid.ShowEditingIcon = false;
            this.grid.ShowRowErrors = false;
            this.grid.Size = new System.Drawing.Size(395, 130);
            this.grid.TabIndex = 0;
            this.grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
            this.grid.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.grid_CellMouseUp);
            // 
            // colDoChange
            // 
            this.colDoChange.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.colDoChange.HeaderText = "Change";
            this.colDoChange.Name = "colDoChange";
            this.colDoChange.Width = 50;
            // 
            // colConnection
            // 
            this.colConnection.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colConnection.HeaderText = "Connection";
            this.colConnection.Name = "colConnection";
            this.colConnection.ReadOnly = true;
            // 
            // colCurrentID
            // 
            this.colCurrentID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.colCurrentID.HeaderText = "Current ID";
            this.colCurrentID.Name = "colCurrentID";
            this.colCurrentID.ReadOnly = true;
            this.colCurrentID.Width = 80;
            // 
            // colNewID
            // 
            this.colNewID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.colNewID.HeaderText = "New ID";
            this.colNewID.Name = "colNewID";
            this.colNewID.Width = 68;
            // 
            // colStatus
            // 
            this.colStatus.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colStatus.HeaderText = "Status";
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            // 
            // btnChangeIds
            // 
            this.btnChangeIds.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnChangeIds.Location = new System.Drawing.Point(116, 148);
            this.btnChangeIds.Name = "btnChangeIds";
            this.btnChangeIds.Size = new System.Drawing.Size(131, 23);
            this.btnChangeIds.TabIndex = 1;
            this.btnChangeIds.Text = "Change sensor  IDs";
            this.btnChangeIds.UseVisualStyleBackColor = true;
            this.btnChangeIds.Click += new System.EventHandler(this.btnChangeIds_Click);
            // 
            // btnFindUniqueIDs
            // 
            this.btnFindUniqueIDs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFindUniqueIDs.Location = new System.Drawing.Point(15, 148);
            this.btnFindUniqueIDs.Name = "btnFindUniqueIDs";
            this.btnFindUniqueIDs.Size = new System.Drawing.Size(95, 23);
            this.btnFindUniqueIDs.TabIndex = 2;
            this.btnFindUniqueIDs.Text = "Find unique IDs";
            this.btnFindUniqueIDs.UseVisualStyleBackColor = true;
            this.btnFindUniqueIDs.Click += new System.EventHandler(this.btnFindUniqueIDs_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.HeaderText = "Connection";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn2.HeaderText = "Current ID";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn3.HeaderText = "New ID";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.dataGridViewTextBoxColumn4.HeaderText = "Status";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            // 
            // btnDone
            // 
            this.btnDone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDone.Location = new System.Drawing.Point(332, 148);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(75, 23);
            this.btnDone.TabIndex = 3;
            this.btnDone.Text = "Done";
            this.btnDone.UseVisualStyleBackColor = true;
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // ChangeIDsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(419, 183);
            this.ControlBox = false;
            this.Controls.Add(this.btnDone);
            this.Controls.Add(this.btnFindUniqueIDs);
            this.Controls.Add(this.btnChangeIds);
            this.Controls.Add(this.grid);
            this.Icon = StaticResources.SF_Transparent_Icon;
            this.MinimumSize = new System.Drawing.Size(427, 211);
            this.Name = "ChangeIDsDlg";
            this.Text = "Change Sensor IDs";
            this.Load += new System.EventHandler(this.ChangeIDsDlg_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChangeIDsDlg_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView grid;
        private System.Windows.Forms.Button btnChangeIds;
        private System.Windows.Forms.Button btnFindUniqueIDs;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.Button btnDone;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colDoChange;
        private System.Windows.Forms.DataGridViewTextBoxColumn colConnection;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCurrentID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colNewID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;

    }
}
