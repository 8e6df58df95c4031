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
