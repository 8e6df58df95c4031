/*
 * Generic protocol adapter contract. RXType items sit in a RingBuffer, and TXType items go to the
 * hardware through the settable SendToHardware delegate. FrameworkType data is passed in by
 * SendFrameworkData and goes out through the ReceiveFrameworkData delegate. IProtocolBody
 * describes a message with its protocol type, payload and CRC fields.
 */
using System.Collections.Generic;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO
{
    #region interfaces
    public interface IProtocolAdapter<RXType, TXType, FrameworkType> : System.IDisposable
    {
        #region status information
        /// <summary>
        /// The error and valid counters and the ratios are all unsigned ints, so none of them can
        /// go negative.
        /// </summary>
        uint RXErrorMessages { get; }
        uint RXValidMessages { get; }
        uint RXErrorRatio { get; }
        uint TXErrorMessages { get; }
        uint TXValidMessages { get; }
        uint TXErrorRatio { get; }
        #endregion

        #region provide data from SmartFrame Hardware to SmartFrame Framework
        int BytesNeededForSync { get; }
        RingBuffer<RXType> RXBuffer { get; set; }
        #endregion

        #region sync
        bool sync();
        #endregion

        #region handle RX and TX chanel
        #region TX
        int TXBufferCount { get; }
        int TXBufferSize { get; }
        /// <summary>
        /// The send and receive paths are delegate properties, so the owner assigns them instead of
        /// the adapter implementing them.
        /// </summary>
        SendDataDelegate<TXType> SendToHardware { get; set; }
        #endregion

        #region RX               
        void SendFrameworkData(FrameworkType data);
        ReceiveDataDelegate<FrameworkType> ReceiveFrameworkData { get; set; }

        #endregion
        #endregion

        #region basic handling
        void startOperating();
        void stopOperating();
        void reset();
        void clearTXBuffer();
        #endregion
    }



    public interface IProtocolBody : IConvertToByteList
    {
        ApplicationProtocolType ApplicationProtocolType { get; set; }
        List<byte> Payload { get; set; }
        #region CRC handling

        /// <summary>
        /// ReceivedCRC can be set, while CRC is get-only. AreCRCsEqual exposes the comparison of
        /// the two as a bool.
        /// </summary>
        ushort ReceivedCRC { get; set; }
        ushort CRC { get; }
        bool AreCRCsEqual { get; }

        #endregion
    }
    #endregion
}
