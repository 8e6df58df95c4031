using System;
using System.ComponentModel;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    /// <summary>
    /// SQL Server connection of the SQL export. Without a user name Windows authentication is
    /// used; without a database name nothing is exported.
    /// </summary>
    [Serializable]
    public class DBConnectionSettings
    {
        [Category("Connection"), DisplayName("Data Source"), Description("SQL Server instance, e.g. localhost\\SQLEXPRESS.")]
        public string DataSource { get; set; } = "localhost";

        [Category("Connection"), DisplayName("Database"), Description("Database the statistics are written to; it is created when missing.")]
        public string DataBase { get; set; } = string.Empty;

        [Category("Login"), DisplayName("User Name"), Description("Leave empty for Windows authentication.")]
        public string UserName { get; set; } = string.Empty;

        [Category("Login"), PasswordPropertyText(true)]
        public string Password { get; set; } = string.Empty;
    }
}
