/*
 * Declares the SensorInfoRectItems enumeration and nothing else.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.Windows.Forms;
using SmartFrame.Basic;
using DalraVio.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    /// <summary>
    /// Four members numbered 0 to 3 in declaration order; a default value is SensorNumber.
    /// </summary>
    public enum SensorInfoRectItems
    {
        SensorNumber, SerialNumber, FirmwareVersion, NextUpdate
    }
}
