namespace SmartFrame.App.Controls.Selectors.DataItemCollectionControl
{
    partial class DataItemCollectionControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataItemCollectionControl));
            this.flpItemButtonCollection = new System.Windows.Forms.FlowLayoutPanel();
            this.btnMoveItemDown = new System.Windows.Forms.Button();
            this.btnMoveItemUp = new System.Windows.Forms.Button();
            this.btnRemoveItem = new System.Windows.Forms.Button();
            this.btnAddItem = new System.Windows.Forms.Button();
            this.flpButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.flpFilter = new System.Windows.Forms.FlowLayoutPanel();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.chkFilter = new System.Windows.Forms.CheckBox();
            this.flpButtons.SuspendLayout();
            this.flpFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // flpItemButtonCollection
            // 
            this.flpItemButtonCollection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpItemButtonCollection.AutoScroll = true;
            this.flpItemButtonCollection.BackColor = System.Drawing.Color.White;
            this.flpItemButtonCollection.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flpItemButtonCollection.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpItemButtonCollection.Location = new System.Drawing.Point(0, 37);
            this.flpItemButtonCollection.Margin = new System.Windows.Forms.Padding(0);
            this.flpItemButtonCollection.Name = "flpItemButtonCollection";
            this.flpItemButtonCollection.Size = new System.Drawing.Size(233, 154);
            this.flpItemButtonCollection.TabIndex = 35;
            this.flpItemButtonCollection.WrapContents = false;
            // 
            // btnMoveItemDown
            // 
            this.btnMoveItemDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnMoveItemDown.BackColor = System.Drawing.SystemColors.Control;
            this.btnMoveItemDown.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnMoveItemDown.Image = global::SmartFrame.App.Properties.Resources.arrow_down2;
            this.btnMoveItemDown.Location = new System.Drawing.Point(79, 3);
            this.btnMoveItemDown.Name = "btnMoveItemDown";
            this.btnMoveItemDown.Size = new System.Drawing.Size(32, 26);
            this.btnMoveItemDown.TabIndex = 34;
            this.btnMoveItemDown.UseVisualStyleBackColor = false;
            this.btnMoveItemDown.Click += new System.EventHandler(this.btnMoveItemDown_Click);
            // 
            // btnMoveItemUp
            // 
            this.btnMoveItemUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnMoveItemUp.BackColor = System.Drawing.SystemColors.Control;
            this.btnMoveItemUp.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnMoveItemUp.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveItemUp.Image")));
            this.btnMoveItemUp.Location = new System.Drawing.Point(117, 3);
            this.btnMoveItemUp.Name = "btnMoveItemUp";
            this.btnMoveItemUp.Size = new System.Drawing.Size(32, 26);
            this.btnMoveItemUp.TabIndex = 33;
            this.btnMoveItemUp.UseVisualStyleBackColor = false;
            this.btnMoveItemUp.Click += new System.EventHandler(this.btnMoveItemUp_Click);
            // 
            // btnRemoveItem
            // 
            this.btnRemoveItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveItem.BackColor = System.Drawing.SystemColors.Control;
            this.btnRemoveItem.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnRemoveItem.Image = minus2_bitmap;
            this.btnRemoveItem.Location = new System.Drawing.Point(41, 3);
            this.btnRemoveItem.Name = "btnRemoveItem";
            this.btnRemoveItem.Size = new System.Drawing.Size(32, 26);
            this.btnRemoveItem.TabIndex = 32;
            this.btnRemoveItem.UseVisualStyleBackColor = false;
            this.btnRemoveItem.Click += new System.EventHandler(this.btnRemoveItem_Click);
            // 
            // btnAddItem
            // 
            this.btnAddItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddItem.AutoSize = true;
            this.btnAddItem.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddItem.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnAddItem.Image = plus2_bitmap;
            this.btnAddItem.Location = new System.Drawing.Point(3, 3);
            this.btnAddItem.Name = "btnAddItem";
            this.btnAddItem.Size = new System.Drawing.Size(32, 26);
            this.btnAddItem.TabIndex = 31;
            this.btnAddItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAddItem.UseVisualStyleBackColor = false;
            this.btnAddItem.Click += new System.EventHandler(this.btnAddItem_Click);
            // 
            // flpButtons
            // 
            this.flpButtons.AutoSize = true;
            this.flpButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpButtons.Controls.Add(this.btnAddItem);
            this.flpButtons.Controls.Add(this.btnRemoveItem);
            this.flpButtons.Controls.Add(this.btnMoveItemDown);
            this.flpButtons.Controls.Add(this.btnMoveItemUp);
            this.flpButtons.Controls.Add(this.btnImport);
            this.flpButtons.Controls.Add(this.btnExport);
            this.flpButtons.Location = new System.Drawing.Point(3, 193);
            this.flpButtons.Name = "flpButtons";
            this.flpButtons.Size = new System.Drawing.Size(228, 32);
            this.flpButtons.TabIndex = 36;
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnImport.AutoSize = true;
            this.btnImport.BackColor = System.Drawing.SystemColors.Control;
            this.btnImport.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnImport.Image = import_icon_16x16_bitmap;
            this.btnImport.Location = new System.Drawing.Point(155, 3);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(32, 26);
            this.btnImport.TabIndex = 35;
            this.btnImport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnImport.UseVisualStyleBackColor = false;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnExport.AutoSize = true;
            this.btnExport.BackColor = System.Drawing.SystemColors.Control;
            this.btnExport.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.btnExport.Image = export_icon_16x16_bitmap;
            this.btnExport.Location = new System.Drawing.Point(193, 3);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(32, 26);
            this.btnExport.TabIndex = 36;
            this.btnExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // flpFilter
            // 
            this.flpFilter.AutoSize = true;
            this.flpFilter.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpFilter.Controls.Add(this.txtFilter);
            this.flpFilter.Controls.Add(this.chkFilter);
            this.flpFilter.Location = new System.Drawing.Point(2, 3);
            this.flpFilter.Name = "flpFilter";
            this.flpFilter.Size = new System.Drawing.Size(226, 29);
            this.flpFilter.TabIndex = 37;
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(3, 3);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(175, 20);
            this.txtFilter.TabIndex = 37;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // chkFilter
            // 
            this.chkFilter.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkFilter.AutoSize = true;
            this.chkFilter.Location = new System.Drawing.Point(184, 3);
            this.chkFilter.Name = "chkFilter";
            this.chkFilter.Size = new System.Drawing.Size(39, 23);
            this.chkFilter.TabIndex = 38;
            this.chkFilter.Text = "Filter";
            this.chkFilter.UseVisualStyleBackColor = true;
            this.chkFilter.CheckedChanged += new System.EventHandler(this.chkFilter_CheckedChanged);
            // 
            // DataItemCollectionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flpFilter);
            this.Controls.Add(this.flpItemButtonCollection);
            this.Controls.Add(this.flpButtons);
            this.Name = "DataItemCollectionControl";
            this.Size = new System.Drawing.Size(233, 228);
            this.Load += new System.EventHandler(this.DataItemCollectionControl_Load);
            this.Resize += new System.EventHandler(this.DataItemCollectionControl_Resize);
            this.flpButtons.ResumeLayout(false);
            this.flpButtons.PerformLayout();
            this.flpFilter.ResumeLayout(false);
            this.flpFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnMoveItemDown;
        private System.Windows.Forms.Button btnMoveItemUp;
        private System.Windows.Forms.Button btnRemoveItem;
        private System.Windows.Forms.Button btnAddItem;
        private System.Windows.Forms.FlowLayoutPanel flpItemButtonCollection;
        private System.Windows.Forms.FlowLayoutPanel flpButtons;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.FlowLayoutPanel flpFilter;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.CheckBox chkFilter;
    }
}
