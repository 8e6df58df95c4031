/*
 * Gives the download view access to its hardware manager and status batch, and packs device
 * addresses into integer keys. GetVirtualKey and GetVirtualDevice encode and decode bus number,
 * unit type and device ID in one int. GetSafeHarbourHash queues four reads of parameter 5002 on
 * the shared parameter batch under a synchronizer gate and assembles the answers into 16 bytes.
 * The other members forward to the master view or its hardware manager, and GetDeviceTypeOfBus
 * classifies a bus by its connections.
 */
using SmartFrame.Basic;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.RALBETOCommand.Batch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SmartFrame.Modules.View.RALBETODownload;

namespace SmartFrame.Modules.View.SMSDownload
{
    /// <summary>
    ///     Class to help the downloader to do its job.
    /// </summary>
    public class CommandHelper
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor; if it is null, the forwarding methods return null or do
        /// nothing.
        /// </summary>
        private readonly View_RALBETODownload Master;

        /// <summary>
        /// Token passed to Enter and Exit of the batch synchronizer around each hash read.
        /// </summary>
        private object batchGate = new object();

        /// <summary>
        /// Re-read on each access; null if the master or its hardware manager is null.
        /// </summary>
        internal StatusBatchHelper StatusHelper => (Master?.HWManager?.StatusBatch);

        internal ParameterBatchHelper BatchHelper => (StatusHelper?.BatchHelper);

        #endregion Fields

        #region Constructors

        public CommandHelper(View_RALBETODownload master)
        {
            this.Master = master;
        }

        #endregion Constructors

        /// <summary>
        /// Puts DevID in bits 24 and up, the low byte of the unit type in bits 16 to 23, and BusNr
        /// in the low 16 bits. BusNr must stay below 0x10000 or it spills into the type byte.
        /// Example: bus 2, device 5, type 3 gives 0x05030002. A DevID of 128 or more sets the sign
        /// bit.
        /// </summary>
        internal static int GetVirtualKey(int BusNr, int DevID, UnitType type)
        {
            return ((DevID * (256 * 65536)) + (((int)type & 0xFF) << 16) + BusNr);
        }

        internal static DeviceHWInfo GetVirtualDevice(int key)
        {
            // Any key without device or type bits, including every negative key, decodes to no
            // device.
            if (((key < 0x10000) || (key == 0)))
            {
                return null;
            }
            int busNr = key & 0xFFFF;
            int devID = ((key & 0x7F000000) >> 24);
            UnitType type = (UnitType)((key & 0xFF0000) >> 16);
            // The co-processor ID is -1 unless the unit type has one. If it has one, the ID is the
            // device ID itself when that is a valid co-processor ID, the device ID plus 0x34 when
            // it is a sensor ID, and otherwise -1.
            return new DeviceHWInfo(key, busNr, devID, Unit.HasCoProcessor(type) ? (SmartFrame.Basic.Download.DownloadDeviceTypeHelper.IsValidCoproDeviceID(devID) ? devID : Unit.IsSensorID(devID) ? (devID + 0x34) : -1) : -1, type)
            {
                Name = String.Format("Dev#0x{0:X08}", key),
                CommunicationType = GetDeviceTypeOfBus(busNr),
            };
        }

        internal byte[] GetSafeHarbourHash(IDeviceSWInfo info)
        {
            // Id:5002

            byte[] Hash = new byte[16];

            if (info == null)
            {
                return null;
            }

            // The four queued reads differ only in the value 0 to 3, which matches the Index used
            // below when fetching each result.
            DeviceBatch db = new DeviceBatch(info);
            db.AddUATEntry(5002, 0, 0, MessageType.ParameterRead, 0, 0x0000, true);
            db.AddUATEntry(5002, 0, 0, MessageType.ParameterRead, 1, 0x0000, true);
            db.AddUATEntry(5002, 0, 0, MessageType.ParameterRead, 2, 0x0000, true);
            db.AddUATEntry(5002, 0, 0, MessageType.ParameterRead, 3, 0x0000, true);
            // If the gate cannot be entered, or the batch times out, the unfilled 16-byte array is
            // returned; a failed read or an exception returns null instead.
            if (!BatchHelper.Synchronizer.Enter(batchGate, ActionSynchronizer.DefaultActionTimeout))
            {
                return Hash;
            }
            try
            {
                BatchHelper.AddDeviceBatch(db);

                BatchHelper.StartAndWaitForBatchWithTimeOut(2000, out bool timeoutExceeded);
                if (timeoutExceeded)
                {
                    return Hash;
                }

                else
                {
                    object value = new object();
                    uint[] array = new uint[4];
                    for (ushort Index = 0; Index < 4; Index++)
                    {
                        if (!BatchHelper.GetReceivedUATParameterValue(info.BusNr, info.DeviceID, 5002, 0, ref value, 4, Index, 0, 0, 0, 0, 0, 0, 0))
                        {
                            return null;
                        }
                        else
                        {
                            array[Index] = System.Convert.ToUInt32(value);
                        }
                    }
                    // BitConverter.GetBytes gives host byte order, and reversing it gives
                    // big-endian on a little-endian host: 0x11223344 at index 0 fills bytes 0 to 3
                    // with 11 22 33 44.
                    byte[] number = BitConverter.GetBytes(array[0]);
                    Array.Reverse(number);
                    Array.Copy(number, 0, Hash, 0, 4);

                    byte[] number1 = BitConverter.GetBytes(array[1]);
                    Array.Reverse(number1);
                    Array.Copy(number1, 0, Hash, 4, 4);

                    byte[] number2 = BitConverter.GetBytes(array[2]);
                    Array.Reverse(number2);
                    Array.Copy(number2, 0, Hash, 8, 4);

                    byte[] number3 = BitConverter.GetBytes(array[3]);
                    Array.Reverse(number3);
                    Array.Copy(number3, 0, Hash, 12, 4);
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // Runs on every exit after the gate was entered, including the early returns, so
                // the batch is emptied and the gate released.
                BatchHelper.ClearAllReceivedParameter();
                BatchHelper.ResetBatch();
                BatchHelper.Synchronizer.Exit(batchGate);
            }
            return Hash;
        }

        public void ResetDeviceData(ICollection<int> devices = null)
        {
            Master?.HWManager?.ResetDeviceData(devices);
        }

        public DeviceProxy GetDeviceProxy(int key)
        {
            Master?.EnsureHWProxies(new List<int>() { key });
            return Master?.GetValidDeviceProxy(key);
        }

        public ICollection<int> EnsureHWData(ICollection<int> devices, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
        {
            return Master?.HWManager?.EnsureHWData(devices, Master, templates);
        }


		/// <summary>
		/// Returns a type only when all connections on the bus map to the same one. An unknown bus,
		/// an empty list, or mixed types such as CAN plus RS485 give UNDEFINED.
		/// </summary>
		public static CommunicationType GetDeviceTypeOfBus(int bus)
		{
			if (ConnectionManager.Instance.channelMapping.TryGetValueNotNull(bus, out List<IConnection> connections))
			{
				// Because withMaster is false, the IMoxaOnCellConnection and
				// ISMSEthernetConnection branches never match here.
				var collection = connections.Select(a => getTypeOfConnection(a, false)).Distinct();
				if (collection.Count() == 1)
				{
					return collection.First();
				}
			}
			return CommunicationType.UNDEFINED;
		}


		/// <summary>
		/// Checks run in order and the first match wins, which decides the result for a connection
		/// implementing several of these interfaces.
		/// </summary>
		private static CommunicationType getTypeOfConnection(IConnection connection, bool withMaster)
		{
			if (connection == null)
			{
				return CommunicationType.UNDEFINED;
			}
			else if (connection is ICANDeviceConnection)
			{
				return CommunicationType.CAN;
			}
			else if (connection is IRS485SerialPortConenction)
			{
				return CommunicationType.RS485;
			}
			else if (connection is ISMSEtherentClientConnection)
			{
				return CommunicationType.SMS_ETHERNET;
			}
			else if (connection is IMoxaClientConnection)
			{
				return CommunicationType.eMoxa;
			}
			else if (connection is IMoxaOnCellConnection && withMaster)
			{
				return CommunicationType.eMoxa;
			}
			else if (connection is ISMSEthernetConnection && withMaster)
			{
				return CommunicationType.SMS_ETHERNET;
			}
			else if (connection is ProxyConnection)
			{
				// Matches the proxy's type by enum name; a name with no CommunicationType
				// counterpart gives UNDEFINED.
				return Enum.TryParse((connection as ProxyConnection).Type.ToString(), out CommunicationType type) ? type : CommunicationType.UNDEFINED;
			}
			else
			{
				return CommunicationType.UNDEFINED;
			}
		}
	}
}
