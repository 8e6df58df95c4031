/*
 * Keeps the network values for a server connection, namely subnet mask, gateway, target address
 * and port, whether the devices act as server, and whether values are saved after sending, in the
 * settings store of its serializable base class. Each getter supplies its own fallback when
 * nothing is stored. CompareSettings checks these six values and sets HasEqualServerSettings to
 * false on a mismatch.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class TMIBServerSettings
        : SmartFrame.App.Settings.BaseSettingsSerializable, ICompareSettings<TMIBServerSettings, CompareTISFResult>
    {
        #region custom Properties

        [System.ComponentModel.Browsable(false)]
        public IPAddress SubnetMask
        {
            // The fallback is a lambda, so the shared TMIBSettings default is read only when it is
            // needed.
            get { return GetValue(() => SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings.DefSubnetMask); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public IPAddress Gateway
        {
            get { return GetValue(() => SmartFrame.Modules.View.TMConfigurator.Settings.TMIBSettings.DefGateway); }
            set { SetValue(value); }
        }

        [Obsolete("Use TISF.Topology.MoxaConnectionSettings.IPAddress")]
        [System.ComponentModel.Browsable(false)]
        public NetworkAddress TargetIPAddress
        {
            // The stored entry may be a NetworkAddress object or a string, and both are accepted;
            // otherwise the same key is read as an IPAddress with a fixed fallback and converted
            // to a NetworkAddress through its text form.
            get
            {
                var obj = this.get("TargetIPAddress", null);
                if (obj is NetworkAddress)
                    return obj as NetworkAddress;
                else if (obj is string)
                    return new NetworkAddress(obj as string);
                else
                    //default value for legacy models, new model have 192.168.11.1 at this point
                    return new NetworkAddress(this.get<System.Net.IPAddress>("TargetIPAddress", () => HMIConverter.getIPAddress("192.168.11.1")).ToString());
            }
            // Stores only the text form, so later reads go through the string branch and return a
            // new NetworkAddress each time.
            set { SetValue(value.ToString()); }
        }

        [Obsolete("Master.settings.TISF.Topology.MoxaConnectionSettings.Port")]
        [System.ComponentModel.Browsable(false)]
        public UInt32 TargetPort
        {
            get { return GetValue(() => (UInt32)55555); }
            set { SetValue(value); }
        }

        [Obsolete("Master.settings.TISF.Topology.MoxaConnectionSettings.IPAddress")]
        [System.ComponentModel.Browsable(false)]
        public bool DevicesAreServer
        {
            get { return GetValue(() => false); }
            set { SetValue(value); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool SaveValuesAfterSending
        {
            get { return GetValue(() => true); }
            set { SetValue(value); }
        }

        #endregion custom Properties
        #region Constructors
        public TMIBServerSettings() : base()
        { }

        public TMIBServerSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion Constructors
        #region Overrides
        private string IPAddressUInt32ToString(UInt32 ipAddress)
        {
            return new System.Net.IPAddress(BitConverter.ToUInt32(BitConverter.GetBytes(ipAddress).Reverse().ToArray(), 0)).ToString();
        }

        private UInt32 IPAddressStringToUInt32(String value)
        {
            return BitConverter.ToUInt32(HMIConverter.getIPAddress(value).GetAddressBytes().Reverse().ToArray(), 0);
        }

        #endregion Overrides

        #region ICompare Settings Members

        public CompareTISFResult CompareSettings(TMIBServerSettings other)
        {
            // A null other gives null; for the same reference, the fresh result is returned
            // without any flag being changed.
            if (other == null)
                return null;

            CompareTISFResult returnValue = new CompareTISFResult();

            if (this == other)
                return returnValue;

            // Addresses and the port are compared with Equals on their values, and TargetIPAddress
            // builds new objects on every read, so equality here depends on NetworkAddress.Equals
            // rather than on reference identity.
            if (!(this.SubnetMask.Equals(other.SubnetMask) &&
                 this.Gateway.Equals(other.Gateway) &&
                 this.TargetIPAddress.Equals(other.TargetIPAddress) &&
                 this.TargetPort.Equals(other.TargetPort) &&
                 this.DevicesAreServer == other.DevicesAreServer &&
                 this.SaveValuesAfterSending == other.SaveValuesAfterSending))
            {
                returnValue.HasEqualServerSettings = false;
            }

            return returnValue;
        }

        #endregion ICompare Settings Members
    }
}
