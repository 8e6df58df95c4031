using System;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using static SmartFrame.Basic.SMSInterfaceUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Basis class for identification of TMIB or sensor unit status information services
    /// </summary>
    public abstract class StatusIdBase : IStatus, IEquatable<StatusIdBase>
    {
        /// <summary>
        /// interface identifier of device
        /// </summary>
        public IDeviceSWInfo DeviceInfo { get; private set; }

        /// <summary>
        /// interpretation typer
        /// </summary>
        public InterpretationTypes InterpretationType { get; private set; }

        /// <summary>
        /// service request
        /// </summary>
        public Type RequestType { get; private set; }

        /// <summary>
        /// interface identifier of device
        /// </summary>
        public InterfaceID InterfaceID { get; private set; }
        /// <summary>
        /// firmware version for interface identifier
        /// </summary>
        public Int32 DefinedForVersion { get; private set; }

        /// <summary>
        /// Copy constructor that takes every identifying value from another IStatus.
        /// </summary>
        public StatusIdBase(IStatus other) : this(other.DeviceInfo, other.InterpretationType, other.RequestType, other.InterfaceID, other.DefinedForVersion)
        { }

        public StatusIdBase(IDeviceSWInfo deviceInfo, InterpretationTypes interType, Type requestType, InterfaceID ifcID, Int32 forVersion)
        {
            DeviceInfo = deviceInfo;
            InterpretationType = interType;
            RequestType = requestType;
            setInterface(ifcID, forVersion);
        }

        /// <summary>
        /// update to specialised default/alternative interfaceID for version
        /// </summary>
        /// <param name="ifcID">alternative interface ID</param>
        /// <param name="forVersion">defined firmware version</param>
        private void setInterface(InterfaceID ifcID, Int32 forVersion)
        {
            InterfaceID = ifcID;
            DefinedForVersion = forVersion;
        }
        /// <summary>
        /// check if other device tracking information is the same
        /// </summary>
        /// <param name="other">other algo to compare</param>
        public bool Equals(StatusIdBase other)
        {
            // Identity is only the device and the interpretation type; RequestType, InterfaceID
            // and version are ignored. A null other gives false, while a null DeviceInfo on this
            // instance throws.
            return other is null ? false : DeviceInfo.Equals(other.DeviceInfo) && InterpretationType.Equals(other.InterpretationType);
        }
    }

    /// <summary>
    /// Basis class for initiation of TMIB or sensor unit status information transfers
    /// </summary>
    public class StatusRequest : StatusIdBase, IEquatable<StatusRequest>
    {
        /// <summary>
        /// this mask states which interpterted information is requested.
        /// 0 is requested if received, 
        /// 2^64-1 is requested even it is expected to be interpreted.
        /// </summary>
        public ulong Mask { get; set; } = ulong.MaxValue;
        /// <summary>
        /// result interface to store requested and interpreted information.
        /// </summary>
        public IStatusResult Result { get; set; }

        /// <summary>
        /// full initialization
        /// </summary>
        /// <param name="deviceInfo">defines device to request respective interface status information</param>
        /// <param name="interType">defines expected interpretation type</param>
        /// <param name="requestType">defines access type</param>
        /// <param name="ifcID">Specialised interface id for version</param>
        /// <param name="fromVersion">firmware version since when the specific interface id is defined</param>
        /// <param name="mask">this mask states which interpterted information is requested.</param>
        public StatusRequest(IDeviceSWInfo deviceInfo, InterpretationTypes interType
            , Type requestType
            , InterfaceID ifcID, Int32 fromVersion, ulong mask = ulong.MaxValue) : base(deviceInfo, interType, requestType, ifcID, fromVersion)
        {
            // Example: the default ulong.MaxValue requests every field, and 0 requests none beyond
            // what is received anyway.
            Mask = mask;
        }

        /// <summary>
        /// check if other device tracking information is the same
        /// </summary>
        /// <param name="other">other algo to compare</param>
        public bool Equals(StatusRequest other) => base.Equals(other) && Equals(Result, other.Result);
    }
}
