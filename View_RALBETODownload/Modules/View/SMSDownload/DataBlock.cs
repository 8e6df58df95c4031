/*
 * Holds one block's start address, byte count and status text; each setter stores its value, then
 * raises a change notification naming that property.
 */
using SmartFrame.Basic;
namespace SmartFrame.Modules.View.SMSDownload
{
    internal class DataBlock : INotifyPropertyChangedImpl
    {
        public uint StartAddress
        {
            get => startAddress;
            set
            {
                // Stored before notifying, so listeners reading the property get the new value;
                // setters notify even when the value is unchanged.
                startAddress = value;
                NotifyPropertyChanged(nameof(StartAddress));
            }
        }
        private uint startAddress;

        public int NumberOfBytes
        {
            get => numberOfBytes;
            set
            {
                numberOfBytes = value; 
                NotifyPropertyChanged(nameof (NumberOfBytes));
            }
        }
        private int numberOfBytes;

        public string Status
        {
            get => status;
            set
            {
                status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string status = string.Empty;
    }
}
