using System;

namespace SmartFrame.App.Settings.Module
{
    /// <summary>
    /// Describes one data pin of a module. ID is drawn at random when the pin is created and
    /// stays with the pin in the desktop; ModuleConnection refers to pins by it.
    /// </summary>
    [Serializable]
    public class DataInterfaceInfo
    {
        public enum InterfaceType
        {
            Input,
            Output,
            RS485Master,
            RS485MasterForSlaveInput,
            FastTCPTimer,
            // Kinds of data a pin carries (HW_HiLBox).
            CAN,
            UMRR_Data,
            // Aperiodic data from the internal generic interface (DataPro_DataSync).
            Generic,
            // Names other versions of this enum use.
            StandardIn = Input,
            StandardOut = Output,
            Source = Output,
            CANIn = Input,
            CANOut = Output,
            DataOutInterface = Output,
            canData = Input,
            data = Output,
            Data = Output,
            Destination = Input,
            output = Output,
            O = Output,
            DataPro = Input,
            UMRR = UMRR_Data,
            IFero = UMRR_Data,
            DATASINK = Input,
            DATASOURCE = Output,
            // Names the views of interpreted data use.
            SensorData = Input,
            Interpretation = Input,
            InPut = Input,
            Inbound = Input,
            CommandOutput = Output,
            Outbound = Output,
            // Names parts 005, 006, 030 and 054 use.
            Sink = Input,
            Receive = Input,
            Send = Output,
            SFDataControlCSVExport = Input,
            CANData = CAN,
            // Names DataPro_UMRR uses (part 036): its inputs and its outputs.
            FileEvent = Input,
            RawData = Output,
            // Names View_SMSCommand uses.
            ReceiveData = Input,
            SendData = Output,
            // Names the sequence commander uses (part 025).
            Incomming = Input,
            Outgoing = Output,
            // Names the CAN sender uses (part 047) for its command input and output.
            tcp = Input,
            udp = Output,
            // Name the download view uses for a command input.
            COMMAND_INPUT = Input,
            // The command input of File_Video (part 033).
            Other = Input,
            // Names the CAN players and recorder use (parts 021, 026, 046).
            INPUT = Input,
            can = CAN,
            SlaveList = Input,
            MasterSlaveList = Output,
            // Names the StructExplorer and the osci use (parts 008, 011).
            AvailableConnection = Input,
            SINK = Input,
            // Names the target view uses (part 029): its data and command inputs, its command output.
            DataInput = Input,
            Event = Output,
            // Names the data recorder and 3D position views use (parts 034, 035): their interpreted
            // data input, then their command output.
            ClipComm = Input,
            BreakoutBox = Output,
            CAN_1 = Input,
            CAN_0 = Output,
        }

        private static readonly Random random = new Random();

        public InterfaceType Type { get; set; }

        public int ID { get; set; }

        public DataInterfaceInfo(InterfaceType type)
        {
            Type = type;
            lock (random)
            {
                ID = random.Next(1, int.MaxValue);
            }
        }
    }
}
