/*
 * Turns SMS command definitions into CAN frames for sending and formats their values for display.
 * ParseCommand packs a classic command into one 8-byte frame with ident 1010. ParseUATCommand
 * routes FD and free commands to single-frame builders and version 4 and batch commands to the
 * batch classes. It builds versions 1 to 3 itself as 2 to 4 frames, using InitUATMessages, 10-bit
 * index packing and a CRC16 over the frame payloads. Helpers parse device strings, bus and device
 * numbers and bounded integers, and throw for values wider than their bit width.
 */
using System;
using System.Text;

namespace SmartFrame.Modules.View.SMSCommand
{
    using SmartFrame.App.Module.IO;
    using SmartFrame.App.Manager;
    using SmartFrame.Basic;
    using SmartFrame.Modules.View.SMSCommand.Properties;
    using SmartFrame.Util;
    using System.Collections.Generic;

    /// <summary>
    /// Has only static members, so every flag and default below is process-wide state shared by all
    /// callers.
    /// </summary>
    public static class CommandUtil
    {
        #region "Log"
        public static bool LogCmdSend = false;
        public static bool LogCmdRead = false;
        public static bool LogCmdAdd = false;
        #endregion

        #region "Konstanten"



        #region virtual CANBus

        /// <summary>
        /// getBusNo looks for this placeholder in an upper-cased copy of the definition, so a
        /// definition holding it in any letter case keeps the caller's bus number instead of
        /// parsing one.
        /// </summary>
        public const string BusMacro = "$CAN";
        
        /// <summary>
        /// getDevID looks for this placeholder in an upper-cased copy of the definition, so a
        /// definition holding it in any letter case returns the id passed in.
        /// </summary>
        public const string SensorIDMacro = "$SENSORID";


        public const string TMIBMacro = "$TMIB_Obsolete";

        public const string NoMatchMacro = "$SKIP_IT";


        public static string strCAN { get { return "CAN"; } }
        
		/// <summary>
		/// Appends the number to strCAN, e.g. Bus(2) gives "CAN2"; a negative number keeps its
		/// sign, so Bus(-1) gives "CAN-1".
		/// </summary>
		public static string Bus(int BusNr)
		{
			return strCAN + BusNr.ToString();
		}

        /// <summary>
        /// Members take their position as their numeric value (XPos is 0, Store is 17), so
        /// inserting or reordering entries shifts every value after them.
        /// </summary>
        public enum SensorPositionSetupValues
        {
            XPos,
            YPos,
            ZPos,
            ZPosGround,
            XYOri,
            XZOri,
            YZOri,
            CountryCoding,
            VersionNumber,
            // Values other versions of this enum add.
            RefPointDistX,
            COGX,
            COGY,
            MountingPointDistZ,
            HorAperture,
            VerAperture,
            RollAngle,
            Mount_Radar_Angel_INThorizonPlane,
            Store,
        };

        #endregion


        
        public const int MaxReasonableUATv4Commands = 8;

        /// <summary>
        /// Largest value a 10-bit UAT array index can hold, (1 &lt;&lt; 10) - 1; ParseUATCommand
        /// throws for any index above it.
        /// </summary>
        public const int MaxUATIndexValue = 1023;

        /// <summary>
        /// When true, InitUATMessages skips the hardware bus check and uses the bus number parsed
        /// from the command text as is.
        /// </summary>
        public static bool CheckBusDeviceInactive = false;

        #endregion

        #region

        /// <summary>
        /// Returns 0 for null or blank text and the given id when the text holds SensorIDMacro.
        /// Otherwise it returns the number ParseUtil.getNo reads from the upper-cased text, with
        /// negative results raised to 0.
        /// </summary>
        public static int getDevID(string definition, int id = 0)
        {
            
            if (string.IsNullOrWhiteSpace(definition))
            {
                return 0;
            }
            else
            {
                var devdef = definition.ToUpper();
                if (devdef.Contains(CommandUtil.SensorIDMacro) 
                    || devdef.Contains(CommandUtil.TMIBMacro)
                    )
                {
                    return id;
                }
                else
                {
                    id = SmartFrame.Basic.ParseUtil.getNo(devdef);
                    if (0 > id)
                    {
                        id = 0;
                    }
                }
            }
            return id;
        }

        
        /// <summary>
        /// Converts the text value to a boxed value of the type Format names, or returns null for
        /// formats not listed. For Int, values from Int32.MinValue to UInt32.MaxValue are accepted;
        /// anything outside throws an Exception with no message.
        /// </summary>
        public static object getParValue(SMSCommand commandToSend)
		{
			switch (commandToSend.Format)
			{
				case DataTypes.Int:
					Int64 l = SmartFrame.Util.HMIConverter.getInt64(commandToSend.ParValue);
					if ((l > UInt32.MaxValue) || (l < Int32.MinValue))
					{
						throw new Exception();
					}
					else if (l > Int32.MaxValue)
					{
						// Takes the first four bytes of the 64-bit value; on a little-endian
						// machine these are the low 32 bits, so 3000000000 becomes -1294967296 and
						// 4294967295 becomes -1.
						return BitConverter.ToInt32(BitConverter.GetBytes(l), 0);
					}
					else
                        return (Int32)l;
                case DataTypes.VirtualFloat:
					return CalcUtil.Float2FloatSMS(SmartFrame.Util.HMIConverter.getFloat(commandToSend.ParValue));
				case DataTypes.IEEE754Float:
					return SmartFrame.Util.HMIConverter.getFloat(commandToSend.ParValue);
			}
			return null;
		}

        /// <summary>
        /// The five listed formats give 0; every other format gives its enum value cast to byte,
        /// which keeps only the low 8 bits.
        /// </summary>
        public static byte getFormatByte(SMSCommand smsCommand)
        {
            switch (smsCommand.Format)
            {
                case DataTypes.Void:
                case DataTypes.ValueMap:
                case DataTypes.Unit:
                case DataTypes.Bus:
                case DataTypes.range:
                    return 0;
            }
            return (byte)smsCommand.Format;
        }

        /// <summary>
        /// Produces the value payload whose bytes 0 to 3 ParseCommand and ParseUATCommand copy into
        /// data bytes 4 to 7, in BitConverter's machine byte order. A null result for an unlisted
        /// format makes both callers return false.
        /// </summary>
        public static byte[] getValueBytes(SMSCommand smsCommand)
        {
            switch (smsCommand.Format)
            {
                case DataTypes.VirtualFloat:
                    try
                    {
                        return BitConverter.GetBytes(CalcUtil.Float2FloatSMS(SmartFrame.Util.HMIConverter.getFloat(smsCommand.ParValue)));
                    }
                    catch (OverflowException)
                    {
                        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 32, "Parameter Value"));
                    }
                case DataTypes.IEEE754Float:
                    return BitConverter.GetBytes(SmartFrame.Util.HMIConverter.getFloat(smsCommand.ParValue));
                // All listed integer formats are range-checked against 32 bits here, whatever
                // their nominal width, and always produce four bytes.
                case DataTypes.Int:
                case DataTypes.int8:
                case DataTypes.uint8:
                case DataTypes.int16:
                case DataTypes.uint16:
                case DataTypes.uint32:
                    int ival;
                    ParseToXBitValue(smsCommand.ParValue, out ival, 32, "Parameter Value");
                    return BitConverter.GetBytes(ival);
            }
            return null;
        }
        #endregion


		/// <summary>
		/// Backing field, read and written only through the clamped property below.
		/// </summary>
		static int defaultMaxNumberOfUATv4Commands = 8;
		/// <summary>
		/// Clamps to 1..MaxReasonableUATv4Commands on both write and read: setting 0 stores 1, and
		/// setting 20 stores 8.
		/// </summary>
		public static int DefaultMaxNumberOfUATv4Commands
		{
			set
			{
                defaultMaxNumberOfUATv4Commands = Math.Min(CommandUtil.MaxReasonableUATv4Commands, Math.Max(1, value));
			}
			get
			{
                return Math.Min(CommandUtil.MaxReasonableUATv4Commands, Math.Max(1, defaultMaxNumberOfUATv4Commands));
			}
		}
		
        #region

        /// <summary>
        /// Shows the indices as a bracketed list, each right-aligned in four characters. Version 2
        /// shows four indices, version 3 eight and version 4 two; any other version returns an
        /// empty string. Example: version 4 with 7 and 12 gives "[   7,   12]".
        /// </summary>
        public static string GetUATIndexString(int UATVersion, ushort i1 = 0, ushort i2 = 0, ushort i3 = 0, ushort i4 = 0, ushort i5 = 0, ushort i6 = 0, ushort i7 = 0, ushort i8 = 0)
		{
			switch (UATVersion)
			{
				case 2:
					return string.Format("[{0}, {1}, {2}, {3}]", i1.ToString().PadLeft(4),
						i2.ToString().PadLeft(4),
						i3.ToString().PadLeft(4),
						i4.ToString().PadLeft(4));
				case 3:
					return string.Format("[{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}]", i1.ToString().PadLeft(4),
						i2.ToString().PadLeft(4),
						i3.ToString().PadLeft(4),
						i4.ToString().PadLeft(4),
						i5.ToString().PadLeft(4),
						i6.ToString().PadLeft(4),
						i7.ToString().PadLeft(4),
						i8.ToString().PadLeft(4));
				case 4:
					return string.Format("[{0}, {1}]", i1.ToString().PadLeft(4),
						i2.ToString().PadLeft(4));
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Two-index form, identical in output to the version 4 case above.
		/// </summary>
		public static string GetUATIndexString(ushort i1=0, ushort i2=0)
		{
			return string.Format("[{0}, {1}]", i1.ToString().PadLeft(4),
				i2.ToString().PadLeft(4));
		}

		/// <summary>
		/// Puts the integer in an 11-character column and the float, with three decimals in the
		/// current culture, in a 15-character column, separated by " | ".
		/// </summary>
		private static string getValueString(Int64 intValue, float floatValue)
		{
			string sVal = intValue.ToString().PadLeft(11) + " | " + floatValue.ToString("F3").PadLeft(15);
			return sVal;
		}

		/// <summary>
		/// Returns strings unchanged and otherwise adds a type tag before the integer and float
		/// columns. Floats and doubles go through Convert.ToInt64, which rounds to the nearest even
		/// integer (2.5 gives 2) and throws for NaN or values outside the Int64 range. Null and
		/// other types get the int tag; null shows as 0.
		/// </summary>
		public static string GetValueString(object value)
		{
			if (value is string)
			{
				return value as string;
			}
            if ((value is float) || (value is double))
            {
                return " float" + getValueString(Convert.ToInt64(value), Convert.ToSingle(value));
            }
			if (value is UInt32)
			{
				return " uint " + getValueString(Convert.ToInt64(value), Convert.ToSingle(value));
			}
			return " int  " + getValueString(Convert.ToInt64(value), Convert.ToSingle(value));
		}

		/// <summary>
		/// Used when the caller has both numbers but no type; the result is tagged "any".
		/// </summary>
		public static string GetValueString(Int64 intValue, float floatValue)
		{
			string sVal = " any  " + getValueString(intValue, floatValue);
			return sVal;
		}
		
		/// <summary>
		/// Every known label is seven characters wide so columns line up; an unknown mode gives
		/// "??".
		/// </summary>
		public static string RWString(ReadWriteModes mode)
		{
			switch (mode)
			{
				case ReadWriteModes.ReadOnly:
					return "Par  R ";
				case ReadWriteModes.WriteRead:
					return "Par  RW";
				case ReadWriteModes.Write:
					return "Par   W";
			}
			return "??";
		}

	    /// <summary>
	    /// Parameter labels match RWString, and " Status" is padded to seven characters like the
	    /// rest.
	    /// </summary>
	    public static string MessageTypeString(MessageType type)
	    {
	    	switch (type)
	    	{
	    		case MessageType.Command:
	    			return "Command";
	    		case MessageType.Status:
	    			return " Status";
	    		case MessageType.ParameterRead:
	    			return "Par  R ";
	    		case MessageType.ParameterWriteRead:
	    			return "Par  RW";
	    		case MessageType.ParameterWrite:
	    			return "Par   W";
	    	}
	    	return "??";
	    }
        #endregion
        
		
		#region Coverting
		
		   #region
			/// <summary>
			/// Converts the number to CmdParameterTypes and passes it to the overload below. A
			/// number with no named member reaches that switch's default branch, so both ref values
			/// keep what the caller set.
			/// </summary>
			public static void DecodeParameterType( int parType, 
                                                    ref ReadWriteModes rwMode, 
                                                    ref DataTypes parDataType )
		   {
		       CmdParameterTypes parT;
		       try
		       {
		           parT = (CmdParameterTypes)parType;    
		       }
		       catch
		       {
		           parT = CmdParameterTypes.ReadInt;
		       }
		       DecodeParameterType(parT, ref rwMode, ref parDataType);
		   }

            /// <summary>
            /// Splits a parameter type into access mode and data type; the two Security1G read
            /// types map the same way as the plain reads. Unlisted types change nothing, so the
            /// caller's preset values remain.
            /// </summary>
            public static void DecodeParameterType( CmdParameterTypes parType, 
                                                    ref ReadWriteModes rwMode, 
                                                    ref DataTypes parDataType )
			{
				switch (parType)
				{
					case CmdParameterTypes.WriteInt:
						rwMode = ReadWriteModes.Write;
						parDataType = DataTypes.Int;
						break;
					case CmdParameterTypes.WriteVirtualFloat:
						rwMode = ReadWriteModes.Write;
						parDataType = DataTypes.VirtualFloat;
						break;
					case CmdParameterTypes.WriteIEEE754Float:
						rwMode = ReadWriteModes.Write;
						parDataType = DataTypes.IEEE754Float;
						break;
					case CmdParameterTypes.ReadInt:
						rwMode = ReadWriteModes.ReadOnly;
						parDataType = DataTypes.Int;
						break;
					case CmdParameterTypes.ReadVirtualFloat:
						rwMode = ReadWriteModes.ReadOnly;
						parDataType = DataTypes.VirtualFloat;
						break;
					case CmdParameterTypes.ReadIEEE754Float:
						rwMode = ReadWriteModes.ReadOnly;
						parDataType = DataTypes.IEEE754Float;
						break;
                    case CmdParameterTypes.ReadIntSecurity1G:
                        rwMode = ReadWriteModes.ReadOnly;
                        parDataType = DataTypes.Int;
                        break;
                    case CmdParameterTypes.ReadVirtualFloatSecurity1G:
                        rwMode = ReadWriteModes.ReadOnly;
                        parDataType = DataTypes.VirtualFloat;
                        break;
                    case CmdParameterTypes.WriteReadInt:
						rwMode = ReadWriteModes.WriteRead;
						parDataType = DataTypes.Int;
						break;
					case CmdParameterTypes.WriteReadVirtualFloat:
						rwMode = ReadWriteModes.WriteRead;
						parDataType = DataTypes.VirtualFloat;
						break;
					case CmdParameterTypes.WriteReadIEEE754Float:
						rwMode = ReadWriteModes.WriteRead;
						parDataType = DataTypes.IEEE754Float;
						break;
					default:
						break;
				}
			}
		   #endregion
		

            /// <summary>
            /// Returns only the version number; the frame count is discarded.
            /// </summary>
            public static int ConvertUATVersionEnum2Int(UATFormatVersions UATv)
		   {
		       int UATvInt;
		       int dummy;
		       ConvertUATVersionEnum2Int(UATv, out UATvInt, out dummy);
		       return UATvInt;
		   }
		
		 /// <summary>
		 /// Gives the version number and the frame count: version 1 uses 2 frames, 2 uses 3, 3 uses
		 /// 4 and 4 uses 3. Any enum value not named is treated as version 1. ParseUATCommand sizes
		 /// its array for versions 1 to 3 from this count.
		 /// </summary>
		 public static void ConvertUATVersionEnum2Int(UATFormatVersions UATv, out int UATvInt, out int nrCANMessages)
			{
				switch (UATv)
				{
					case UATFormatVersions.UATv1:
					default:
						UATvInt = 1;
						nrCANMessages = 2;
						break;
					case UATFormatVersions.UATv2:
						UATvInt = 2;
						nrCANMessages = 3;
						break;
					case UATFormatVersions.UATv3:
						UATvInt = 3;
						nrCANMessages = 4;
						break;
					case UATFormatVersions.UATv4:
						UATvInt = 4;
						nrCANMessages = 3;
						break;
				}
			}
		
		
            public static UATFormatVersions ConvertUATVersionInt2Enum(int UATvInt)
			{
                UATFormatVersions UATvType;
                int dummy;
                ConvertUATVersionInt2Enum(UATvInt, out UATvType, out dummy);
				return UATvType;
			}

           /// <summary>
           /// Inverse mapping; every integer other than 2, 3 or 4 gives version 1 with 2 frames.
           /// </summary>
           public static void ConvertUATVersionInt2Enum(int UATvInt, out UATFormatVersions UATv, out int nrCANMessages)
			{
				switch (UATvInt)
				{
					case 1:
					default:
						UATv = UATFormatVersions.UATv1;
						nrCANMessages = 2;
						break;
					case 2:
						UATv = UATFormatVersions.UATv2;
						nrCANMessages = 3;
						break;
					case 3:
						UATv = UATFormatVersions.UATv3;
						nrCANMessages = 4;
						break;
					case 4:
						UATv = UATFormatVersions.UATv4;
						nrCANMessages = 3;
						break;
				}
			}


		
		#region
		/// <summary>
		/// Reads the text with HMIConverter.getUInt32 and throws for values above 255; otherwise it
		/// stores the byte and returns true, so it never returns false.
		/// </summary>
		public static bool ParseToByte(string p, out byte byteValue)
        {
            uint ival = SmartFrame.Util.HMIConverter.getUInt32(p, 0u);
            if (ival > 255)
            {
                throw new Exception(Resources.error_ValueToHigh);
            }
            byteValue = Convert.ToByte(ival);
            return true;
        }

		    /// <summary>
		    /// Checks the value against the largest unsigned number of bitCount bits and packs it
		    /// into an int; widths above 32 become 32. With 10 bits the limit is (1 &lt;&lt; 10) -
		    /// 1 = 1023, so 1024 throws. Negative inputs are not range-checked and come back as the
		    /// same negative int.
		    /// </summary>
		    public static bool ParseToXBitValue(string p, out int intValue, int bitCount, string valueName)
			{
			   if(bitCount>32)
			      bitCount = 32;
                Int64 ival = SmartFrame.Util.HMIConverter.getInt64(p, 0L);
                Int64 maxVal = (1L << bitCount) - 1L;
                if (ival > maxVal)
                {
                    throw new Exception(string.Format(Resources.error_ValueToHighBitX, bitCount, valueName));
                }
                // Values from 2^31 to 2^32 - 1 cannot be cast to int, so their bits are
                // reinterpreted instead; 4294967295 becomes -1 on a little-endian machine.
                if ((bitCount == 32) && (ival > Int32.MaxValue))
                {
                    intValue = BitConverter.ToInt32(BitConverter.GetBytes(ival), 0);
                }
                else
                {
                    intValue = (int)ival;
                }
                return true;
			}
		#endregion
		
		
		#region
		/// <summary>
		/// Convenience overloads that start every flag as false and discard them afterwards.
		/// </summary>
		public static byte ParseDeviceNumber(string deviceString)
		{
			bool forBumper = false;
			bool forEthernut = false;
			return ParseDeviceNumber(deviceString, ref forBumper, ref forEthernut);
		}

		public static byte ParseDeviceNumber(string deviceString, ref bool forBumper, ref bool forEthernut)
		{
			bool forTMIB = false;
			return ParseDeviceNumber(deviceString, ref forBumper, ref forEthernut, ref forTMIB);
		}
		
		/// <summary>
		/// Tests the markers in the order written and stops at the first match, so a string holding
		/// several markers takes the earliest branch. "broadcast" gives 255, and the two name
		/// prefixes give 0 with forBumper or forEthernut set. A plain "TMIB" gives 250. forBumper
		/// is reset on entry, but forEthernut and forTMIB are only ever set to true.
		/// </summary>
		public static byte ParseDeviceNumber(string deviceString, ref bool forBumper, ref bool forEthernut, ref bool forTMIB)
		{
			forBumper = false; // default: no name (or 0) given for device
			byte deviceByte = 0;
			if (deviceString.StartsWith("broadcast"))
			{
				deviceByte = 0xFF;
			}
			else if (deviceString.StartsWith("TrackingController"))
			{
				deviceByte = 0; 
				forBumper = true;
			}
			else if (deviceString.StartsWith("Ethernut"))
			{
				deviceByte = 0;
				forEthernut = true;
			}
			else if (deviceString.Contains(SmartFrame.App.Properties.Brand.Translate("UMRR")))
			{
				// Parses only the leading characters: one here, two and three in the next
				// branches. byte.Parse throws if they are not digits, and Substring throws if the
				// string is too short; neither error is caught.
				deviceByte = byte.Parse(deviceString.Substring(0, 1));
			}
			else if (deviceString.Contains("UMRNEW"))
			{
				deviceByte = byte.Parse(deviceString.Substring(0, 2));
				forTMIB = true;
			}
			else if (deviceString.Contains("(TMIB)"))
			{
				deviceByte = byte.Parse(deviceString.Substring(0, 3));
				forTMIB = true;
			}
			else if (deviceString.Contains("TMIB"))
			{
				deviceByte = 250;
				forTMIB = true;
			}
			else
			{
				try
				{
					// Any text that is not a whole number from 0 to 255 gives 0 and sets forTMIB.
					deviceByte = byte.Parse(deviceString);
				}
				catch
				{
					deviceByte = 0;
					forTMIB = true;
				}
			}
			return deviceByte;
		}
		#endregion
		
		
		#region

        /// <summary>
        /// Works like getDevID but with 1 as the floor: blank text gives 1, text holding BusMacro
        /// keeps busNo, and a parsed number below 1 becomes 1.
        /// </summary>
        public static int getBusNo(string definition, int busNo = 1)
        {

            if (string.IsNullOrWhiteSpace(definition))
            {
                return 1;
            }
            else
            {
                var devdef = definition.ToUpper();
                if (devdef.Contains(CommandUtil.BusMacro))
                {
                    return busNo;
                }
                else
                {
                    busNo = SmartFrame.Basic.ParseUtil.getNo(devdef);
                    if (1 > busNo)
                    {
                        busNo = 1;
                    }
                }
            }
            return busNo;
        }
        
        /// <summary>
        /// Fills one caller-allocated 8-byte frame with ident 1010. Byte 0 holds the device, byte 1
        /// the parameter number, byte 2 the parameter type, byte 3 the action and bytes 4 to 7 the
        /// value. When checkDeviceIDAndCAN is false, byte 0, the read-return code, the pause flag
        /// and the bus keep the values the caller set. Range errors throw from the parsers rather
        /// than returning false.
        /// </summary>
        public static bool ParseCommand(SMSCommand smsCommand, 
			                                           CANData canDataToSend,
			                                           bool checkDeviceIDAndCAN,
			                                           bool checkParameterType)
		{
			canDataToSend.Ident = 1010;
			canDataToSend.DataLength = 8;
			
			bool forBumper = false;
			bool forEthernut = false;
			if (checkDeviceIDAndCAN)
			{
				canDataToSend.Data[0] = ParseDeviceNumber(smsCommand.DeviceNumber, ref forBumper, ref forEthernut);
				// ReadReturnValue is 0 for the "TrackingController" prefix, 2 for the second name
				// prefix and 1 otherwise, plus 10 for batch sending; a numbered device in a batch
				// gets 11.
				if (forBumper)
				{
					canDataToSend.ReadReturnValue = 0;
				}
				else if (forEthernut)
				{
					canDataToSend.ReadReturnValue = 2;
				}
				else
				{
					canDataToSend.ReadReturnValue = 1;
				}
				if (smsCommand.SendInBatch)
				{
					canDataToSend.ReadReturnValue += 10;
				}
				canDataToSend.ForceSendingPause = smsCommand.ForceSendingPause;
			}

            // The out argument writes the parsed byte directly into data byte 1.
            if (!ParseToByte(smsCommand.ParNumber, out canDataToSend.Data[1]))
			{
				return false;
			}
			
			if (checkParameterType)
			{
				// Runs before ParType is read on the next lines, so any change it makes to the
				// command reaches byte 2.
				smsCommand.SetCommandParameterType(-1);
			}
            byte parType = smsCommand.ParType;
            canDataToSend.Data[2] = parType;
			
			if (!ParseToByte(smsCommand.ParAction, out canDataToSend.Data[3]))
			{
				return false;
			}
			
            byte[] valueBytes = getValueBytes(smsCommand);
            if (valueBytes == null)
            {
                return false;
            }
            canDataToSend.CanMessageType = CANMessageType.Undefined;

            canDataToSend.Data[4] = valueBytes[0];
            canDataToSend.Data[5] = valueBytes[1];
            canDataToSend.Data[6] = valueBytes[2];
            canDataToSend.Data[7] = valueBytes[3];
			
			if (checkDeviceIDAndCAN)
			{
				int canID = 0;
                int localCanID = 0;
				string canName = smsCommand.CANNumber.ToString();
                // CheckCAN resolves the bus name into a channel id and a local id. A failed check
                // is still accepted when the resolved id is at or above
                // CommunicationUtils.VirtualChannel.
                if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(canName, ref canID, ref localCanID))
                {
                    if (canID < CommunicationUtils.VirtualChannel)
                        return false;
                }
				// For the "TrackingController" prefix on local bus 1, parameter types 2 and 3 in
				// byte 2 are shifted to 4 and 5; other types are left as they are.
				if ((forBumper) && (localCanID == 1))
				{
					if ((canDataToSend.Data[2] > 1)
					    && (canDataToSend.Data[2] < 4))
					{
						canDataToSend.Data[2] += 2;
					}
				}
				canDataToSend.CAN = canID;
			}
			return true;
		}
		
		/// <summary>
		/// Builds one CANFDData frame of smsCommand.Length bytes from the command's own ident and
		/// raw FDData, without the parameter layout. The out array is assigned before any check, so
		/// a false return still hands back the partly filled frame. ParseDeviceNumber still runs,
		/// so a malformed device string throws here. A negative ident returns false.
		/// </summary>
		public static bool ParseFDCommand(SMSCommand smsCommand,
			out CANData[] canDataMessagesToSend)
        {

            var canDataFD = new CANFDData(smsCommand.Length); // needed for returning

            canDataMessagesToSend = new CANData[] { canDataFD };

            bool forBumper = false;
            bool forEthernut = false;
            ParseDeviceNumber(smsCommand.DeviceNumber, ref forBumper, ref forEthernut);

            int canID = 0;
            int localCanID = 0;
            string canName = smsCommand.CANNumber.ToString();
            if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(canName, ref canID, ref localCanID))
            {
                if (canID < CommunicationUtils.VirtualChannel)
                    return false;
            }

            int ident = smsCommand.Ident;
            if(0>ident)
            {
                return false;
            }
            canDataFD.Ident = (UInt32)Convert.ToUInt32(ident);

            canDataFD.CAN = canID;
          
            // Copies Length bytes; Buffer.BlockCopy throws if FDData or the frame's data is
            // shorter than that.
            Buffer.BlockCopy(smsCommand.FDData, 0, canDataFD.Data, 0, smsCommand.Length);

            return true;
        }
        /// <summary>
        /// Same steps as ParseFDCommand, but produces a classic CANData sized by Length.
        /// </summary>
        public static bool ParseFreeCommand(SMSCommand smsCommand,
out CANData[] canDataMessagesToSend)
        {

            var canDataFD = new CANData(smsCommand.Length); // needed for returning

            canDataMessagesToSend = new CANData[] { canDataFD };

            bool forBumper = false;
            bool forEthernut = false;
            ParseDeviceNumber(smsCommand.DeviceNumber, ref forBumper, ref forEthernut);

            int canID = 0;
            int localCanID = 0;
            string canName = smsCommand.CANNumber.ToString();
            if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(canName, ref canID, ref localCanID))
            {
                if (canID < CommunicationUtils.VirtualChannel)
                    return false;
            }

            int ident = smsCommand.Ident;
            if (0 > ident)
            {
                return false;
            }
            canDataFD.Ident = (UInt32)Convert.ToUInt32(ident);

            canDataFD.CAN = canID;

            Buffer.BlockCopy(smsCommand.FDData, 0, canDataFD.Data, 0, smsCommand.Length);

            return true;
        }

        /// <summary>
        /// FD is checked before free, and both before the UAT version, so a command flagged for FD
        /// is never built as UAT frames.
        /// </summary>
        public static bool ParseUATCommand(SMSCommand smsCommand,
			out CANData[] canDataMessagesToSend)
		{
            if (smsCommand.SendAsFD)
            {
                return ParseFDCommand(smsCommand,
            out canDataMessagesToSend);
            }
            if (smsCommand.SendAsFree)
            {
                return ParseFreeCommand(smsCommand,
            out canDataMessagesToSend);
            }

            if (smsCommand.UATFormatVersion == UATFormatVersions.UATv4)
			{
                if (smsCommand is UATv4BatchCommand)
                {
                    return ParseUATBatchCommand(smsCommand as UATv4BatchCommand, out canDataMessagesToSend);
                }
                else
                {
                    return ParseUATv4Command(smsCommand, out canDataMessagesToSend);
                }
			}
            // Batch commands of versions 1 to 3 return here, before the frame count is looked up.
            if (smsCommand is UATv1_3BatchCommand)
            {
                return ParseUATBatchCommand(smsCommand as UATv1_3BatchCommand, out canDataMessagesToSend);
            }
			
			int UATvInt;
			int nrCAN;
			ConvertUATVersionEnum2Int(smsCommand.UATFormatVersion, out UATvInt, out nrCAN);
			
			
			canDataMessagesToSend = new CANData[nrCAN];
			
            int parameterNumber;
            // Parameter numbers are limited to 10 bits (0 to 1023); larger values throw.
            ParseToXBitValue(smsCommand.ParNumber,
			                 out parameterNumber, 
			                 10, 
			                 "Parameter Number");
			
			
			bool forBumper = false;
			bool forEthernut = false;
			byte deviceByte = ParseDeviceNumber(smsCommand.DeviceNumber, 
			                                    ref forBumper, 
			                                    ref forEthernut);
            byte parType = smsCommand.ParType; 
			
			int canID = 0;
            int localCanID = 0;
            string canName = smsCommand.CANNumber.ToString();
            if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(canName, ref canID, ref localCanID))
            {
                if (canID < CommunicationUtils.VirtualChannel)
                    return false;
            }
			
			// Allocates every frame and writes its header bytes 0 to 3. This must run before the
			// Data writes below and before the CRC, which covers those header bytes.
			if (!InitUATMessages(canDataMessagesToSend, smsCommand))
			{
				return false;
			}
			// Frame 0 combines the low 6 bits of the parameter type with the 10-bit parameter
			// number: the number's low 2 bits fill bits 6 and 7 of byte 4, and its upper 8 bits
			// fill byte 5. Example: type 5 and number 513 give byte 4 = 5 + (1 << 6) = 69 and byte
			// 5 = 513 >> 2 = 128.
			canDataMessagesToSend[0].Data[4] = (Byte)((0x3F & parType) + ((0x3 & parameterNumber) << 6));
			canDataMessagesToSend[0].Data[5] = (Byte)((0xFF) & (parameterNumber >> 2));
			// InitUATMessages sets a version byte only in frame 0, so byte 3 of frame 1 is written
			// here with the device byte.
			canDataMessagesToSend[1].Data[3] = deviceByte;

            byte[] valueBytes = getValueBytes(smsCommand);
            if (valueBytes == null)
            {
                return false;
            }
            canDataMessagesToSend[1].Data[4] = valueBytes[0];
            canDataMessagesToSend[1].Data[5] = valueBytes[1];
            canDataMessagesToSend[1].Data[6] = valueBytes[2];
            canDataMessagesToSend[1].Data[7] = valueBytes[3];

			
			
			// Collects the bytes the CRC covers: frame 0 minus bytes 6 and 7, which later receive
			// the CRC itself, then all eight bytes of each later frame in order.
			List<Byte> lb = new List<Byte>();
			lb.AddRange(canDataMessagesToSend[0].Data);
            lb.RemoveRange(6, 2); // remove specific CHECK1UAT1 (6 and 7)
            lb.AddRange(canDataMessagesToSend[1].Data);
			
			if (UATvInt == 2 || UATvInt == 3)
			{
			    
			    // Each index must fit in 10 bits; checking before packing matters because the
			    // masks below would otherwise drop high bits without notice.
			    if (smsCommand.UATv2Index1 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 1"));
			    }
			    if (smsCommand.UATv2Index2 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 2"));
			    }
			    if (smsCommand.UATv2Index3 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 3"));
			    }
			    if (smsCommand.UATv2Index4 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 4"));
			    }
			    
				// Four 10-bit indices fill 40 bits over bytes 3 to 7, least significant bit first:
				// index 1 takes bits 0 to 9, index 2 bits 10 to 19, index 3 bits 20 to 29 and
				// index 4 bits 30 to 39. Indices 1, 2, 3, 4 give bytes 1, 8, 48, 0, 1.
				canDataMessagesToSend[2].Data[3] = (Byte)(0xFF & smsCommand.UATv2Index1); // First Byte
				canDataMessagesToSend[2].Data[4] = (Byte)((0x03 & (smsCommand.UATv2Index1 >> 8)) + (0xFC & (smsCommand.UATv2Index2 << 2))); // Second Byte
				canDataMessagesToSend[2].Data[5] = (Byte)((0x0F & (smsCommand.UATv2Index2 >> 6)) + (0xF0 & (smsCommand.UATv2Index3 << 4))); // Third Byte
				canDataMessagesToSend[2].Data[6] = (Byte)((0x3F & (smsCommand.UATv2Index3 >> 4)) + ((0x3 & smsCommand.UATv2Index4) << 6)); // Fourth Byte
				canDataMessagesToSend[2].Data[7] = (Byte)((0xFF) & (smsCommand.UATv2Index4 >> 2)); // Fifth Byte
				lb.AddRange(canDataMessagesToSend[2].Data);
			}
			
			if (UATvInt == 3)
			{
			    
			    if (smsCommand.UATv3Index5 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 5"));
			    }
			    if (smsCommand.UATv3Index6 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 6"));
			    }
			    if (smsCommand.UATv3Index7 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 7"));
			    }
			    if (smsCommand.UATv3Index8 > CommandUtil.MaxUATIndexValue)
			    {
			        throw new Exception(string.Format(Resources.error_ValueToHighBitX, 10, "UAT Array Index 8"));
			    }
			    
				// Same packing for indices 5 to 8, in frame 3.
				canDataMessagesToSend[3].Data[3] = (Byte)(0xFF & smsCommand.UATv3Index5); // First Byte
				canDataMessagesToSend[3].Data[4] = (Byte)((0x03 & (smsCommand.UATv3Index5 >> 8)) + (0xFC & (smsCommand.UATv3Index6 << 2))); // Second Byte
				canDataMessagesToSend[3].Data[5] = (Byte)((0x0F & (smsCommand.UATv3Index6 >> 6)) + (0xF0 & (smsCommand.UATv3Index7 << 4))); // Third Byte
				canDataMessagesToSend[3].Data[6] = (Byte)((0x3F & (smsCommand.UATv3Index7 >> 4)) + ((0x3 & smsCommand.UATv3Index8) << 6)); // Fourth Byte
				canDataMessagesToSend[3].Data[7] = (Byte)((0xFF) & (smsCommand.UATv3Index8 >> 2)); // Fifth Byte
				lb.AddRange(canDataMessagesToSend[3].Data);
			}
			
            // Computed last because its input includes every frame's bytes; the result is stored
            // low byte first in frame 0 bytes 6 and 7.
            UInt16 crc16 = LegacyCRC.CalcCRC16(lb);
		    canDataMessagesToSend[0].Data[6] = (Byte)(0xFF & crc16);
			crc16 >>= 8;
			canDataMessagesToSend[0].Data[7] = (Byte)(0xFF & crc16);
			      
            return true;
		}

        /// <summary>
        /// Delegates to the command's own ParseToCAN; a null command and a null result both give
        /// false.
        /// </summary>
        private static bool ParseUATBatchCommand(UATBatchCommand batchCommand, out CANData[] canDataMessagesToSend)
        {
            canDataMessagesToSend = null;
            if (batchCommand == null)
            {
                return false;
            }
            canDataMessagesToSend = batchCommand.ParseToCAN();
            return (canDataMessagesToSend != null);
        }

        /// <summary>
        /// Wraps a single version 4 command in a UATv4BatchCommand, so single and batch version 4
        /// commands go through the same builder.
        /// </summary>
        private static bool ParseUATv4Command(SMSCommand smsCommand, out CANData[] canDataMessagesToSend)
        {
            canDataMessagesToSend = null;
            if (smsCommand == null)
            {
                return false;
            }
            return ParseUATBatchCommand( new UATv4BatchCommand(smsCommand),
                out canDataMessagesToSend);
        }

        /// <summary>
        /// Returns the command's ParseToPort result; a null batchCommand throws
        /// NullReferenceException here.
        /// </summary>
        public static SFDataItem ParseUATBatchCommand(UATBatchCommand batchCommand)
        {
            return batchCommand.ParseToPort();
        }
		
        /// <summary>
        /// Fills every frame with the same ident 1019, bus, length 8 and the 16-bit action ID
        /// (little-endian, bytes 0-1), with the frame index in byte 2. Only the last frame is
        /// marked UATLastMessage and carries the sending pause. Frame 0 byte 3 holds the UAT version
        /// number. An empty array throws when the last element is accessed.
        /// </summary>
        public static bool InitUATMessages(CANData[] messages, SMSCommand command)
		{
            int cmdAction;
            // Action IDs above 16 bits (65535) throw before any frame is created.
            ParseToXBitValue(command.ParAction, out cmdAction, 16, "Universal Action ID");

            // The bus number parsed from CANNumber is the starting value, passed by ref to
            // CheckCAN; when CheckBusDeviceInactive is true it is used unchanged.
            int canID = getBusNo(command.CANNumber, 1);
            int localCanID = 0;

            if (!CommandUtil.CheckBusDeviceInactive)
            {
                if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(command.CANNumber, ref canID, ref localCanID))
                {
                    if(canID<CommunicationUtils.VirtualChannel)
                        return false;
                }
            }
			
			for (int i = 0; i < messages.Length; i++)
			{
				// Each slot gets a new CANData, so any object the caller placed in the array is
				// replaced.
				messages[i] = new CANData();
				messages[i].Ident = 1019;
				messages[i].CAN = canID;
				messages[i].DataLength = 8;

                int cmdActionInt = cmdAction;
				messages[i].Data[0] = (Byte)(0xFF & cmdActionInt);
                cmdActionInt >>= 8;
				messages[i].Data[1] = (Byte)(0xFF & cmdActionInt);
				messages[i].Data[2] = (Byte)(i);

			}
			messages[messages.Length - 1].CanMessageType = CANMessageType.UATLastMessage;
			messages[messages.Length - 1].ForceSendingPause = command.ForceSendingPause;
			
			messages[0].Data[3] = (Byte)ConvertUATVersionEnum2Int(command.UATFormatVersion);
			return true;
		}
		
		#endregion
		#endregion
	}
}
