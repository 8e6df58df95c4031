/*
 * Builds, groups and logs parameter queries sent to devices over buses, and reads the UAT
 * responses that come back. A query is a ParameterQueryToSend or its UAT subclass, which adds
 * index fields per version, and ToCommand turns it into an SMSCommand. Batch classes keyed by
 * (bus, device) collect queries and drop duplicates using query equality. Their CreateCommandQueue
 * packs the queries into batch commands and pairs each command with the queries it carries. A
 * shared BatchLock lets one sequential batch at a time claim sending, and UATResponse factories
 * build the replies that GetQuery matches back and ResponseValue decodes.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using static SmartFrame.Basic.SMSInterfaceUtils;
using DataTypes = SmartFrame.Modules.View.SMSCommand.DataTypes;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using static SmartFrame.Modules.DataPro.Commander.ParameterBatchHelperUtils;

namespace SmartFrame.Modules.DataPro.Commander
{
	public class ParameterBatchHelperUtils
	{
		public const string NotFoundString = "not found";

		/// <summary>
		/// Returned by ResultResponse for both CRC error codes.
		/// </summary>
		protected const string WrongCRC = "wrong CRC";

		protected const string unknownTypeString = "unknown type";

		/// <summary>
		/// Format used for every result other than OK and the CRC errors; the placeholder gets the
		/// enum name, e.g. "response &lt;None&gt;".
		/// </summary>
		protected const string responseErr = "response <{0}>";

		/// <summary>
		/// Used as both Action and ParNr of PositionQueryToSend, which getLogString uses to
		/// recognise a position query.
		/// </summary>
		public const int POS_ACTION_MAGICNUMBER = 255;

		/// <summary>
		/// Besides marking position queries, CheckQueryID treats a query DeviceID equal to this
		/// value as matching any reply device.
		/// </summary>
		public const int POS_PARNR_MAGICNUMBER = 255;

		/// <summary>
		/// Shift of the bus number inside a query ID, placing it at bits 32 and up, above device
		/// (24–31), action (8–23) and parNr (0–7).
		/// </summary>
		public const int POS_PARTYPE_MAGICOFFSET = 32;

		public static readonly int DefaultTimeout = 5000;

		/// <summary>
		/// Builds a response-shaped identifier with result -1. Which index arguments are kept
		/// depends on uatVersion, as in UATResponse.Create, and an unsupported version yields null.
		/// </summary>
		public static object CreateUATID(int busNr, int deviceID, int action, int parNr, int uatVersion, ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
		{
			return UATResponse.Create(busNr, deviceID, action, parNr, -1, uatVersion, index1, index2, index3, index4, index5, index6, index7, index8);
		}

		/// <summary>
		/// Always builds a version 4 object from the first two indexes and then stamps signature
		/// and dimension on it; the null check covers a null return from Create.
		/// </summary>
		public static object CreateUATID(int busNr, int deviceID, int action, int parNr, uint signature, byte dimension, ushort index1, ushort index2)
		{
			UATResponse response = UATResponse.Create(busNr, deviceID, action, parNr, -1, 4, index1, index2, 0, 0, 0, 0, 0, 0);
			if (response != null)
			{
				response.Signature = signature;
				response.Dimension = dimension;
			}

			return response;
		}

		/// <summary>
		/// Each tuple's Item1 becomes a key, and its Item2 is collected under that key only when
		/// Item3 is true; the outer keys of set are not used. Example: {7:
		/// [(1,5,true),(1,6,false),(2,9,true)]} gives {1:[5], 2:[9]}. A null set gives an empty
		/// dictionary.
		/// </summary>
		public static IDictionary<int, IList<int>> getCommandReceiverDevices(IDictionary<int, List<Tuple<int, int, bool>>> set)
		{
			var receivers = new Dictionary<int, IList<int>>();
			if (set != null)
			{
				foreach (var devices in set.Values)
				{
					foreach (var device in devices)
					{
						if (device.Item3)
						{
							if (!receivers.ContainsKey(device.Item1))
							{
								receivers[device.Item1] = new List<int>();
							}
							receivers[device.Item1].Add(device.Item2);
						}
					}
				}
			}

			return receivers;
		}

		/// <summary>
		/// Keeps the device tuples whose Item2 is in activeBuses, in input order. When nothing
		/// survives, including with null inputs, a single fallback tuple (0, bus, 0) is returned,
		/// so the result is never empty.
		/// </summary>
		public static IList<Tuple<int, int, int>> getAvailableDevices(IList<Tuple<int, int, int>> defDevices, IList<int> activeBuses)
		{
			IList<Tuple<int, int, int>> available = new List<Tuple<int, int, int>>();
			if (defDevices != null && activeBuses != null)
			{
				foreach (var device in defDevices)
				{
					if (activeBuses.Contains(device.Item2))
					{
						available.Add(device);
					}
				}
			}

			if (available.Count == 0)
			{
				// Bus 1 is preferred. The first active bus is used only when the list is non-empty
				// and lacks 1. Example: activeBuses [3,4] gives (0,3,0), while null or [] gives
				// (0,1,0).
				int bus = 1;
				if (activeBuses != null && !activeBuses.Contains(bus) && activeBuses.Count > 0)
				{
					bus = activeBuses[0];
				}
				available.Add(new Tuple<int, int, int>(0, bus, 0));
			}

			return available;
		}

		/// <summary>
		/// Rebuilds the receiver map from devices, grouping by Item1 and storing (Item2, Item3,
		/// enabled). The enabled flag is copied from orgList for the same key and pair, so an
		/// earlier disabled choice survives; pairs absent from orgList start enabled. orgList must
		/// be non-null whenever devices has entries, because the lookup calls ContainsKey on it.
		/// </summary>
		public static IDictionary<int, List<Tuple<int, int, bool>>> getAdjustSendCommandsReceiver(IDictionary<int, List<Tuple<int, int, bool>>> orgList, IList<Tuple<int, int, int>> devices)
		{
			var receivers = new Dictionary<int, List<Tuple<int, int, bool>>>();
			if (devices != null)
			{
				foreach (var device in devices)
				{
					if (!receivers.ContainsKey(device.Item1))
					{
						receivers[device.Item1] = new List<Tuple<int, int, bool>>();
					}
					bool enabled = GetEnableStateForBusIdPairFromOrgList(orgList, device);
					receivers[device.Item1].Add(new Tuple<int, int, bool>(device.Item2, device.Item3, enabled));
				}
			}

			return receivers;
		}

		/// <summary>
		/// Searches orgList[Item1] linearly for an entry whose first two items equal device.Item2
		/// and Item3, and returns that entry's flag. It returns true when the key or the pair is
		/// absent. Example: orgList {0:[(1,5,false)]} with device (0,1,5) gives false, and with
		/// device (0,1,6) gives true.
		/// </summary>
		private static bool GetEnableStateForBusIdPairFromOrgList(IDictionary<int, List<Tuple<int, int, bool>>> orgList, Tuple<int, int, int> device)
		{
			if (orgList.ContainsKey(device.Item1))
			{
				foreach (var entry in orgList[device.Item1])
				{
					if (entry.Item1 == device.Item2 && entry.Item2 == device.Item3)
					{
						return entry.Item3;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The loop runs when the method is called. Only commands with UAT format v4 and SendAsUAT
		/// set are packed, and also ForSequence when checkForSequenceFlag is true. Commands are
		/// grouped by the string pair (CANNumber, DeviceNumber). Each group appends to its last
		/// batch until IsBatchFull, then opens a new UATv4BatchCommand that starts with the command
		/// that did not fit. The result flattens the groups in dictionary order and keeps command
		/// order inside each group.
		/// </summary>
		public static IEnumerable<UATv4BatchCommand> GetUATv4Batches(IEnumerable<SMSCommand> commands, bool checkForSequenceFlag, int maxCommandsPerBatch)
		{
			var batches = new Dictionary<Tuple<string, string>, List<UATv4BatchCommand>>();
			foreach (SMSCommand command in commands)
			{
				if (command.UATFormatVersion != UATFormatVersions.UATv4 || !command.SendAsUAT)
					continue;

				if (checkForSequenceFlag && !command.ForSequence)
					continue;

				var key = new Tuple<string, string>(command.CANNumber, command.DeviceNumber);
				if (!batches.ContainsKey(key))
				{
					batches[key] = new List<UATv4BatchCommand>();
				}

				UATBatchCommand lastBatch = batches[key].LastOrDefault();
				// A missing last batch counts as full, so the first command for a key always opens
				// a batch.
				if (lastBatch?.IsBatchFull ?? true)
				{
					batches[key].Add(new UATv4BatchCommand(command, maxCommandsPerBatch));
				}
				else
				{
					lastBatch.AddCommand(command);
				}
			}

			return batches.Values.SelectMany(a => a);
		}

		/// <summary>
		/// Parsed device reply. It reuses the query fields (bus, device, action, parNr, indexes) so
		/// it can be matched against pending queries, and adds the decoded result code.
		/// </summary>
		public class UATResponse : UATParameterQueryToSend, IEquatable<UATResponse>
		{
			/// <summary>
			/// Entry point for versions 1–4. The value, type and CRC arguments only go to the log;
			/// the object keeps the address, the indexes and the result.
			/// </summary>
			public static UATResponse CreateReceived(int busNr, int deviceID, int action, int parNr, int parType, int parIntValue, float parFloatValue, int result, int crc, int uatVersion, ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
			{
				if (CommandUtil.LogCmdRead)
				{
					Log(busNr, deviceID, action, parNr, parIntValue, parFloatValue, result, crc, uatVersion, index1, index2, index3, index4, index5, index6, index7, index8);
				}

				return Create(busNr, deviceID, action, parNr, result, uatVersion, index1, index2, index3, index4, index5, index6, index7, index8);
			}

			/// <summary>
			/// Version 4 entry point. As with the other overload, the typed value and CRC are only
			/// logged, and the object is built through the two-index constructor.
			/// </summary>
			public static UATResponse CreateReceived(int busNr, int deviceID, int action, int parNr, UATDataTypes parType, object value, int result, int crc, ushort index1, ushort index2)
			{
				if (CommandUtil.LogCmdRead)
				{
					Log(busNr, deviceID, action, parNr, parType, value, result, crc, index1, index2);
				}

				return Create(busNr, deviceID, action, parNr, result, index1, index2);
			}

			/// <summary>
			/// Chooses the constructor by uatVersion: 1 keeps no indexes, 2 and 3 keep indexes 1–4,
			/// and 4 keeps indexes 1–2; any other version returns null. Versions 2 and 3 both go
			/// through the four-index base constructor, which sets UATVersion to 2, and indexes 5–8
			/// are dropped.
			/// </summary>
			public static UATResponse Create(int busNr, int deviceID, int action, int parNr, int result, int uatVersion, ushort index1 = 0,
				ushort index2 = 0, ushort index3 = 0, ushort index4 = 0, ushort index5 = 0, ushort index6 = 0, ushort index7 = 0, ushort index8 = 0)
			{
				UATResponse response = null;

				switch (uatVersion)
				{
					case 1:
						response = new UATResponse(busNr, deviceID, action, parNr, result);
						break;

					case 2:
					case 3:
						response = new UATResponse(busNr, deviceID, action, parNr, result, index1, index2, index3, index4);
						break;

					case 4:
						response = new UATResponse(busNr, deviceID, action, parNr, result, index1, index2);
						break;
				}

				return response;
			}

			public static UATResponse Create(int busNr, int deviceID, int action, int parNr, int result, ushort index1, ushort index2)
			{
				return new UATResponse(busNr, deviceID, action, parNr, result, index1, index2);
			}

			/// <summary>
			/// Stays None until SetResult runs; codes not defined in the enum also end up as None.
			/// </summary>
			public UATResultCode Result { get; internal set; } = UATResultCode.None;

			/// <summary>
			/// Goes through the version 1 base constructor with Write mode and Int type; the value
			/// is left null.
			/// </summary>
			private UATResponse(int busNr, int deviceID, int action, int parNr, int result)
				: base(busNr, deviceID, action, parNr, null, ReadWriteModes.Write, DataTypes.Int, null, null, false)
			{
				SetResult(result);
			}

			private UATResponse(int busNr, int deviceID, int action, int parNr, int result, ushort index1, ushort index2, ushort index3, ushort index4)
				: base(busNr, deviceID, action, parNr, null, ReadWriteModes.Write, DataTypes.Int, null, null, false, index1, index2, index3, index4)
			{
				SetResult(result);
			}

			/// <summary>
			/// Goes through the signature-request base constructor, so the object has UATVersion 4,
			/// ReadWriteMode SignatureRequest and MessageType ParameterWrite.
			/// </summary>
			private UATResponse(int busNr, int deviceID, int action, int parNr, int result, ushort index1, ushort index2)
				: base(busNr, deviceID, action, parNr, index1, index2)
			{
				SetResult(result);
			}

			/// <summary>
			/// The result is empty only for OK. CRC errors give "wrong CRC", and every other code,
			/// None included, gives the formatted text, so callers can treat any non-empty string
			/// as an error.
			/// </summary>
			public string ResultResponse()
			{
				switch (Result)
				{
					case UATResultCode.CRCError:
					case UATResultCode.CRCErrorSF:
						return WrongCRC;
					case UATResultCode.OK:
						return string.Empty;
					default:
						return string.Format(responseErr, Result);
				}
			}

			/// <summary>
			/// Returns the error text for any result but OK, so only an OK reply has its value
			/// decoded. For version 4, parType 0 yields the int and 1 or 2 yields the float. For
			/// other versions parType is read as CmdParameterTypes and sorted into int and float
			/// kinds, and any other type gives "unknown type". Example: Result OK, UATVersion 4,
			/// parType 1 and float 2.5 return a boxed 2.5f.
			/// </summary>
			public object ResponseValue(int parType, int parIntValue, float parFloatValue)
			{
				var response = ResultResponse();
				if (!string.IsNullOrWhiteSpace(response))
				{
					return response;
				}

				// v4 uses global types
				if (UATVersion == 4)
				{
					switch (parType)
					{
						case 0: return parIntValue;
						case 1:
						case 2: return parFloatValue;
					}
				}
				else // other versions use other enum
				{
					// A number that is not defined in CmdParameterTypes is turned into
					// (CmdParameterTypes)(-1) before the switch.
					switch (LegacyTypeFromInt(parType))
					{
						case CmdParameterTypes.ReadInt:
						case CmdParameterTypes.WriteReadInt:
						case CmdParameterTypes.WriteInt:
							return parIntValue;
						case CmdParameterTypes.ReadVirtualFloat:
						case CmdParameterTypes.WriteReadVirtualFloat:
						case CmdParameterTypes.ReadIEEE754Float:
						case CmdParameterTypes.WriteReadIEEE754Float:
						case CmdParameterTypes.WriteVirtualFloat:
							return parFloatValue;
					}
				}

				return unknownTypeString;
			}

			/// <summary>
			/// True exactly for the codes ResultIsFinal lists as non-final: OK, None, both CRC
			/// errors, and the processing, invalid-receiver, blocked and resource-busy exceptions.
			/// Every other code counts as final.
			/// </summary>
			public bool RetryReasonable => !ResultIsFinal(Result);

			public static bool ResultIsFinal(UATResultCode result)
			{
				switch (result)
				{
					case UATResultCode.OK:
					case UATResultCode.None:
					case UATResultCode.CRCError:
					case UATResultCode.CRCErrorSF:
					case UATResultCode.Exception_Processing:
					case UATResultCode.Exception_InvalidReceiver:
					case UATResultCode.Exception_Blocked:
					case UATResultCode.Exception_ResourceBusy:
						return false;
					default:
						return true;
				}
			}

			private void SetResult(int value)
			{
				Result = ResultCodeFromInt(value);
			}

			/// <summary>
			/// Codes outside the enum map to None, so an unrecognised reply reads the same as no
			/// result.
			/// </summary>
			private static UATResultCode ResultCodeFromInt(int c)
			{
				if (!Enum.IsDefined(typeof(UATResultCode), c))
				{
					return UATResultCode.None;
				}

				return (UATResultCode)c;
			}

			private static CmdParameterTypes LegacyTypeFromInt(int t)
			{
				if (!Enum.IsDefined(typeof(CmdParameterTypes), t))
				{
					return (CmdParameterTypes)(-1);
				}

				return (CmdParameterTypes)t;
			}

			/// <summary>
			/// The flag is checked again here as well as in CreateReceived. Versions 1–4 share one
			/// line format, and any other version writes an error entry instead.
			/// </summary>
			private static void Log(int busNr, int deviceID, int action, int parNr, long parIntValue, float parFloatValue, int result, int crc, int uatVersion, ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
			{
				if (!CommandUtil.LogCmdRead)
					return;

				switch (uatVersion)
				{
					case 1:
					case 2:
					case 3:
					case 4:
						LogFileManager.Log(($"UATv{uatVersion} received:        ") + getLogString(busNr, deviceID, action, parNr, parIntValue, parFloatValue) + @" " + CommandUtil.GetUATIndexString(uatVersion, index1, index2, index3, index4, index5, index6, index7, index8) + $", CRC {crc}, Result {result}");
						break;
					default:
						LogFileManager.Instance.WriteToLogFile("Unknown UAT Version!: " + uatVersion, SwitchLevel.Error);
						break;
				}
			}

			/// <summary>
			/// Converts the boxed value into the long/float pair that getLogString expects, by data
			/// type. Float kinds fill f and signed integer kinds fill l. Unsigned kinds are
			/// converted to ulong and their 64-bit pattern is read as long. Unlisted types, or a
			/// conversion that throws and is caught, leave l = 0 and f = NaN, so the log line is
			/// still written.
			/// </summary>
			private static void Log(int busNr, int deviceID, int action, int parNr, UATDataTypes type, object value, int result, int crc, ushort index1, ushort index2)
			{
				if (!CommandUtil.LogCmdRead)
				{
					return;
				}

				long l = 0;
				float f = float.NaN;

				try
				{
					switch (type)
					{
						case UATDataTypes.IEEE754Float:
						case UATDataTypes.f64:
						case UATDataTypes.DoubleAsFloat:
							f = Convert.ToSingle(value);
							break;
						case UATDataTypes.Int:
						case UATDataTypes.int8:
						case UATDataTypes.fine_position:
						case UATDataTypes.sensor_autoAdjust_limit:
							l = Convert.ToInt64(value);
							break;
						case UATDataTypes.uint32:
						case UATDataTypes.uint8:
						case UATDataTypes.uint16:
						case UATDataTypes.coarse_position:
							// Example: a uint32 of 4294967295 becomes ulong 4294967295 and keeps
							// that value as long; only values above long.MaxValue would turn
							// negative.
							l = BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToUInt64(value)), 0);
							break;
					}
				}
				catch { }

				LogFileManager.Log("UATv4 received:        " + getLogString(busNr, deviceID, action, parNr, l, f) + @" " + CommandUtil.GetUATIndexString(index1, index2) + $", CRC {crc}, Result {result}");
			}

			/// <summary>
			/// Fixed-width padded columns keep successive log lines aligned.
			/// </summary>
			private static string getLogString(int busNr, int deviceID, int action, int parNr, long parIntValue, float parFloatValue)
			{
				return CommandUtil.Bus(busNr).PadLeft(10) + @", Dev" + deviceID.ToString().PadLeft(3) + @", Act" + action.ToString().PadLeft(5) + @", Par" + parNr.ToString().PadLeft(4) + @", Value" + CommandUtil.GetValueString(parIntValue, parFloatValue).PadLeft(35);
			}

			#region IEquatable implementation
			/// <summary>
			/// Forwards to UATParameterQueryToSend.Equals, so Result is not part of equality.
			/// </summary>
			bool IEquatable<UATResponse>.Equals(UATResponse other) => Equals(other);
			#endregion
		}

		/// <summary>
		/// Adds a UAT version and index fields to a query. Which indexes are meaningful depends on
		/// UATVersion: version 2 uses 1–4, version 3 uses 1–8 and version 4 uses 1–2. Equality,
		/// hashing and logging all follow that split.
		/// </summary>
		public class UATParameterQueryToSend : ParameterQueryToSend, IEquatable<UATParameterQueryToSend>
		{
			/// <summary>
			/// Enum view of the integer UATVersion, converted both ways by CommandUtil.
			/// </summary>
			public UATFormatVersions UATVersionAsEnum
			{
				get => CommandUtil.ConvertUATVersionInt2Enum(UATVersion);
				set => UATVersion = CommandUtil.ConvertUATVersionEnum2Int(value);
			}

			public int UATVersion { get; set; }

			public ushort UATv2Index1 { get; set; }

			public ushort UATv2Index2 { get; set; }

			public ushort UATv2Index3 { get; set; }

			public ushort UATv2Index4 { get; set; }

			public ushort UATv3Index5 { get; set; }

			public ushort UATv3Index6 { get; set; }

			public ushort UATv3Index7 { get; set; }

			public ushort UATv3Index8 { get; set; }

			/// <summary>
			/// Raw frame payload, set only by the ident constructor. ToCommand copies it only when
			/// FreeCAN or FreeCANFD is set.
			/// </summary>
			public byte[] FDData;

			public bool FreeCAN { get; set; }

			public bool FreeCANFD { get; set; }

			public MessageType MessageType { get; set; }

			public uint Signature { get; set; }

			/// <summary>
			/// Sent as command.dimension by ToCommand; only the dimension-taking v4 constructor and
			/// CreateUATID change it from the default.
			/// </summary>
			public byte Dimension { get; set; } = DimensionDefault;

			public const byte DimensionDefault = 2;

			/// <summary>
			/// Creates a UATv1 query from specific values
			/// </summary>
			/// <param name="busString">How the bus is represented in the log</param>
			/// <param name="deviceString">The string representing the device id</param>
			/// <param name="noReadBack">Set this to true, if the device does not send any response at all</param>
			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, ReadWriteModes rwMode,
				DataTypes parDataType, string busString, string deviceString, bool noReadBack)
				: base(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack)
			{
				UATVersion = 1;
			}

			/// <summary>
			/// Creates a UATv2 query from specific values
			/// </summary>
			/// <param name="busString">How the bus is represented in the log</param>
			/// <param name="deviceString">The string representing the device id</param>
			/// <param name="noReadBack">Set this to true, if the device does not send any response at all</param>
			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, ReadWriteModes rwMode,
				DataTypes parDataType, string busString, string deviceString, bool noReadBack, ushort index1, ushort index2, ushort index3, ushort index4)
				: base(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack)
			{
				UATVersion = 2;
				UATv2Index1 = index1;
				UATv2Index2 = index2;
				UATv2Index3 = index3;
				UATv2Index4 = index4;
			}

			/// <summary>
			/// Creates a UATv3 query from specific values
			/// </summary>
			/// <param name="busString">How the bus is represented in the log</param>
			/// <param name="deviceString">The string representing the device id</param>
			/// <param name="noReadBack">Set this to true, if the device does not send any response at all</param>
			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, ReadWriteModes rwMode,
				DataTypes parDataType, string busString, string deviceString, bool noReadBack, ushort index1, ushort index2, ushort index3, ushort index4,
				ushort index5, ushort index6, ushort index7, ushort index8)
				: base(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack)
			{
				UATVersion = 3;
				UATv2Index1 = index1;
				UATv2Index2 = index2;
				UATv2Index3 = index3;
				UATv2Index4 = index4;
				UATv3Index5 = index5;
				UATv3Index6 = index6;
				UATv3Index7 = index7;
				UATv3Index8 = index8;
			}

			// UAT ident message
			public UATParameterQueryToSend(int busNr, int deviceID, int ident, string busString, string deviceString, params byte[] d)
				: base(busNr, deviceID, 65535, 255, ident, ReadWriteModes.ReadOnly, DataTypes.Int, busString, deviceString, true)
			{
				// Ident messages use action 65535, parNr 255, the ident as value, read-only mode
				// and no read-back. A payload of up to 8 bytes marks the query FreeCAN and a
				// longer one FreeCANFD. An empty payload sets neither flag and leaves FDData null.
				UATVersion = 3;
				if (d.Length != 0)
				{
					FDData = new byte[d.Length];
					Buffer.BlockCopy(d, 0, FDData, 0, d.Length);
					FreeCAN = d.Length <= 8;
					FreeCANFD = !FreeCAN;
					// Adds 0x10000 << 32, which is bit 48 and lies above the 16-bit bus field.
					// GetActionAndParNrFromQueryID therefore decodes the same values, but the ID
					// differs from that of a query without a payload at the same address.
					QueryID = QueryID + ((long)0x10000 << POS_PARTYPE_MAGICOFFSET);
				}
			}

			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, MessageType messageType, DataTypes parDataType, string busString, string deviceString, ushort index1, ushort index2)
				: base(busNr, deviceID, action, parNr, value, ToRWMode(messageType), parDataType, busString, deviceString, ToNoReadBack(messageType))
			{
				// Read/write mode and the read-back flag come from the message type, e.g.
				// Signature gives SignatureRequest and waits for a reply.
				UATVersion = 4;
				UATv2Index1 = index1;
				UATv2Index2 = index2;
				MessageType = messageType;
			}

			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, MessageType messageType, DataTypes parDataType, string busString, string deviceString, ushort index1, ushort index2, byte dimension)
				: base(busNr, deviceID, action, parNr, value, ToRWMode(messageType), parDataType, busString, deviceString, ToNoReadBack(messageType))
			{
				UATVersion = 4;
				UATv2Index1 = index1;
				UATv2Index2 = index2;
				MessageType = messageType;
				Dimension = dimension;
			}

			public UATParameterQueryToSend(int busNr, int deviceID, int action, int parNr, ushort index1, ushort index2)
				: base(busNr, deviceID, action, parNr, 0, ReadWriteModes.SignatureRequest, DataTypes.Int, null, null, false)
			{
				// Signature request: value 0, Int type, no log strings, and a reply is expected.
				UATVersion = 4;
				UATv2Index1 = index1;
				UATv2Index2 = index2;
				MessageType = MessageType.ParameterWrite;
			}

			/// <summary>
			/// Compares the address, the version and the free-frame flags, then only the indexes
			/// that the shared version uses; Value, data type and message type are ignored. Batch
			/// AddQuery relies on this through List.Contains. As a result, two writes to the same
			/// parameter and indexes with different values count as duplicates.
			/// </summary>
			public bool Equals(UATParameterQueryToSend other)
			{
				if (UATVersion != other.UATVersion ||
					Action != other.Action ||
					BusNr != other.BusNr ||
					DeviceID != other.DeviceID ||
					ParNr != other.ParNr ||
					FreeCAN != other.FreeCAN ||
					FreeCANFD != other.FreeCANFD)
				{
					return false;
				}

				if (UATVersion == 2 || UATVersion == 3)
				{
					if (UATv2Index1 != other.UATv2Index1 ||
						UATv2Index2 != other.UATv2Index2 ||
						UATv2Index3 != other.UATv2Index3 ||
						UATv2Index4 != other.UATv2Index4)
					{
						return false;
					}
				}

				if (UATVersion == 3)
				{
					if (UATv3Index5 != other.UATv3Index5 ||
					UATv3Index6 != other.UATv3Index6 ||
					UATv3Index7 != other.UATv3Index7 ||
					UATv3Index8 != other.UATv3Index8)
					{
						return false;
					}
				}
				if (UATVersion == 4)
				{
					if (UATv2Index1 != other.UATv2Index1 ||
					UATv2Index2 != other.UATv2Index2)
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// XOR of the same fields that Equals compares for each version, so equal queries hash
			/// alike. The free-frame flags are left out of the hash. Swapped values also collide,
			/// e.g. Action 1 with ParNr 2 and Action 2 with ParNr 1, while Equals still tells them
			/// apart.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = DeviceID ^ BusNr ^ Action ^ ParNr ^ UATVersion;

				if (UATVersion > 1)
				{
					hash ^= UATv2Index1 ^ UATv2Index2;

					if (UATVersion < 4)
					{
						hash ^= UATv2Index3 ^ UATv2Index4;
					}
				}

				if (UATVersion == 3)
				{
					hash ^= UATv3Index5 ^ UATv3Index6 ^ UATv3Index7 ^ UATv3Index8;
				}

				return hash;
			}

			/// <summary>
			/// Takes the base command and adds every UAT field; all eight indexes are copied
			/// whatever the version. For free frames the payload is block-copied into
			/// command.FDData, which must already hold at least FDData.Length bytes.
			/// </summary>
			public override SMSCommand ToCommand(bool sendInBatchMode, bool forceSendingPause)
			{
				SMSCommand command = base.ToCommand(sendInBatchMode, forceSendingPause);

				command.UATFormatVersion = CommandUtil.ConvertUATVersionInt2Enum(UATVersion);
				command.UATv2Index1 = UATv2Index1;
				command.UATv2Index2 = UATv2Index2;
				command.UATv2Index3 = UATv2Index3;
				command.UATv2Index4 = UATv2Index4;
				command.UATv3Index5 = UATv3Index5;
				command.UATv3Index6 = UATv3Index6;
				command.UATv3Index7 = UATv3Index7;
				command.UATv3Index8 = UATv3Index8;
				command.SendAsUAT = true;
				command.MessageType = MessageType;
				if (FDData != null && (FreeCAN || FreeCANFD))
				{
					command.SendAsFD = FreeCANFD;
					command.SendAsFree = FreeCAN;
					command.Length = FDData.Length;
					Buffer.BlockCopy(FDData, 0, command.FDData, 0, command.Length);
				}


				command.SetCommandParameterType(-1);
				command.dimension = Dimension;
				command.signature = Signature;

				return command;
			}

			private string getLogStringFree(string action)
			{
				// The ident is printed as four hex digits and the payload bytes as two-digit hex.
				// Example: Value 0x12 with bytes {1, 255} gives "Ident 0x0012, Len  2 [01, FF]".
				var identee = Convert.ToInt32(Value);
				var freeType = FreeCANFD ? "FD  " : "Free";
				var sb = new StringBuilder(freeType + @" " + action.PadLeft(6) + @" (" + CommandUtil.RWString(ReadWriteModes.ReadOnly) + @"): " + BusString.PadLeft(10) + @", Dev" + DeviceString.PadLeft(3) + @", Ident 0x" + identee.ToString("X4"));

				if (FDData != null)
				{
					sb.Append(", Len" + FDData.Length.ToString().PadLeft(3) + @" [" + FDData[0].ToString("X2"));

					for (int i = 1; i < FDData.Length; i++)
					{
						sb.Append(@", " + FDData[i].ToString("X2"));
					}
				}

				sb.Append(@"]");

				return sb.ToString();
			}

			public override string GetSendLogString()
			{
				// Free frames have no action or parameter columns, so they use their own format.
				if (!FreeCANFD && !FreeCAN)
				{
					return base.GetSendLogString();
				}

				return getLogStringFree("send");
			}

			public override string GetQueryLogString()
			{
				if (!FreeCANFD && !FreeCAN)
				{
					return base.GetQueryLogString();
				}

				return getLogStringFree("queued");

			}

			protected override string getLogString(string action, string suffix)
			{
				// The index part follows the query's own UATVersion, and an empty suffix adds
				// nothing.
				return $"UATv{UATVersion} {action.PadRight(6)} ({GetUATMessageType()}):{BusString.PadLeft(10)}, Dev{DeviceString.PadLeft(3)}, Act{Action.ToString().PadLeft(5)}, Par{ParNr.ToString().PadLeft(4)}, Value{CommandUtil.GetValueString(Value).PadLeft(35)} {GetUATIndexString(UATVersion)}" + (string.IsNullOrWhiteSpace(suffix) ? string.Empty : ", " + suffix);
			}

			public string GetUATMessageType()
			{
				// Version 4 queries are described by their message type, older versions by their
				// read/write mode.
				if (CommandUtil.ConvertUATVersionInt2Enum(UATVersion) == UATFormatVersions.UATv4)
				{
					return CommandUtil.MessageTypeString(MessageType);
				}
				else
				{
					return CommandUtil.RWString(ReadWriteMode);
				}
			}

			/// <summary>
			/// The parameter shadows the property, so the caller chooses which version's index
			/// layout is printed.
			/// </summary>
			public string GetUATIndexString(int UATVersion) =>
				CommandUtil.GetUATIndexString(UATVersion,
					UATv2Index1, UATv2Index2, UATv2Index3, UATv2Index4,
					UATv3Index5, UATv3Index6, UATv3Index7, UATv3Index8);

			/// <summary>
			/// Unknown message types fall back to Read.
			/// </summary>
			public static ReadWriteModes ToRWMode(MessageType type)
			{
				switch (type)
				{
					case MessageType.ParameterRead:
					case MessageType.Read_With_Reason:
						return ReadWriteModes.ReadOnly;
					case MessageType.ParameterWrite:
					case MessageType.Write_With_Reason:
						return ReadWriteModes.Write;
					case MessageType.Signature:
						return ReadWriteModes.SignatureRequest;
					default:
						return ReadWriteModes.ReadOnly;
				}
			}

			/// <summary>
			/// Reads, writes and signature requests wait for a response; other kinds are removed by
			/// RemoveNoReadBackQueries after their first send.
			/// </summary>
			public static bool ToNoReadBack(MessageType type)
			{
				switch (type)
				{
					case MessageType.ParameterRead:
					case MessageType.Read_With_Reason:
					case MessageType.ParameterWrite:
					case MessageType.Write_With_Reason:
					case MessageType.Signature:
						return false;
					default:
						return true;
				}
			}

			/// <summary>
			/// Write and any unlisted mode map to ParameterWrite. Round trips lose detail:
			/// Read_With_Reason goes to ReadOnly through ToRWMode and comes back as ParameterRead.
			/// </summary>
			public static MessageType ToMessageType(ReadWriteModes mode)
			{
				switch (mode)
				{
					case ReadWriteModes.ReadOnly:
						return MessageType.ParameterRead;
					case ReadWriteModes.SignatureRequest:
						return MessageType.Signature;
					case ReadWriteModes.Write:
					default:
						return MessageType.ParameterWrite;
				}
			}
			
			/// <summary>
			/// Maps a boxed CLR value to a command data type. Small integer types and char give
			/// Int, uint gives uint32, and float or double gives VirtualFloat, or IEEE754Float for
			/// UAT. long, ulong, string and other types throw InvalidOperationException, and null
			/// throws ArgumentNullException.
			/// </summary>
			public static DataTypes GetDataType(object value, bool isUAT)
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				if (value is int || value is ushort || value is short || value is char || value is byte)
				{
					return DataTypes.Int;
				}
				if (value is uint)
				{
					// The command formats have no 64-bit integer that goes into a UAT frame; an
					// unsigned value is sent as uint32.
					return DataTypes.uint32;
				}
				if (value is float || value is double)
				{
					if (!isUAT)
						return DataTypes.VirtualFloat;
					else
						return DataTypes.IEEE754Float;
				}

				throw new InvalidOperationException("Invalid value type.");
			}
		}

		/// <summary>
		/// Single-owner lock shared by batches. Ownership is by reference identity of the caller
		/// and is re-entrant without counting, so one Release frees it however often the owner
		/// re-locked. TryLock, Release and HasLock all check state under internalLock.
		/// </summary>
		public class BatchLock : IDisposable
		{
			public object Master { get; private set; }
			public object Owner { get; private set; }

			public bool IsLocked => Owner != null;

			/// <summary>
			/// Tries to lock for a specific caller.
			/// Same callers will be able to re-lock.
			/// </summary>
			public bool TryLock(object caller)
			{
				lock (internalLock)
				{
					// HasLock takes internalLock again, which a C# lock allows on the thread that
					// already holds it.
					if (IsLocked && !HasLock(caller))
						return false;
					Owner = caller;
					return true;
				}
			}

			/// <summary>
			/// Releases the lock for a caller.
			/// </summary>
			/// <returns>True if caller had a lock and it was released.</returns>
			public bool Release(object caller)
			{
				lock (internalLock)
				{
					if (!HasLock(caller))
						return false;
					Owner = null;
					return true;
				}
			}

			public bool HasLock(object caller)
			{
				lock (internalLock)
				{
					return Owner == caller;
				}
			}

			object internalLock = new object();

			public void Dispose()
			{
				// Clears both master and owner, which leaves the lock free for the next TryLock.
				Master = null;
				Owner = null;
			}

			public BatchLock(object master)
			{
				Master = master;
			}

			public override string ToString()
			{
				return "Master: [" + Master.ToString() + " Owner: [" + Owner?.ToString() + "]]";
			}
		}

		/// <summary>
		/// Collects queries for one (bus, device) key and manages the optional shared lock;
		/// subclasses decide how the queries turn into commands.
		/// </summary>
		public abstract class ParameterBatchToSend<TQuery>
			where TQuery : ParameterQueryToSend
		{
			/// <summary>
			/// Sequential sending follows from having a lock. TryLock and Release require Lock to
			/// be set, while HasLock returns false without one.
			/// </summary>
			public bool SendSequential => Lock != null;
			public BatchLock Lock { get; set; }
			public bool HasLock => Lock?.HasLock(this) ?? false;
			/// <summary>
			/// Tries to lock the batch, so that no other command batch is allowed to send
			/// until this one has been released.
			/// Also lock is only set, if queries are available.
			/// </summary>
			/// <returns>True if lock was successful.</returns>
			public bool TryLock()
			{
				// An empty batch never takes the lock, so it cannot hold back other batches.
				if (NofQueries == 0)
					return false;

				return Lock.TryLock(this);
			}

			/// <summary>
			/// Release this lock, so that other batches are allowed to lock.
			/// </summary>
			/// <returns>True if this lock was released, false otherwise.</returns>
			public bool Release()
			{
				return Lock.Release(this);
			}

			public int BusNr => Key.Item1;

			public int DeviceID => Key.Item2;

			public Tuple<int, int> Key { get; private set; }

			public uint NofQueries => (uint)Queries.Count;

			protected List<TQuery> Queries { get; private set; } = new List<TQuery>();

			public ParameterBatchToSend(int bus, int deviceID)
			{
				Key = CreateKey(bus, deviceID);
			}

			public ParameterBatchToSend(TQuery query)
			{
				Key = CreateKey(query);
				AddQuery(query);
			}

			public ParameterBatchToSend(Tuple<int, int> key)
			{
				Key = key;
			}

			public static Tuple<int, int> CreateKey(int bus, int deviceID) => new Tuple<int, int>(bus, deviceID);

			public static Tuple<int, int> CreateKey(TQuery query)
			{
				// A null query gives the key (1, 0).
				return new Tuple<int, int>((query as ParameterQueryToSend)?.BusNr ?? 1, (query as ParameterQueryToSend)?.DeviceID ?? 0);
			}

			/// <summary>
			/// Rejects a query for a different device or bus with ArgumentOutOfRangeException,
			/// checking the device first. It returns false for null or for a query already
			/// contained, and in that case the earlier instance stays in the list.
			/// </summary>
			public virtual bool AddQuery(TQuery query)
			{
				if (query == null)
					return false;

				if (query.DeviceID != DeviceID)
					throw new ArgumentOutOfRangeException($"DeviceID is not {DeviceID}");
				if (query.BusNr != BusNr)
					throw new ArgumentOutOfRangeException($"Bus is not {BusNr}");
				if (!Queries.Contains(query))
				{
					Queries.Add(query);
					return true;
				}
				return false;
			}

			public void RemoveQuery(TQuery query)
			{
				if (query == null)
					return;

				if (Queries.Contains(query))
				{
					Queries.Remove(query);
				}
			}

			public virtual ParameterQueryToSend GetQuery(UATResponse response)
			{
				if (response == null)
					return null;

				return GetQuery(response.Action, response.ParNr);
			}

			public virtual ParameterQueryToSend GetQuery(int action, int parNr)
			{
				// Matches the first query with the same action and parNr; indexes are not compared
				// in this base version.
				return Queries.FirstOrDefault(a => a.Action == action && a.ParNr == parNr);
			}

			/// <summary>
			/// Remove all no read back queries that have been sent
			/// </summary>
			public void RemoveNoReadBackQueries()
			{
				// These queries expect no reply, so one recorded send attempt completes them.
				Queries.RemoveAll(a => a.NoReadBack && a.SendAttemptsCount > 0);
			}

			/// <summary>
			/// Removes all queries marked as optional
			/// </summary>
			public void RemoveOptionalQueries(int threashold = 2)
			{
				// Null entries are dropped too. With the default threshold, an optional query is
				// removed once it has been sent twice.
				Queries.RemoveAll(a => a == null || (a.IsOptional && a.SendAttemptsCount >= threashold));

				// An emptied batch hands the lock on; the pause runs only in that case.
				if (NofQueries == 0 && HasLock)
				{
					Release();
					// give handler the chance to handle callbacks before locking next batch
					Thread.Sleep(50);
				}
			}

			public void Clear()
			{
				Queries.Clear();
				// The lock is released only if this batch owns it, so clearing never frees another
				// batch's lock.
				if (HasLock)
				{
					Release();
				}
			}

			public virtual Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommandsPerBatch)
			{
				// The base version yields an empty queue, and subclasses append (command, queries)
				// pairs to it.
				return new Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>>();
			}

			/// <summary>
			/// Groups queries by send attempts. Example: attempt counts {0, 0, 1} give {0: [a, b],
			/// 1: [c]}.
			/// </summary>
			public Dictionary<int, IEnumerable<TQuery>> PendingQueries => Queries.GroupBy(a => a.SendAttemptsCount).ToDictionary(a => a.Key, b => b.AsEnumerable());
		}

		/// <summary>
		/// Adds a UAT version and batch logging on top of the generic batch.
		/// </summary>
		public abstract class UATBatchToSend : ParameterBatchToSend<UATParameterQueryToSend>
		{
			public virtual UATFormatVersions UATVersion { get; private set; }

			public int PendingCommands { get; set; }

			public long LockedUntil { get; set; }

			public UATBatchToSend(int bus, int deviceID, UATFormatVersions version)
				: base(bus, deviceID)
			{
				UATVersion = version;
			}

			public UATBatchToSend(UATParameterQueryToSend query)
				: base(query)
			{
				UATVersion = CommandUtil.ConvertUATVersionInt2Enum(query.UATVersion);
			}

			public virtual void WriteToLog()
			{
				StringBuilder sb = new StringBuilder();
				// Writes one header line and one send line per query as a single log entry.
				sb.AppendLine($"{UATVersion} Batch with {NofQueries} queries to Bus: {BusNr} Device: {DeviceID}");

				foreach (var item in Queries)
				{
					sb.AppendLine(item.GetSendLogString());
				}
				LogFileManager.Log(sb.TrimEnd().ToString());
			}

			public override string ToString()
			{
				return $"Bus: {BusNr} ID: {DeviceID} {UATVersion}";
			}
		}

		/// <summary>
		/// Batch for UAT versions 1–3; version 4 queries are refused.
		/// </summary>
		public class UATv1_3BatchToSend : UATBatchToSend
		{
			/// <summary>
			/// The version comes from the first query, or UATv0 when the batch is empty. The value
			/// passed to the base constructor is not what this getter reports.
			/// </summary>
			public override UATFormatVersions UATVersion => Queries.FirstOrDefault()?.UATVersionAsEnum ?? UATFormatVersions.UATv0;

			public UATv1_3BatchToSend(int bus, int deviceID)
				: base(bus, deviceID, UATFormatVersions.UATv0)
			{
				
			}

			/// <summary>
			/// Chains to the (bus, device) constructor and then adds the query, so the override's
			/// version 4 check applies.
			/// </summary>
			public UATv1_3BatchToSend(UATParameterQueryToSend query)
				: this(query.BusNr, query.DeviceID)
			{
				AddQuery(query);
			}

			public override bool AddQuery(UATParameterQueryToSend query)
			{
				if (CommandUtil.ConvertUATVersionInt2Enum(query.UATVersion) == UATFormatVersions.UATv4)
					throw new ArgumentException("UATv4 not supported");

				return base.AddQuery(query);
			}

			public override Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommandsPerBatch)
			{
				// Walks the queries in order and opens a UATv1_3BatchCommand whenever none is open
				// or the current one reports IsBatchFull; later queries are added to it. The first
				// command of each batch uses sendInBatchMode and later ones always true, and
				// read-only queries ask for a sending pause. Each queue item pairs the batch
				// command with the queries it carries, so replies can be matched back.
				Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> queue = base.CreateCommandQueue(sendInBatchMode, maxNumberOfCommandsPerBatch);
				Tuple<SMSCommand, List<ParameterQueryToSend>> commandAndQuery = null;
				UATBatchCommand command = null;

				foreach (UATParameterQueryToSend query in Queries)
				{
					if (command == null || command.IsBatchFull)
					{
						command = new UATv1_3BatchCommand(query.ToCommand(sendInBatchMode, query.ReadWriteMode == ReadWriteModes.ReadOnly), maxNumberOfCommandsPerBatch);
						commandAndQuery = new Tuple<SMSCommand, List<ParameterQueryToSend>>(command, new List<ParameterQueryToSend>());
						queue.Enqueue(commandAndQuery);
					}
					else
					{
						command.AddCommand(query.ToCommand(true, query.ReadWriteMode == ReadWriteModes.ReadOnly));
					}
					// Added after either branch, so the query joins the list of the command that
					// just received it.
					commandAndQuery.Item2.Add(query);
				}

				return queue;
			}
		}

		/// <summary>
		/// Batch that accepts only version 4 queries.
		/// </summary>
		public class UATv4BatchToSend : UATBatchToSend
		{
			public UATv4BatchToSend(int bus, int deviceID) :
				base(bus, deviceID, UATFormatVersions.UATv4)
			{

			}

			public UATv4BatchToSend(UATParameterQueryToSend query)
				: this(query.BusNr, query.DeviceID)
			{
				AddQuery(query);
			}

			public override bool AddQuery(UATParameterQueryToSend query)
			{
				// Compares the converted enum with this batch's UATv4, so a query of any other
				// version throws.
				if (CommandUtil.ConvertUATVersionInt2Enum(query.UATVersion) != UATVersion)
				{
					throw new ArgumentOutOfRangeException($"Query is not {UATVersion}.");
				}

				return base.AddQuery(query);
			}

			public override ParameterQueryToSend GetQuery(UATResponse response)
			{
				if (response == null)
				{
					return null;
				}

				// Version 4 replies are also matched on the two indexes, so queries for the same
				// action and parNr at different indexes stay distinct.
				return Queries.FirstOrDefault(a =>
					a?.Action == response.Action &&
					a.ParNr == response.ParNr &&
					a.UATv2Index1 == response.UATv2Index1 &&
					a.UATv2Index2 == response.UATv2Index2);
			}

		

			public override Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommands)
			{
				// Packs queries the same way as the version 1–3 batch, but no command asks for a
				// sending pause.
				Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> queue = base.CreateCommandQueue(sendInBatchMode, maxNumberOfCommands);
				Tuple<SMSCommand, List<ParameterQueryToSend>> commandAndQuery = null;
				UATv4BatchCommand command = null;

				foreach (UATParameterQueryToSend query in Queries)
				{
					if (command == null || command.IsBatchFull)
					{
						command = new UATv4BatchCommand(query.ToCommand(sendInBatchMode, false), maxNumberOfCommands);
						commandAndQuery = new Tuple<SMSCommand, List<ParameterQueryToSend>>(command, new List<ParameterQueryToSend>());
						queue.Enqueue(commandAndQuery);
					}
					else
					{
						command.AddCommand(query.ToCommand(true, false));
					}
					commandAndQuery.Item2.Add(query);
				}

				return queue;
			}
		}

		/// <summary>
		/// Carries several sensor position values in one query, with action and parNr both 255.
		/// Value holds the live dictionary, so values set later show up in the log output.
		/// ToCommand leaves ParValue unset for it.
		/// </summary>
		public class PositionQueryToSend : ParameterQueryToSend
		{
			private Dictionary<CommandUtil.SensorPositionSetupValues, float> settingsToSet;
			public PositionQueryToSend(int busNr, int deviceID, ReadWriteModes rwMode, string busString, string deviceString, bool noReadBack)
				: base(busNr, deviceID, POS_ACTION_MAGICNUMBER, POS_PARNR_MAGICNUMBER, null, rwMode, DataTypes.IEEE754Float, busString, deviceString, noReadBack)
			{
				settingsToSet = new Dictionary<CommandUtil.SensorPositionSetupValues, float>();
				Value = settingsToSet;
			}

			public void SetPositionValue(CommandUtil.SensorPositionSetupValues valueType, float value)
			{
				// Adds or overwrites, so the last value given for a setup key wins.
				if (!settingsToSet.ContainsKey(valueType))
				{
					settingsToSet.Add(valueType, value);
				}
				else
				{
					settingsToSet[valueType] = value;
				}
			}
		}

		/// <summary>
		/// Used to create commands from ParameterQueries
		/// </summary>
		[DebuggerDisplay("Action: {Action} ParNr: {ParNr} Value: {Value} - DeviceID: {DeviceID} Bus: {BusString}")]
		public class ParameterQueryToSend
		{
			public static void GetActionAndParNrFromQueryID(long queryID, out int busNr, out int deviceID, out int action, out int parNr)
			{
				// Reverses GetQueryID: bus from bits 32–47, device from 24–31, action from 8–23
				// and parNr from 0–7. Example: 0x105000A03 gives bus 1, device 5, action 10 and
				// parNr 3. Values only round-trip when they fit their field widths.
				busNr = Convert.ToInt32((queryID >> POS_PARTYPE_MAGICOFFSET) & 0xFFFF);
				deviceID = Convert.ToInt32((queryID >> 24) & 0xFF);
				action = Convert.ToInt32((queryID >> 8) & 0xFFFF);
				parNr = Convert.ToInt32(queryID & 0xFF);
			}

			public static long GetQueryID(int busNr, int deviceID, int action, int parNr)
			{
				// 8 bit (Nr) + 16 bit (Act) + 8 bit (DevID) + 16 bit (BusTyp) = 48 bit
				return ((long)busNr << POS_PARTYPE_MAGICOFFSET) + ((long)deviceID << 24) + (action << 8) + parNr;
			}

			public bool CheckQueryID(int busNr, int deviceID, int action, int parNr)
			{

				var queryID = 0L;
				// A query whose own DeviceID is 255 is checked with device 255 instead of the
				// reply's, so it matches replies from any device with the same bus, action and
				// parNr.
				if (DeviceID == POS_PARNR_MAGICNUMBER)
				{
					queryID = GetQueryID(busNr, POS_PARNR_MAGICNUMBER, action, parNr);
				}
				else
				{
					queryID = GetQueryID(busNr, deviceID, action, parNr);
				}

				return queryID == QueryID;
			}

			/// <param name="busNr">Value of BusType Enum</param>
			/// <param name="busString">How the bus is represented in the log</param>
			/// <param name="deviceString">The string representing the device id</param>
			/// <param name="noReadBack">Set this to true, if the device does not send any response at all</param>
			public ParameterQueryToSend(int busNr, int deviceID, int action, int parNr, object value, ReadWriteModes rwMode,
				DataTypes parDataType, string busString, string deviceString, bool noReadBack)
			{
				Action = action;
				ParNr = parNr;
				Value = value;
				ReadWriteMode = rwMode;
				// The DataTypes value is narrowed to a byte and reinterpreted as UATDataTypes;
				// ToCommand casts it back the same way.
				DataType = (UATDataTypes)(byte)parDataType;
				BusString = busString;
				BusNr = busNr;
				DeviceString = deviceString;
				NoReadBack = noReadBack;
				DeviceID = deviceID;
				// Computed once here; changing BusNr, DeviceID, Action or ParNr later does not
				// update it.
				QueryID = GetQueryID(busNr, DeviceID, Action, ParNr);
			}

			public long QueryID { get; set; }

			/// <summary>
			/// The action number
			/// </summary>
			public int Action { get; set; }

			/// <summary>
			/// The par number
			/// </summary>
			public int ParNr { get; set; }

			/// <summary>
			/// It should be possible to set this value to any basic type (e.g. int or float) as well as String.
			/// </summary>
			public object Value { get; set; }

			public string BusString { get; set; }

			public string DeviceString { get; set; }

			public ReadWriteModes ReadWriteMode { get; set; }

			public UATDataTypes DataType { get; set; }

			public bool NoReadBack { get; set; }

			public int DeviceID { get; set; }

			public int BusNr { get; set; }

			public bool IsOptional { get; set; }

			public int SendAttemptsCount { get; set; }

			public int FirstSendTick { get; set; } = int.MinValue;

			public virtual SMSCommand ToCommand(bool sendInBatchMode, bool forceSendingPause)
			{
				SMSCommand command;
				// Builds a plain, non-UAT command from the query's strings. The three listed
				// control data types produce no command and return null. The virtual CAN channel's
				// bus string is replaced by the virtual CAN name, and a position dictionary in
				// Value is not turned into ParValue.
				switch (DataType)
				{
					case UATDataTypes.StartSubMode:
					case UATDataTypes.SetupFinished:
					case UATDataTypes.ExecuteUpdate:
						return null;

					default:
						command = new SMSCommand
						{
							SendAsUAT = false,
							CANNumber = BusString == CommunicationUtils.CanString + CommunicationUtils.VirtualChannel.ToString() ? CommunicationUtils.VirtualCanString : BusString,
							DeviceNumber = DeviceString,
							ParAction = Action.ToString(),
							ParNumber = ParNr.ToString(),
							ParReadWrite = ReadWriteMode,
							SendInBatch = sendInBatchMode,
							ForceSendingPause = forceSendingPause
						};

						if (!(Value is Dictionary<CommandUtil.SensorPositionSetupValues, float>))
						{
							command.ParValue = Value.ToString();
						}

						command.Format = (DataTypes)(byte)DataType;
						command.SetCommandParameterType(-1);
						break;
				}

				return command;
			}

			public void WriteToLog()
			{
				LogFileManager.Log(GetSendLogString());
			}

			public virtual string GetSendLogString()
			{
				// The suffix records the attempt count and whether the query is optional.
				return getLogString("send", "Attempt " + SendAttemptsCount + (IsOptional ? ", Optional" : string.Empty));
			}

			public virtual string GetQueryLogString()
			{
				// Twelve hex digits cover the 48-bit query ID layout.
				return getLogString("queued", $"Query: 0x{QueryID:X12}");
			}

			public virtual string GetSkippedLogString(InterfaceID ifcID, int version)
			{
				// Marks a query that the given interface version does not support, with the
				// version shown as major.minor.
				return getLogString("xxx", $"not supported for {ifcID} v{VersionUtil.MajorVersion(version)}.{VersionUtil.MinorVersion(version)}");
			}

			protected virtual string getLogString(string action, string suffix)
			{
				var text = string.Empty;
				// Position queries print each setup value as key:value with two decimals followed
				// by "|"; other values use the padded value string.
				if (Action == POS_ACTION_MAGICNUMBER
					&& ParNr == POS_PARNR_MAGICNUMBER
					&& Value is Dictionary<CommandUtil.SensorPositionSetupValues, float> settings)
				{
					text += " ";
					foreach (var keys in settings.Keys)
					{
						text += keys.ToString() + ":" + settings[keys].ToString("F2") + "|";
					}
				}
				else
				{
					text = CommandUtil.GetValueString(Value).PadLeft(35);
				}

				return "Param " + action.PadRight(7) + '(' + CommandUtil.RWString(ReadWriteMode) + "):" + BusString.PadLeft(10) + @", Dev" + DeviceString.PadLeft(3) + @", Act" + Action.ToString().PadLeft(5) + @", Par" + ParNr.ToString().PadLeft(4) + @", Value" + text + (string.IsNullOrWhiteSpace(suffix) ? string.Empty : ", " + suffix);
			}

			public static void WriteToLog(string prefix, IEnumerable<ParameterQueryToSend> queries)
			{
				StringBuilder sb = new StringBuilder();
				// Logs a header with the query count and one send line per query as one entry;
				// queries is enumerated twice.
				sb.AppendLine($"{prefix}: Send batch with {queries.Count()} commands");
				foreach (var cmd in queries)
				{
					sb.AppendLine(cmd.GetSendLogString());
				}

				LogManager.Log(sb.TrimEnd().ToString());
			}
		}
	}
}
