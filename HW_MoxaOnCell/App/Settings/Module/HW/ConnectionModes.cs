/*
 * Lists the two TCP roles a connection can take; ResourceEnumConverter handles its type
 * conversion.
 */
using System.ComponentModel;
using SmartFrame.Modules.HW.MoxaOnCell.Properties;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.HW
{
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ConnectionModes
    {
        MoxaIsTCPClient, MoxaIsTCPServer
    }
}
