#define UseSQLServer
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data.Linq.Mapping;
 
#if UseSQLServer
using System.Data.SqlClient;
#endif

using Microsoft.SqlServer.Server;
using System.Reflection;
using System.Data.Linq;
using System.Net.NetworkInformation;
using System.Linq;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl;
using System.Text;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl
{
    public class SQLExportControl : TMStatViewControl
    {
        #region Variables
        private System.Data.SqlClient.SqlConnection con;

        private int frameCount = 0;
        private int messageCount = 0;

        private PC thisPC;

        private System.ComponentModel.IContainer components = null;
        private GroupBox grpConnection;
        private Button btnTestDBConnection;
        private Button btnSetupDBConnection;
        protected Label lblStatusIcon;
        private GroupBox grpEnableSQLExport;
        private Label lblSQLExportStatus;
        private CheckBox chkSQLExportActive;
        #endregion

        #region Ctor
        public SQLExportControl()
        {
            InitializeComponent();
            flpControls.Controls.Add(grpConnection);
        }

        private void SQLExportControl_Load(System.Object sender, System.EventArgs e)
        {
            if (settings == null)
                return;

            chkSQLExportActive.CheckedChanged -= chkSQLExportActive_CheckedChanged;
            chkSQLExportActive.Checked = settings.SQLExportTabSettings.SQLExportActive;
            chkSQLExportActive.CheckedChanged += chkSQLExportActive_CheckedChanged;
        }

        #endregion

        #region Connection
        private void btnSetupDBConnection_Click(object sender, EventArgs e)
        {
            SmartFrame.App.Forms.PropertyEditor propertyEditor = new SmartFrame.App.Forms.PropertyEditor();
            propertyEditor.SetPropertyObject(settings.SQLExportTabSettings.DBConnectionSettings);
                propertyEditor.ShowDialog(this);
        }
            
        private void btnTestDBConnection_Click(object sender, EventArgs e)
        {
            bool res = OpenConnection(true);
            lblStatusIcon.Image = res ? Properties.Resources.LedGreen : Properties.Resources.LedRed;
            CloseConnection();
        }

        private bool OpenConnection(bool showError)
        {
            if (string.IsNullOrWhiteSpace(settings.SQLExportTabSettings.DBConnectionSettings.DataBase))
                return false;

            if (showError)
            {
                if (!DBExists(settings.SQLExportTabSettings.DBConnectionSettings))
                    CreateDB(settings.SQLExportTabSettings.DBConnectionSettings);
                else
                    UpdateDB(settings.SQLExportTabSettings.DBConnectionSettings);
            }

            if (con == null)
                con = new System.Data.SqlClient.SqlConnection();

            try
            {
                con.ConnectionString = getConnectionString(settings.SQLExportTabSettings.DBConnectionSettings);
                con.Open();
                return IsOpen;
            }
            catch (Exception ex)
            {
                if (showError)
                    SmartFrame.App.Manager.ErrorManager.Error("Exception: " + ex.Message);
                return false;
            }
        }

        private bool IsOpen
        {
            get { return ((con == null) ? 0 : con.State) == System.Data.ConnectionState.Open; }
        }

        private void CloseConnection()
        {
            if (IsOpen)
                con?.Close();
        }

        private string getConnectionString(DBConnectionSettings DBSettings, bool withoutCatalog = false)
        {
            try
            {
                SqlConnectionStringBuilder conSetel = new SqlConnectionStringBuilder();
                conSetel.DataSource = DBSettings.DataSource;

                if (DBSettings.UserName != string.Empty)
                {
                    conSetel.Password = DBSettings.Password;
                    conSetel.UserID = DBSettings.UserName;
                    conSetel.IntegratedSecurity = false;
                }
                else
                {
                    conSetel.IntegratedSecurity = true;
                }

                conSetel.InitialCatalog = (withoutCatalog) ? string.Empty : DBSettings.DataBase;

                return conSetel.ConnectionString;
            }
            catch { }
            return null;
        }
        #endregion

        #region Update/Create DB
        private string getColumnDefinition(string name, ColumnAttribute ca)
        {
            return string.Format(" {0} {1} {2} {3} {4}", name, ca.DbType, (ca.CanBeNull) ? "NULL" : "NOT NULL",
                        (ca.IsDbGenerated) ? "IDENTITY(1,1)" : "",
                        (ca.IsPrimaryKey) ? "PRIMARY KEY" : "");
        }

        private bool DBExists(DBConnectionSettings DBSettings)
        {
            try
            {
                using (SqlConnection this_con = new SqlConnection(getConnectionString(DBSettings, true)))
                {
                    using (SqlCommand this_cmd = new SqlCommand("SELECT database_id FROM sys.databases WHERE Name = @name", this_con))
                    {
                        this_cmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = (object)DBSettings.DataBase ?? DBNull.Value;
                        this_con.Open();
                        object result = this_cmd.ExecuteScalar();

                        int dbID = 0;
                        if (result != null)
                        {
                            int.TryParse(result.ToString(), out dbID);
                        }
                        this_con.Close();
                        return dbID > 0;
                    }
                }
            }
            catch { }
            return false;
        }

        private void CreateDB(DBConnectionSettings DBSettings)
        {
            if (string.IsNullOrWhiteSpace(DBSettings?.DataBase))
                return;

            try
            {
                using (SqlConnection this_con = new SqlConnection(getConnectionString(DBSettings, true)))
                {
                    this_con.Open();
                    var this_cmd = this_con.CreateCommand();
                    this_cmd.CommandText = string.Format("CREATE DATABASE [{0}]", DBSettings.DataBase.Replace("]", "]]"));
                    this_cmd.ExecuteNonQuery();
                    this_con.Close();
                }
                UpdateDB(DBSettings);
            }
            catch { }
        }

        private void UpdateDB(DBConnectionSettings DBSettings)
        {
            try
            {
                if (OpenConnection(false))
                {
                    List<Type> this_oTypes = new List<Type>();
                    this_oTypes.Add(typeof(PC));
                    this_oTypes.Add(typeof(Frame));
                    this_oTypes.Add(typeof(Message));

                    foreach (Type t in this_oTypes)
                    {
                        if (!TableExists(t))
                            CreateTable(t);
                        else
                            UpdateTable(t);
                    }
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        private bool TableExists(Type t)
        {
            if (!IsOpen)
                return false;

            try
            {
                var attrs = t.GetCustomAttributes(typeof(TableAttribute), true);
                if (attrs.Length < 1 || !(attrs[0] is TableAttribute))
                    return false;

                var this_params = attrs[0] as TableAttribute;

                using (SqlCommand this_cmd = new SqlCommand(
@"IF EXISTS(
                                          SELECT 1 FROM INFORMATION_SCHEMA.TABLES 
                                          WHERE TABLE_NAME = @table) 
                                          SELECT 1 ELSE SELECT 0", con))
                {
                    this_cmd.Parameters.Add("@table", System.Data.SqlDbType.NVarChar).Value = this_params.Name;
                    return 1 == Convert.ToInt32(this_cmd.ExecuteScalar());
                }
            }
            catch
            {
            }
            return false;
        }

        private void CreateTable(Type t)
        {
            if (!IsOpen)
                return;

            try
            {
                var attrs = t.GetCustomAttributes(typeof(TableAttribute), true);
                if (attrs.Length < 1 || !(attrs[0] is TableAttribute))
                    return;

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("CREATE TABLE {0} (", (attrs[0] as TableAttribute).Name);

                foreach (PropertyInfo pi in t.GetProperties())
                {
                    var attrsP = pi.GetCustomAttributes(typeof(ColumnAttribute), true);
                    if (attrsP.Length < 1)
                        continue;

                    var this_attrs = attrsP[0];
                    if (this_attrs == null)
                        continue;

                    var c = this_attrs as ColumnAttribute;
                    if (c != null)
                        sb.AppendFormat("{0},", getColumnDefinition(pi.Name, c));
                }

                foreach (PropertyInfo pi in t.GetProperties())
                {
                    var attrsP = pi.GetCustomAttributes(typeof(AssociationAttribute), true);
                    if (attrsP.Length < 1)
                        continue;

                    var a = attrsP[0] as AssociationAttribute;
                    if (a != null)
                    {
                        var this_attrs = pi.PropertyType.GetCustomAttributes(typeof(TableAttribute), true);
                        if (this_attrs.Length >= 1 && this_attrs[0] is TableAttribute)
                            sb.AppendFormat("FOREIGN KEY ({0}) REFERENCES {1}({2}),", a.Name, (this_attrs[0] as TableAttribute).Name, a.ThisKey);
                    }
                }

                sb.AppendLine(")");

                using (SqlCommand this_cmd = new SqlCommand(sb.ToString(), con))
                    this_cmd.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        private void UpdateTable(Type t)
        {
            if (!IsOpen)
                return;

            try
            {
                var attrs = t.GetCustomAttributes(typeof(TableAttribute), true);
                if (attrs.Length < 1 || !(attrs[0] is TableAttribute))
                    return;

                string tableName = (attrs[0] as TableAttribute).Name;
                foreach (PropertyInfo pi in t.GetProperties())
                {
                    var attrsP = pi.GetCustomAttributes(typeof(ColumnAttribute), true);
                    if (attrsP.Length < 1)
                        continue;

                    var this_attrs = attrsP[0];
                    if (this_attrs == null)
                        continue;

                    var c = this_attrs as ColumnAttribute;
                    if (c != null && !ColumnExists(tableName, pi.Name))
                    {
                        using (SqlCommand this_cmd = new SqlCommand(string.Format("ALTER TABLE {0} ADD {1}", tableName, getColumnDefinition(pi.Name, c)), con))
                            this_cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
            }
        }


        private bool ColumnExists(string table, string column)
        {
            if (!IsOpen)
                return false;

            try
            {
                using (SqlCommand this_cmd = new SqlCommand(
@"IF EXISTS(
                                          SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
                                          WHERE TABLE_NAME = @table AND COLUMN_NAME = @column) 
                                          SELECT 1 ELSE SELECT 0", con))
                {
                    this_cmd.Parameters.Add("@table", System.Data.SqlDbType.NVarChar).Value = table;
                    this_cmd.Parameters.Add("@column", System.Data.SqlDbType.NVarChar).Value = column;
                    return 1 == Convert.ToInt32(this_cmd.ExecuteScalar());
                }
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region Insert new Data
        private void chkSQLExportActive_CheckedChanged(object sender, EventArgs e)
        {
            settings.SQLExportTabSettings.SQLExportActive = chkSQLExportActive.Checked;
            if (settings.SQLExportTabSettings.SQLExportActive)
            {
                frameCount = 0;
                messageCount = 0;
            }
        }

        internal void HandleNewData(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.DataToDisplay dataToDisplay)
        {
            if (!settings.SQLExportTabSettings.SQLExportActive)
                return;

            if (!OpenConnection(false))
                return;

            InsertNewData(dataToDisplay);

            CloseConnection();
        }

        private bool InsertNewData(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.DataToDisplay dataToDisplay)
        {
            try
            {
                using (DataContext ctx = new DataContext(con))
                {
                    if (dataToDisplay.NrClasses == 0 ||
                        dataToDisplay.NrLanes == 0 ||
                        dataToDisplay.NrMeasLines == 0)
                        return false;

                    if (!GetThisPC(ctx))
                        return false;

                    Table<Frame> frames = ctx.GetTable<Frame>();
                    Frame frame = new Frame() { PC = thisPC, UMRRID = (byte)dataToDisplay.SensorKey, BusID = (byte)dataToDisplay.BusID };
                    frame.SetDateTime(dataToDisplay.Seconds, dataToDisplay.MicroSeconds);
                    frames.InsertOnSubmit(frame);

                    Table<Message> messages = ctx.GetTable<Message>();
                    var sensorObjInfo = (this.ParentForm as TMStatisticViewerForm)?.getMappingOfSensor(dataToDisplay.SensorKey);
                    int nrMessages = 0;

                    for (byte mline = 0; mline < dataToDisplay.NrMeasLines; mline++)
                    {
                        for (byte lane = 0; lane < dataToDisplay.NrLanes; lane++)
                        {
                            for (byte cl = 0; cl < dataToDisplay.NrClasses; cl++)
                            {
                                if (dataToDisplay.HasValidData(cl, mline, lane))
                                {
                                    int x = lane;
                                    int y = mline;
                                    settings.adjustLaneMLine(dataToDisplay.SensorKey, dataToDisplay.BusID, ref x, ref y);
                                    Message message = new Message()
                                    {
                                        Frame = frame,
                                        MeasLine = Convert.ToByte(mline),
                                        Lane = (x >= 0) ? Convert.ToByte(x) : dataToDisplay.LanesOfZones.ContainsKey(y) ?
                                            Convert.ToByte(dataToDisplay.LanesOfZones[y]) : (byte)255,
                                        Class = Convert.ToByte(cl),
                                        MeasZone = Convert.ToByte(y),
                                        ZoneName = SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SuffixFromKey(y),
                                        SensorClass = Convert.ToByte(sensorObjInfo.EmbeddedClass(cl)),
                                        HeadWay = Convert.ToSingle(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.Headway)] ?? 0),
                                        Speed85Perc = Convert.ToSingle(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.Speed85Percentile)] ?? 0),
                                        SpeedAvg = Convert.ToSingle(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.AvgSpeed)] ?? 0),
                                        Gap = Convert.ToSingle(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.Gap)] ?? 0),
                                        Volume = Convert.ToInt32(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.Volume)] ?? 0),
                                        Occupancy = Convert.ToSingle(((object[,,,])dataToDisplay.StatisticsData)[cl, lane, mline, Convert.ToInt32(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.StatisticItems.Occupancy)] ?? 0)
                                    };

                                    messages.InsertOnSubmit(message);
                                    nrMessages++;
                                }
                            }
                        }
                    }
                    ctx.SubmitChanges();

                    frameCount++;
                    messageCount += nrMessages;
                    return true;
                }
            }
            catch (Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Warning("Exception: " + ex.Message);
            }
            return false;
        }

        private bool GetThisPC(DataContext db)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            Table<PC> tablePC = db.GetTable<PC>();
            var adapter = NetworkInterface.GetAllNetworkInterfaces()[0];
            var macAddress = adapter.GetPhysicalAddress().ToString();
            var pcs = tablePC.Where(a => a.MacAddress == macAddress);
            if (pcs == null || pcs.Count() == 0)
            {
                thisPC = new PC() { MacAddress = macAddress };
                tablePC.InsertOnSubmit(thisPC);
            }
            else
            {
                thisPC = pcs.First();
            }
            return true;
        }
        #endregion

        #region Update UI
        internal void UpdateUI()
        {
            lblSQLExportStatus.Text = string.Format(Properties.Resources.lblSQLExportStatusText, frameCount, messageCount);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLExportControl));
            this.grpConnection = new GroupBox();
            this.lblStatusIcon = new Label();
            this.btnTestDBConnection = new Button();
            this.btnSetupDBConnection = new Button();
            this.grpEnableSQLExport = new GroupBox();
            this.chkSQLExportActive = new CheckBox();
            this.lblSQLExportStatus = new Label();
            this.grpConnection.SuspendLayout();
            this.grpEnableSQLExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpConnection
            // 
            this.grpConnection.Controls.Add(this.lblStatusIcon);
            this.grpConnection.Controls.Add(this.btnTestDBConnection);
            this.grpConnection.Controls.Add(this.btnSetupDBConnection);
            this.grpConnection.Location = new Point(59, 3);
            this.grpConnection.Name = "grpConnection";
            this.grpConnection.Size = new Size(200, 45);
            this.grpConnection.TabIndex = 1;
            this.grpConnection.TabStop = false;
            this.grpConnection.Text = "Database Connection";
            // 
            // lblStatusIcon
            // 
            this.lblStatusIcon.Image = ((Image)(resources.GetObject("lblStatusIcon.Image")));
            this.lblStatusIcon.Location = new Point(169, 18);
            this.lblStatusIcon.Name = "lblStatusIcon";
            this.lblStatusIcon.Size = new Size(25, 23);
            this.lblStatusIcon.TabIndex = 7;
            // 
            // btnTestDBConnection
            // 
            this.btnTestDBConnection.Location = new Point(88, 18);
            this.btnTestDBConnection.Name = "btnTestDBConnection";
            this.btnTestDBConnection.Size = new Size(75, 21);
            this.btnTestDBConnection.TabIndex = 1;
            this.btnTestDBConnection.Text = "Test";
            this.btnTestDBConnection.UseVisualStyleBackColor = true;
            this.btnTestDBConnection.Click += new EventHandler(this.btnTestDBConnection_Click);
            // 
            // btnSetupDBConnection
            // 
            this.btnSetupDBConnection.Location = new Point(6, 18);
            this.btnSetupDBConnection.Name = "btnSetupDBConnection";
            this.btnSetupDBConnection.Size = new Size(75, 21);
            this.btnSetupDBConnection.TabIndex = 0;
            this.btnSetupDBConnection.Text = "Setup...";
            this.btnSetupDBConnection.UseVisualStyleBackColor = true;
            this.btnSetupDBConnection.Click += new EventHandler(this.btnSetupDBConnection_Click);
            // 
            // grpEnableSQLExport
            // 
            this.grpEnableSQLExport.Controls.Add(this.lblSQLExportStatus);
            this.grpEnableSQLExport.Controls.Add(this.chkSQLExportActive);
            this.grpEnableSQLExport.Location = new Point(4, 58);
            this.grpEnableSQLExport.Name = "grpEnableSQLExport";
            this.grpEnableSQLExport.Size = new Size(200, 100);
            this.grpEnableSQLExport.TabIndex = 2;
            this.grpEnableSQLExport.TabStop = false;
            this.grpEnableSQLExport.Text = "Enable SQL Export";
            // 
            // chkSQLExportActive
            // 
            this.chkSQLExportActive.AutoSize = true;
            this.chkSQLExportActive.Location = new Point(6, 19);
            this.chkSQLExportActive.Name = "chkSQLExportActive";
            this.chkSQLExportActive.Size = new Size(56, 17);
            this.chkSQLExportActive.TabIndex = 0;
            this.chkSQLExportActive.Text = "Active";
            this.chkSQLExportActive.UseVisualStyleBackColor = true;
            this.chkSQLExportActive.CheckedChanged += new EventHandler(this.chkSQLExportActive_CheckedChanged);
            // 
            // lblSQLExportStatus
            // 
            this.lblSQLExportStatus.AutoSize = true;
            this.lblSQLExportStatus.Location = new Point(6, 39);
            this.lblSQLExportStatus.Name = "lblSQLExportStatus";
            this.lblSQLExportStatus.Size = new Size(100, 39);
            this.lblSQLExportStatus.TabIndex = 1;
            this.lblSQLExportStatus.Text = "INSERT Status: \r\n20343 Frames \r\n3392292 Messages";
            // 
            // SQLExportControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.grpEnableSQLExport);
            this.Controls.Add(this.grpConnection);
            this.Name = "SQLExportControl";
            this.Size = new Size(381, 214);
            this.Load += new EventHandler(this.SQLExportControl_Load);
            this.Controls.SetChildIndex(this.grpConnection, 0);
            this.Controls.SetChildIndex(this.grpEnableSQLExport, 0);
            this.grpConnection.ResumeLayout(false);
            this.grpEnableSQLExport.ResumeLayout(false);
            this.grpEnableSQLExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
