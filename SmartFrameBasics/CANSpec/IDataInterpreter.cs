/*
 * Declares an interpreter that takes SFDataItem input through Interprete and exposes its channel
 * masks, device mapping and CAN spec hash as read-only properties. It offers the
 * NewInterpretedData event for interpreted channels and maps a CAN identifier to a device ID.
 */
using System;
using System.Collections.Generic;


namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for general interpretation of inteface specific data. 
    /// </summary>
    public interface IDataInterpreter
    {
        IReadOnlyCollection<ChannelMask> Channels { get; }

        ICANSpecDeviceMapping DeviceMapping { get; }

        IReadOnlyCollection<byte> CANSpecHash { get; }

        void Interprete(SFDataItem data);

        event EventHandler<IInterpretedChannel> NewInterpretedData;

        int DeviceIDFromCANIdent(uint canIdent);

        void AddChannel(ChannelMask channel);
    }
}
