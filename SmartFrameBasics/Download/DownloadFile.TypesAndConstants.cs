/*
 * Provides device-ID checks for each download device type and the DownloadBlock container for one
 * run of firmware bytes that starts at StartAddress. IsValidDeviceID picks a range check from the
 * device type, and each range helper passes its bounds to CalcUtil. DownloadBlock keeps its data
 * in two lists: ByteData holds single bytes and the obsolete Data holds eight-byte values. Callers
 * fill in the address, counts and encryption flags. Clone and ToString work on both lists.
 */
namespace SmartFrame.Basic.Download
{
    public static class DownloadDeviceTypeHelper
    {
        // validations for valid device IDs per device type
        public static bool IsValidDSPDeviceID(int deviceID)
        {
            // Inverted range check: DSP IDs are valid only outside 38 to 55, the range shared with
            // the other device types.
            return CalcUtil.IsNotInRange(deviceID, 38, 55);
        }

        public static bool IsValidTMIBDeviceID(int deviceID)
        {
            return CalcUtil.IsInRange(deviceID, 48, 51);
        }

        public static bool IsValidCoproDeviceID(int deviceID)
        {
            return CalcUtil.IsInRange(deviceID, 48, 55);
        }

        public static bool IsValidCameraDeviceID(int deviceID)
        {
            return CalcUtil.IsInRange(deviceID, 1, 16);
        }

        /// <summary>
        /// The ranges overlap, so a valid ID does not identify the device type. For example, 50
        /// passes both the TMIB and Copro checks, and 5 passes both the DSP and Camera checks.
        /// </summary>
        public static bool IsValidDeviceID(this DownloadDeviceType dt, int deviceID)
        {
            switch (dt)
            {
                case DownloadDeviceType.DSP: return IsValidDSPDeviceID(deviceID);
                case DownloadDeviceType.Copro: return IsValidCoproDeviceID(deviceID);
                case DownloadDeviceType.TMIB:
                // COM hub shares the TMIB ID range.
                case DownloadDeviceType.COMHub: return IsValidTMIBDeviceID(deviceID);
                case DownloadDeviceType.Camera: return IsValidCameraDeviceID(deviceID);
                // Unknown, and any value without a case, ends here and throws, so callers must
                // pass a concrete device type.
                default: throw new System.ArgumentOutOfRangeException("IsValidDeviceID() - unexpected type: " + dt);
            }
        }

    }

    public class DownloadBlock : System.ICloneable
    {
        #region Properties
        public uint StartAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Callers set this count; nothing in this class updates it when ByteData changes.
        /// </summary>
        public int NumberOfBytes
        {
            get;
            set;
        }

        public int NumberOfEncriptedBytes
        {
            get;
            set;
        }

        [System.Obsolete("Use ByteData")]
        public System.Collections.Generic.List<ulong> Data
        {
            get;
            private set;
        }

        public System.Collections.Generic.List<byte> ByteData
        {
            get;
            private set;
        }

        public byte Encryption
        {
            get;
            set;
        }

        public bool HasLengthInfo
        {
            get;
            set;
        }
        #endregion
        #region DownloadBlock members
        public DownloadBlock() : this(0) { }

        /// <summary>
        /// The count only reserves capacity, and both lists start empty. A negative count makes a
        /// List constructor throw.
        /// </summary>
        public DownloadBlock(int initialByteCount)
        {
            // Sizes the eight-byte list to round up. Example: 20 bytes reserve 3 entries.
            Data = new System.Collections.Generic.List<ulong>((initialByteCount + 7) / 8);
            ByteData = new System.Collections.Generic.List<byte>(initialByteCount);
        }

        #endregion

        #region Overrides

        #region ToString
        public override string ToString()
        {
            // Example: address 0x8000, both counts 2, bytes 01 and 02, and one packed value give
            // "8000, 2, 2, 01, 02, 0102FFFFFFFFFFFF, ", ending in a trailing separator.
            string text = StartAddress.ToString("X") + ", " + NumberOfBytes.ToString() + ", " + NumberOfEncriptedBytes.ToString() + ", ";

            for (int i = 0; i < ByteData.Count; i++)
            {
                text += ByteData[i].ToString("X2") + ", ";
            }
            for (int i = 0; i < Data.Count; i++)
            {
                text += Data[i].ToString("X16") + ", ";
            }
            return text;
        }
        #endregion
        #endregion

        #region ICloneable interface

        /// <summary>
        /// Lists are copied so changes to the clone's data do not reach the original.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies the address, counts and flags, but both list references stay
            // shared until the two lines below replace them.
            var download = this.MemberwiseClone() as DownloadBlock;

            download.Data = new System.Collections.Generic.List<ulong>(this.Data);
            download.ByteData = new System.Collections.Generic.List<byte>(this.ByteData);

            return download;
        }
        #endregion
    }
}
