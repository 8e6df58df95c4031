/*
 * Declares a nested DataToDisplay that derives from the namespace-level DataToDisplay and adds
 * nothing.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    public partial class ConfigureStatisticsDisplaysControl
    {
        #region DataToDisplay
        /// <summary>
        /// The base needs its full namespace name, because inside this class the bare name
        /// DataToDisplay means this nested class.
        /// </summary>
        public class DataToDisplay : SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.DataToDisplay
        {
            public DataToDisplay()
                : base()
            {
            }
        }
        #endregion
    }
}
