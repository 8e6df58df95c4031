using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl;

namespace SmartFrame.Modules.View.TMStatisticViewer
{
    partial class TMStatisticViewerForm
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

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabStatisticMessages = new System.Windows.Forms.TabPage();
            this.statisticMessageViewerControl = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatMessageViewerControl();
            this.tabCountingResults = new System.Windows.Forms.TabPage();
            this.countResultsViewerControl = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.CountResultsViewerControl();
            this.tabStatisticBoxes = new System.Windows.Forms.TabPage();
            this.statBoxesViewerControl1 = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl.StatBoxesViewerControl();
            this.tabSQLExport = new System.Windows.Forms.TabPage();
            this.sqlExportControl1 = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl.SQLExportControl();
            this.tabPerVehicleCount = new System.Windows.Forms.TabPage();
            this.perVehicleCountViewControl1 = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.PerVehicleCountViewControl();
            this.tabControl1.SuspendLayout();
            this.tabStatisticMessages.SuspendLayout();
            this.tabCountingResults.SuspendLayout();
            this.tabStatisticBoxes.SuspendLayout();
            this.tabSQLExport.SuspendLayout();
            this.tabPerVehicleCount.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabStatisticMessages);
            this.tabControl1.Controls.Add(this.tabCountingResults);
            this.tabControl1.Controls.Add(this.tabStatisticBoxes);
            this.tabControl1.Controls.Add(this.tabSQLExport);
            this.tabControl1.Controls.Add(this.tabPerVehicleCount);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1052, 521);
            this.tabControl1.TabIndex = 0;
            // 
            // tabStatisticMessages
            // 
            this.tabStatisticMessages.Controls.Add(this.statisticMessageViewerControl);
            this.tabStatisticMessages.Location = new System.Drawing.Point(4, 22);
            this.tabStatisticMessages.Name = "tabStatisticMessages";
            this.tabStatisticMessages.Padding = new System.Windows.Forms.Padding(3);
            this.tabStatisticMessages.Size = new System.Drawing.Size(1044, 495);
            this.tabStatisticMessages.TabIndex = 0;
            this.tabStatisticMessages.Text = "Statistic Messages";
            this.tabStatisticMessages.UseVisualStyleBackColor = true;
            // 
            // statisticMessageViewerControl
            // 
            this.statisticMessageViewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statisticMessageViewerControl.Location = new System.Drawing.Point(3, 3);
            this.statisticMessageViewerControl.Name = "statisticMessageViewerControl";
            this.statisticMessageViewerControl.Size = new System.Drawing.Size(1038, 489);
            this.statisticMessageViewerControl.TabIndex = 0;
            // 
            // tabCountingResults
            // 
            this.tabCountingResults.Controls.Add(this.countResultsViewerControl);
            this.tabCountingResults.Location = new System.Drawing.Point(4, 22);
            this.tabCountingResults.Name = "tabCountingResults";
            this.tabCountingResults.Padding = new System.Windows.Forms.Padding(3);
            this.tabCountingResults.Size = new System.Drawing.Size(1044, 495);
            this.tabCountingResults.TabIndex = 1;
            this.tabCountingResults.Text = "Counting Results";
            this.tabCountingResults.UseVisualStyleBackColor = true;
            // 
            // countResultsViewerControl
            // 
            this.countResultsViewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.countResultsViewerControl.Location = new System.Drawing.Point(3, 3);
            this.countResultsViewerControl.Name = "countResultsViewerControl";
            this.countResultsViewerControl.Size = new System.Drawing.Size(1038, 489);
            this.countResultsViewerControl.TabIndex = 0;
            // 
            // tabStatisticBoxes
            // 
            this.tabStatisticBoxes.Controls.Add(this.statBoxesViewerControl1);
            this.tabStatisticBoxes.Location = new System.Drawing.Point(4, 22);
            this.tabStatisticBoxes.Name = "tabStatisticBoxes";
            this.tabStatisticBoxes.Padding = new System.Windows.Forms.Padding(3);
            this.tabStatisticBoxes.Size = new System.Drawing.Size(1044, 495);
            this.tabStatisticBoxes.TabIndex = 2;
            this.tabStatisticBoxes.Text = "Statistic Boxes";
            this.tabStatisticBoxes.UseVisualStyleBackColor = true;
            // 
            // statBoxesViewerControl1
            // 
            this.statBoxesViewerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statBoxesViewerControl1.Location = new System.Drawing.Point(3, 3);
            this.statBoxesViewerControl1.Name = "statBoxesViewerControl1";
            this.statBoxesViewerControl1.Size = new System.Drawing.Size(1038, 489);
            this.statBoxesViewerControl1.TabIndex = 0;
            // 
            // tabSQLExport
            // 
            this.tabSQLExport.Controls.Add(this.sqlExportControl1);
            this.tabSQLExport.Location = new System.Drawing.Point(4, 22);
            this.tabSQLExport.Name = "tabSQLExport";
            this.tabSQLExport.Size = new System.Drawing.Size(1044, 495);
            this.tabSQLExport.TabIndex = 3;
            this.tabSQLExport.Text = "SQL Export";
            this.tabSQLExport.UseVisualStyleBackColor = true;
            // 
            // sqlExportControl1
            // 
            this.sqlExportControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sqlExportControl1.Location = new System.Drawing.Point(0, 0);
            this.sqlExportControl1.Name = "sqlExportControl1";
            this.sqlExportControl1.Size = new System.Drawing.Size(1044, 495);
            this.sqlExportControl1.TabIndex = 0;
            // 
            // tabPerVehicleCount
            // 
            this.tabPerVehicleCount.Controls.Add(this.perVehicleCountViewControl1);
            this.tabPerVehicleCount.Location = new System.Drawing.Point(4, 22);
            this.tabPerVehicleCount.Name = "tabPerVehicleCount";
            this.tabPerVehicleCount.Padding = new System.Windows.Forms.Padding(3);
            this.tabPerVehicleCount.Size = new System.Drawing.Size(1044, 495);
            this.tabPerVehicleCount.TabIndex = 4;
            this.tabPerVehicleCount.Text = "PerVehicleCount";
            this.tabPerVehicleCount.UseVisualStyleBackColor = true;
            // 
            // perVehicleCountViewControl1
            // 
            this.perVehicleCountViewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.perVehicleCountViewControl1.Location = new System.Drawing.Point(0, 0);
            this.perVehicleCountViewControl1.Name = "perVehicleCountViewControl1";
            this.perVehicleCountViewControl1.Size = new System.Drawing.Size(1044, 495);
            this.perVehicleCountViewControl1.TabIndex = 0;
            // 
            // TMStatisticViewerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1052, 521);
            this.Controls.Add(this.tabControl1);
            this.Name = "TMStatisticViewerForm";
            this.Text = "TMStatisticViewerForm";
            this.Load += new System.EventHandler(this.TMStatisticViewerForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabStatisticMessages.ResumeLayout(false);
            this.tabCountingResults.ResumeLayout(false);
            this.tabStatisticBoxes.ResumeLayout(false);
            this.tabSQLExport.ResumeLayout(false);
            this.tabPerVehicleCount.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabStatisticMessages;
        private System.Windows.Forms.TabPage tabCountingResults;
        private StatMessageViewerControl statisticMessageViewerControl;
        private CountResultsViewerControl countResultsViewerControl;
        private System.Windows.Forms.TabPage tabStatisticBoxes;
        private StatBoxesViewerControl statBoxesViewerControl1;
        private System.Windows.Forms.TabPage tabSQLExport;
        private SQLExportControl sqlExportControl1;
        private System.Windows.Forms.TabPage tabPerVehicleCount;
        private PerVehicleCountViewControl perVehicleCountViewControl1;
    }
}
