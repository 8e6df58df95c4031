/*
 * A tab page that holds one table layout panel, docked to fill the page, which grows, shrinks and
 * scrolls with its content. The designer code sets one column and one row but adds eight column
 * styles and two row styles.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
 
namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl
{
    public class StatisticBoxesTabPage : TabPage
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Created in InitializeComponent, so it is null until the constructor runs.
        /// </summary>
        private TableLayoutPanel statisticBoxesLayoutPanel1;

        public StatisticBoxesTabPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Callers add their statistic boxes through this panel, which is typed as a plain
        /// TableLayoutPanel.
        /// </summary>
        public TableLayoutPanel StatisticBoxesLayoutPanel
        {
            get { return statisticBoxesLayoutPanel1; }
        }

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
            this.statisticBoxesLayoutPanel1 = new TableLayoutPanel();
            this.SuspendLayout();
            this.statisticBoxesLayoutPanel1.AutoSize = true;
            this.statisticBoxesLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.statisticBoxesLayoutPanel1.AutoScroll = true;
            this.statisticBoxesLayoutPanel1.ColumnCount = 1;
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.statisticBoxesLayoutPanel1.Dock = DockStyle.Fill;
            this.statisticBoxesLayoutPanel1.Location = new Point(0, 0);
            this.statisticBoxesLayoutPanel1.Name = "statisticBoxesLayoutPanel1";
            this.statisticBoxesLayoutPanel1.RowCount = 1;
            this.statisticBoxesLayoutPanel1.RowStyles.Add(new RowStyle());
            this.statisticBoxesLayoutPanel1.RowStyles.Add(new RowStyle());
            this.statisticBoxesLayoutPanel1.Size = new Size(150, 150);
            this.statisticBoxesLayoutPanel1.TabIndex = 0;

            this.Controls.Add(this.statisticBoxesLayoutPanel1);
            this.Name = "StatisticBoxesTabPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
