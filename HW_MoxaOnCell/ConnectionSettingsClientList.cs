/*
 * Carries the MoxaOnCell connection settings plus a serializable list of client entries, and
 * converts operating modes between the application-wide HW mode enum and the MoxaOnCell settings
 * enum. Both constructors only pass through to the base settings class, so the client list starts
 * empty either way. The two translateMode overloads mirror each other, so callers can convert a
 * mode in one direction and back again.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    /// <summary>
    /// provides a extended list for serialization 
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public class ConnectionSettingsClientList : MoxaOnCellConnectionSettings
    {
        /// <summary>
        /// used for serialization
        /// </summary>
        [DataMember]
        public List<MoxaAsServerSettings> Clients = new List<MoxaAsServerSettings>();

        /// <summary>
        /// default constructor
        /// </summary>
        public ConnectionSettingsClientList() : base()
        {

        }

        /// <summary>
        /// constructor for connection settings
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="mode"></param>
        public ConnectionSettingsClientList(int offset, NetworkAddress address, uint port, MoxaOnCellConnectionSettings.Modes mode) : base(offset, address, port, mode)
        {

        }

        /// <summary>
        /// Convert Moduleconnection.<see cref="Modes"/> to Moxa_zcol_connection.<see cref="MoxaOnCellConnectionSettings.Modes"/>
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static MoxaOnCellConnectionSettings.Modes translateMode(App.Settings.Module.HW.Modes mode)
        {
            // Each of the five named modes maps to its counterpart, for example TMIBv2Mode becomes
            // TMIBv2; the compiler picks this overload by the argument's enum type.
            switch (mode)
            {
                case App.Settings.Module.HW.Modes.Normal:
                    return MoxaOnCellConnectionSettings.Modes.NORMAL;
                case App.Settings.Module.HW.Modes.TMIBMode:
                    return MoxaOnCellConnectionSettings.Modes.TMIB;
                case App.Settings.Module.HW.Modes.UMRRMode:
                    return MoxaOnCellConnectionSettings.Modes.UMRR;
                case App.Settings.Module.HW.Modes.TMIBv2Mode:
                    return MoxaOnCellConnectionSettings.Modes.TMIBv2;
                case App.Settings.Module.HW.Modes.UDPMode:
                    return MoxaOnCellConnectionSettings.Modes.UDP;
                // Any value not listed, such as an undefined number cast to the enum, falls back
                // to NORMAL instead of throwing, so the result is always one of the five modes.
                default:
                    return MoxaOnCellConnectionSettings.Modes.NORMAL;
            }
        }

        /// <summary>
        /// Convert Moxa_zcol_connection.<see cref="MoxaOnCellConnectionSettings.Modes"/> to Moduleconnection.<see cref="Modes"/>
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static App.Settings.Module.HW.Modes translateMode(MoxaOnCellConnectionSettings.Modes mode)
        {
            // Inverse of the other overload: the five cases round-trip, so NORMAL converted to
            // Normal and back gives NORMAL again.
            switch (mode)
            {
                case MoxaOnCellConnectionSettings.Modes.NORMAL:
                    return App.Settings.Module.HW.Modes.Normal;
                case MoxaOnCellConnectionSettings.Modes.TMIB:
                    return App.Settings.Module.HW.Modes.TMIBMode;
                case MoxaOnCellConnectionSettings.Modes.UMRR:
                    return App.Settings.Module.HW.Modes.UMRRMode;
                case MoxaOnCellConnectionSettings.Modes.TMIBv2:
                    return App.Settings.Module.HW.Modes.TMIBv2Mode;
                case MoxaOnCellConnectionSettings.Modes.UDP:
                    return App.Settings.Module.HW.Modes.UDPMode;
                // Unlisted values collapse to Normal, so a round trip is lossless only for the
                // five named modes.
                default:
                    return App.Settings.Module.HW.Modes.Normal;
            }
        }
    }
}
