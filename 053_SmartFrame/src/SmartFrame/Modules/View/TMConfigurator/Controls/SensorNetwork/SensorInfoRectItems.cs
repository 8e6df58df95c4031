using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Module.View.CarConfiguration;
using SmartFrame.Generics.SmartComponents;
using SmartFrame.Generics.SmartControls;
using SmartFrame.Modules.Output.Data;
using SmartFrame.Modules.BaseControls.SensorAreaControl;
using SmartFrame.Modules.BaseControls.SensorAreaControl.Common;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Controls.CustomControls;
using SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork.Properties;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Properties;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrameTrafficPlugin;
using System.Windows.Forms;
using SmartFrame.Basic;
using DalraVio.Properties;
using SmartFrame.App.Settings.Module.View.CarSetup;
using SmartFrame.Gen2.ComponentSettings.Settings.TargetGeneration;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    /// <summary>
    /// Items shown in a sensor's info rectangle: sensor number, serial number, firmware version and
    /// next update.
    /// </summary>
    public enum SensorInfoRectItems
    {
        SensorNumber, SerialNumber, FirmwareVersion, NextUpdate
    }
}
