using System.IO.Ports;

namespace SmartFrame.Modules.HW.Helper.RS232
{
    /// <summary>
    /// Line settings an RS232 instrument opens its port with.
    /// </summary>
    public class SerialPortSettings
    {
        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.None;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Handshake Handshake { get; set; } = Handshake.None;
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }

        /// <summary>
        /// Timeouts in ms.
        /// </summary>
        public int ReadTimeOutValue { get; set; } = SerialPort.InfiniteTimeout;
        public int WriteTimeOutValue { get; set; } = SerialPort.InfiniteTimeout;
    }
}
