/*
 * Serializable record of one static mapping: a name, an active flag, a target address, client ID
 * and port, and a per-stream on/off table. All of these live in the base class value store, and
 * the getters supply defaults when nothing is stored.
 */
using System;
using System.Runtime.Serialization;
using System.Net;
using System.ComponentModel;

using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class StaticIPMap : BaseSettingsSerializable
    {
        [Browsable(false)]
        public string Name
        {
            // The name is empty until it is set.
            get { return GetValue<string>(string.Empty); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool MapActive
        {
            get { return GetValue(default(bool)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public IPAddress TargetIPAddress
        {
            // When no value is stored, the default comes from HMIConverter.getIPAddress applied to
            // a fixed string.
            get { return GetValue<IPAddress>(() => { return HMIConverter.getIPAddress("192.168.11.1"); } ); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt32 TargetClientID
        {
            // The client ID and the port below fall back to the fixed values 0x01000001 and 60001.
            get { return GetValue<UInt32>(() => { return 0x01000001; }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt16 TargetPort
        {
            get { return GetValue<UInt16>(() => { return 60001; }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public ObservableDictionary<int, bool> ActiveStreams
        {
            // When no value is stored, the default is a new table from DefActiveMapStreams.
            get { return GetValue<ObservableDictionary<int, bool>>(() => { return DefActiveMapStreams; }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Builds a new dictionary on every access, so no two instances share one table: eleven
        /// streams, keys 0 through 10, all off.
        /// </summary>
        static private ObservableDictionary<int, bool> DefActiveMapStreams
        {
            get
            {
                return new ObservableDictionary<int, bool>()
                {
                    { 0, false },
                    { 1, false },
                    { 2, false },
                    { 3, false },
                    { 4, false },
                    { 5, false },
                    { 6, false },
                    { 7, false },
                    { 8, false },
                    { 9, false },
                    {10, false }
                };
            }
        }

        #region Constructors

        public StaticIPMap() : base() { }
        public StaticIPMap(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors
    }
}
