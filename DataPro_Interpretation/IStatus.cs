namespace SmartFrame.Modules.DataPro.Interpretation
{
    using SmartFrame.App.Settings;
    using SmartFrame.Basic.CANSpec;
    using static SmartFrame.Basic.SMSInterfaceUtils;

    using System;

    /// <summary>
    ///   Interface for retrieving the status to context combination of a result data slot or a result value.
    /// </summary>
    public interface IStatus
    {
        /// <summary>
        ///   Gets the device information.
        /// </summary>
        /// <value> Device information. </value>
        IDeviceSWInfo DeviceInfo { get; }

        /// <summary>
        ///   Gets the interpretation type.
        /// </summary>
        /// <value> The interpretation type. </value>
        InterpretationTypes InterpretationType { get; }

        /// <summary>
        ///   Gets the type of the request.
        /// </summary>
        /// <value> The type of the request. </value>
        Type RequestType { get; }

        /// <summary>
        ///   Gets the interface id.
        /// </summary>
        /// <value> The interface id. </value>
        InterfaceID InterfaceID { get; }

        /// <summary>
        ///   Gets the defined for version.
        /// </summary>
        /// <value> The defined for version. </value>
        int DefinedForVersion { get; }
    }
}
