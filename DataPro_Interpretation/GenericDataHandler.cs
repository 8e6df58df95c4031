/*
 * Turns interpreted CAN parameter responses into flat callback arguments. Each public handler has
 * two overloads. One takes the whole InterpretedCANData and picks the channel of the triggered
 * sensor. The other takes that channel directly, reads named values, converts them and invokes the
 * caller's callback. It returns false as soon as a required value is missing or any exception is
 * thrown. HandleResponse2G and HandleUATResponse share getResponseValue to choose the value field
 * from the parameter type, and that helper logs unusual types through LogUnreasonableResponse.
 * HandleUATv4Response uses getValue to build a typed value object for each target.
 */
using System;
using System.Linq;

using SmartFrame;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation {
  public static class GenericDataHandler {
    /// <summary>
    /// Callback which handles the parameter
    /// </summary>
    /// <param name="busNr">CAN-Bus where the response was received.</param>
    /// <param name="deviceID">Device ID of the device that has sent the response.</param>
    /// <param name="action">Parameter action as received in the response.</param>
    /// <param name="parNr">Number of the received parameter.</param>
    /// <param name="parType">Parameter type of the received parameter.</param>
    /// <param name="parIntValue">Value of the received paramter if it is an int parameter, otherwise 0.</param>
    /// <param name="parFloatValue">Value of the received paramter if it is an float parameter, otherwise 0.</param>
    /// <param name="parFound">Indicates wether the received parameter was found in the target device.</param>
    public delegate void ParameterReceived(int busNr, int deviceID, int action, int parNr, int parType, int parIntValue, float parFloatValue, int parFound);
    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleResponse(InterpretedCANData Data, ParameterReceived callback)
      => HandleResponse(Data.SensorList[Data.TriggeredSensorID], callback);

    /// <returns>true if interpretation was successful, false otherwise</returns>  
    public static bool HandleResponse(IInterpretedChannel channel, ParameterReceived callback) {
      // Any exception from a conversion or from the callback itself is swallowed, and the method
      // returns false, even if the callback had already run.
      try {
        object devIdObj;
        // Each lookup passes both spellings of the field name, so responses using either naming
        // scheme are accepted; the two value fields below have one name each.
        if (null == (devIdObj = channel.GetValue("DeviceID", "Device_ID")))
          return false;
        int devID = Convert.ToInt32(devIdObj);

        object actionObj;
        if (null == (actionObj = channel.GetValue("ParAction", "Par_Action")))
          return false;
        int parAction = Convert.ToInt32(actionObj);

        object parNrObj;
        if (null == (parNrObj = channel.GetValue("ParNo", "Par_Nr")))
          return false;
        int parNr = Convert.ToInt32(parNrObj);

        object parTypeObj;
        if (null == (parTypeObj = channel.GetValue("ParType", "Par_Type")))
          return false;
        int parType = Convert.ToInt32(parTypeObj);

        object fValueObj;
        if (null == (fValueObj = channel.GetValue("Par_Value_as_float")))
          return false;
        float parValueFloat = Convert.ToSingle(fValueObj);

        object iValueObj;
        if (null == (iValueObj = channel.GetValue("Par_Value_as_i32")))
          return false;
        // The int value stays 0 unless the raw object is an int or a uint no larger than
        // int.MaxValue. For example, a uint of 4294967295 or a boxed long leaves it 0, while the
        // float value still comes from its own field.
        int parValueInt = 0;
        if (iValueObj is int || (iValueObj is uint uVal && uVal <= int.MaxValue)) {

          try {
            parValueInt = Convert.ToInt32(iValueObj);
          }
          catch (OverflowException) {
          }
        }

        // The final argument reports the parameter as found, because this response layout carries
        // no found flag.
        callback(channel.Bus, devID, parAction, parNr, parType, parValueInt, parValueFloat, 1);
        return true;
      }
      catch {
      }
      return false;
    }

    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleResponse2G(InterpretedCANData Data, ParameterReceived callback)
      => HandleResponse2G(Data.SensorList[Data.TriggeredSensorID], callback);

    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleResponse2G(IInterpretedChannel channel, ParameterReceived callback) {
      if (null == channel || null == callback)
        return false;
      try {
        // These two values are passed by ref and shared across targets. Every successful path of
        // getResponseValue overwrites both, so a callback never sees values left from an earlier
        // target.
        int parIntValue = 0;
        float parFloatValue = 0;
        // One callback runs per target. If a later target lacks a field, the method returns false
        // after the earlier callbacks have already run. With no targets it returns true and calls
        // nothing.
        foreach (IInterpretedTarget target in channel.Targets) {
          object deviceIdObj = null;
          // The device ID comes from the channel, so it is the same for every target. deviceIdObj
          // is then reused as scratch space for each target field.
          if (!channel.GetValue(out deviceIdObj, "Device_ID")) {
            return false;
          }
          int devID = Convert.ToInt32(deviceIdObj);

          if (!target.GetValue(out deviceIdObj, "u16_par_found")) {
            return false;
          }
          var found = Convert.ToInt32(deviceIdObj);
          if (!target.GetValue(out deviceIdObj, "ParType", "u16_partype")) {
            return false;
          }
          int parType = Convert.ToInt32(deviceIdObj);

          if (!target.GetValue(out deviceIdObj, "ParAction", "u16_action")) {
            return false;
          }
          int parAction = Convert.ToInt32(deviceIdObj);
          if (!target.GetValue(out deviceIdObj, "ParNo", "u16_parnumber")) {
            return false;
          }
          int parNr = Convert.ToInt32(deviceIdObj);
          // false marks this as a non-UAT response for logging. The target device ID is omitted,
          // so it defaults to -1 and log lines name no target.
          if (!getResponseValue(target, channel.Bus, devID, parAction, parNr, parType, false, ref parIntValue, ref parFloatValue)) {
            return false;
          }

          callback(channel.Bus, devID, parAction, parNr, parType, parIntValue, parFloatValue, found);
        }
        return true;
      }
      catch {
      }
      return false;
    }

    /// <summary>
    /// Callback which handles the UAT parameters
    /// </summary>
    /// <param name="busNr">CAN-Bus where the response was received.</param>
    /// <param name="deviceID">Device ID of the device that has sent the response.</param>
    /// <param name="action">Parameter action as received in the response (UATTypes).</param>
    /// <param name="parNr">Number of the received parameter.</param>
    /// <param name="parType">Parameter type of the received parameter (SmfIfcC__e_parameter_types).</param>
    /// <param name="parIntValue">Value of the received paramter if it is an int parameter (type 0, 2, 4), otherwise 0.</param>
    /// <param name="parFloatValue">Value of the received paramter if it is an float parameter (type 1, 3, 5, 10, 11, 12), otherwise the int value.</param>
    /// <param name="result">UAT result of getting or setting the parameter.</param>
    /// <param name="uatVersion">UAT version of the response.</param>
    /// <param name="index1">Index1 - in case of V2/V3 significant, otherwise set to 0.</param>
    /// <param name="index2">Index2 - in case of V2/V3 significant, otherwise set to 0.</param>
    /// <param name="index3">Index3 - in case of V2/V3 significant, otherwise set to 0.</param>
    /// <param name="index4">Index4 - in case of V2/V3 significant, otherwise set to 0.</param>
    /// <param name="index5">Index5 - in case of V3 significant, otherwise set to 0.</param>
    /// <param name="index6">Index6 - in case of V3 significant, otherwise set to 0.</param>
    /// <param name="index7">Index7 - in case of V3 significant, otherwise set to 0.</param>
    /// <param name="index8">Index8 - in case of V3 significant, otherwise set to 0.</param>
    /// <param name="crc">CRC of an UAT v3 response</param>
    public delegate void UATParameterReceived(
      int busNr, int deviceID, int action, int parNr, int parType, int parIntValue, float parFloatValue, int result, int crc, int uatVersion,
      ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8
    );

    public delegate void UATParameter4Received(int busNr, int deviceID, ushort action, ushort parNr,
      SMSInterfaceUtils.UATDataTypes parType, object value, SMSInterfaceUtils.UATResultCode result,
      int crc, ushort index1, ushort index2);    

    
    /// <summary>
    /// Logs only for parameter types 0, 1 and 10, as "Unreasonable", and for any type outside the
    /// known set, as "Invalid type". Types 2, 3, 4, 5, 11 and 12 return without logging. Output
    /// goes to the log file at verbose level.
    /// </summary>
    private static void LogUnreasonableResponse(int busNr, int devId, int action, int parNr, int parType, bool uat, int targetDeviceID) {
      string msg = "Unreasonable ";
      string parString = null;
      switch (parType) {
      case 0:
        parString = "Par Int";
        break;
      case 1:
        parString = "Par SMS float";
        break;
      case 10:
        parString = "Par IEEEfloat";
        break;
      case 2:
      case 3:
      case 4:
      case 5:
      case 11:
      case 12:
        return;
      default:
        msg = "Invalid type ";
        parString = "";
        break;
      }
      if (parString == null)
        return;
      // The target part appears only when an ID was given. For example, 7 gives ", Target  7"
      // after PadLeft(3), while -1 leaves it out.
      string targetDevString = targetDeviceID != -1 ? ", Target" + targetDeviceID.ToString().PadLeft(3) : string.Empty;
      // Fields are left-padded to fixed widths, with bus 6, device 3, action 5, parameter 3 and
      // type 4, so log lines line up in columns.
      App.Manager.LogFileManager.Log(msg + " " + parString + " " + (uat ? "UAT" : " ") + " Response Bus " + busNr.ToString().PadLeft(6) + ", Dev" + devId.ToString().PadLeft(3) + targetDevString + ", Act" + action.ToString().PadLeft(5) + ", Par " + parNr.ToString().PadLeft(3) + " type " + parType.ToString().PadLeft(4), App.Manager.SwitchLevel.Verbose);
    }

    /// <summary>
    /// The parameter type chooses the value field. Types 0, 2 and 4 read "i32_value" and copy the
    /// int into the float. Types 1, 3 and 5 read "f_value", and types 10, 11 and 12 read
    /// "f_ieee754_value"; both float groups set the int to 0. Types 0, 1 and 10 log first, then
    /// jump into their group. A missing field, an unknown type or a failed conversion returns false
    /// and leaves both ref outputs unchanged. For example, type 4 with i32_value 25 gives int 25
    /// and float 25.0.
    /// </summary>
    private static bool getResponseValue(IInterpretedMessage target, int busNr, int deviceID, int action, int parNr, int parType, bool uat, ref int parIntValue, ref float parFloatValue, int targetDevceID = -1
    ) {
      object dataObj = null;
      try {
        switch (parType) {
        case 0:
          LogUnreasonableResponse(busNr, deviceID, action, parNr, parType, uat, targetDevceID);
          goto case 2;
        case 2:
        case 4:
          if (!target.GetValue(out dataObj, "i32_value")) {
            break;
          }
          parIntValue = Convert.ToInt32(dataObj);
          parFloatValue = parIntValue;
          return true;
        case 1:
          LogUnreasonableResponse(busNr, deviceID, action, parNr, parType, uat, targetDevceID);
          goto case 3;
        case 3:
        case 5:
          if (!target.GetValue(out dataObj, "f_value")) {
            break;
          }
          parFloatValue = Convert.ToSingle(dataObj);
          parIntValue = 0;
          return true;
        case 10:
          LogUnreasonableResponse(busNr, deviceID, action, parNr, parType, uat, targetDevceID);
          goto case 11;
        case 11:
          goto case 12;
        case 12:
          if (!target.GetValue(out dataObj, "f_ieee754_value")) {
            break;
          }
          parFloatValue = Convert.ToSingle(dataObj);
          parIntValue = 0;
          return true;
        default:
          LogUnreasonableResponse(busNr, deviceID, action, parNr, parType, uat, targetDevceID);
          break;
        }
      }
      catch {
      }
      return false;
    }

    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleUATResponse(InterpretedCANData Data, int uatVersion, UATParameterReceived callback)
      => HandleUATResponse(Data.SensorList[Data.TriggeredSensorID], uatVersion, callback);
    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleUATResponse(IInterpretedChannel channel, int uatVersion, UATParameterReceived callback) {
      // Only UAT versions 1 to 3 are accepted here; version 4 responses go through
      // HandleUATv4Response.
      if (null == channel || null == callback || uatVersion > 3 || 1 > uatVersion)
        return false;
      try {
        int parIntValue = 0, parNr, uatID, crc, parType, result;
        float parFloatValue = 0;
        int busNr = channel.Bus;
        int targetDevceID = 0;
        ushort index1 = 0, index2 = 0, index3 = 0, index4 = 0, index5 = 0, index6 = 0, index7 = 0, index8 = 0;
        object dataObj = null;
        if (!channel.GetValue(out dataObj, "Device_ID"))
          return false;
        int devID = Convert.ToInt32(dataObj);
        // Only the first target is used, because the loop returns true right after its callback.
        // If the channel has no targets, control falls past the loop and the method returns false.
        foreach (IInterpretedTarget target in channel.Targets) {
          if (!target.GetValue(out dataObj, "Result")) {
            return false;
          }
          result = Convert.ToInt32(dataObj);
          if (!target.GetValue(out dataObj, "CRC")) {
            return false;
          }
          crc = Convert.ToInt32(dataObj);
          if (!target.GetValue(out dataObj, "Par_Type")) {
            return false;
          }
          parType = Convert.ToInt32(dataObj);
          if (!target.GetValue(out dataObj, "UAT_ID")) {
            return false;
          }
          uatID = Convert.ToInt32(dataObj);
          if (!target.GetValue(out dataObj, "Par_No")) {
            return false;
          }
          parNr = Convert.ToInt32(dataObj);
          if (!target.GetValue(out dataObj, "TargetDeviceID")) {
            return false;
          }
          targetDevceID = Convert.ToInt32(dataObj);
          // The UAT ID is passed in the action position, and the target device ID is passed so log
          // lines can name it.
          if (!getResponseValue(target, busNr, devID, uatID, parNr, parType, true, ref parIntValue, ref parFloatValue, targetDevceID
          )) {
            return false;
          }
          // Version 2 reads Index1 to Index4, and version 3 also reads Index5 to Index8. Version 1
          // leaves all eight at 0. For the versions that require them, a missing index field fails
          // the whole response.
          if (uatVersion == 2 || uatVersion == 3) {
            if (!target.GetValue(out dataObj, "Index1")) {
              return false;
            }
            index1 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index2")) {
              return false;
            }
            index2 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index3")) {
              return false;
            }
            index3 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index4")) {
              return false;
            }
            index4 = Convert.ToUInt16(dataObj);
          }
          if (uatVersion == 3) {
            if (!target.GetValue(out dataObj, "Index5")) {
              return false;
            }
            index5 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index6")) {
              return false;
            }
            index6 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index7")) {
              return false;
            }
            index7 = Convert.ToUInt16(dataObj);
            if (!target.GetValue(out dataObj, "Index8")) {
              return false;
            }
            index8 = Convert.ToUInt16(dataObj);
          }
          callback(busNr, devID, uatID, parNr, parType, parIntValue, parFloatValue, result, crc, uatVersion, index1, index2, index3, index4, index5, index6, index7, index8);
          return true;
        }
      }
      catch {
      }
      return false;
    }

    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleUATv4Response(InterpretedCANData Data, UATParameter4Received callback)
      => HandleUATv4Response(Data.SensorList[Data.TriggeredSensorID], callback);
    /// <returns>true if interpretation was successful, false otherwise</returns>    
    public static bool HandleUATv4Response(IInterpretedChannel channel, UATParameter4Received callback) {
      if (null == channel || null == callback)
        return false;
      try {
        int busNr = channel.Bus;
        int devId = channel.GetValue<int>("SourceDeviceID");

        int nrOfRspMsgs = channel.GetValue<int>("Object_Number_Of_Objects", "Number_Of_Objects");
        // The CRC comes from the CRC signal when the channel has one, otherwise it is 0.
        int crc = channel.GetSignal("CRC")?.GetValue<int>("CRC") ?? 0;

        // A count mismatch only raises a warning, and processing continues over the targets that
        // were actually received.
        if (nrOfRspMsgs != channel.Targets.Count())
          App.Manager.ErrorManager.Warning($"Received number of UATv4 responses ({channel.Targets.Count()}) do not match expected number of responses ({nrOfRspMsgs}).");

        foreach (IInterpretedTarget target in channel.Targets) {
          var uatId = target.GetValue<ushort>("UATID");
          var parNr = target.GetValue<ushort>("ParNo");
          ushort index1 = target.GetValue<ushort>("Index1");
          ushort index2 = target.GetValue<ushort>("Index2");

          // A missing Dimension counts as 2, which keeps both indexes. Dimension 0 clears both, 1
          // clears only Index2, and any other value keeps both. For example, dimension 1 with
          // Index1 5 and Index2 9 gives 5 and 0.
          if (!target.GetValue(out byte dim, "Dimension"))
            dim = 2;

          switch (dim) {
          case 0:
            index1 = 0;
            goto case 1;
          case 1:
            index2 = 0;
            break;
          default:
            break;
          }

          SMSInterfaceUtils.UATResultCode result = SMSInterfaceUtils.UATResultCode.Unknown;
          // A Response signal, when present, is mapped to a result code through GetUATResult;
          // otherwise the raw Result value is cast directly.
          var responseSignal = target.GetSignal("Response");
          if (responseSignal is not null)
            result = SMSInterfaceUtils.GetUATResult((SMSInterfaceUtils.Responses)responseSignal.GetValue<int>("Response"));
          else
            result = (SMSInterfaceUtils.UATResultCode)target.GetValue<int>("Result");
          
          SMSInterfaceUtils.UATDataTypes parType = SMSInterfaceUtils.UATDataTypes.invalid;
          // The data type works the same way: a DataType signal is mapped through
          // DataTypes2UATDataTypes, otherwise the DataFormat value is cast.
          var dataTypeSignal = target.GetSignal("DataType");
          if (dataTypeSignal is not null)
            parType = SMSInterfaceUtils.DataTypes2UATDataTypes((SMSInterfaceUtils.DataTypes)dataTypeSignal.GetValue<int>("DataType"));
          else
            parType = (SMSInterfaceUtils.UATDataTypes)target.GetValue<int>("DataFormat");
          object value = getValue(target, parType);
          // A target whose value cannot be built is skipped without a callback, yet the method
          // still returns true.
          if (value is not null)
            callback(busNr, devId, uatId, parNr, parType, value, result, crc, index1, index2);
        }
        return true;
      }
      catch {
      }
      return false;
    }

    /// <summary>
    /// Picks the signal by the width of the data type. 8-bit types read their own signal, 16-bit
    /// types read ushortVal, and the 64-bit types and f64 read ulongVal. All other types read
    /// uintVal, falling back to intVal or floatVal. Signed and floating types are produced from the
    /// unsigned reading through ChangeType.
    /// </summary>
    private static object getValue(IInterpretedTarget target, SMSInterfaceUtils.UATDataTypes parType) {
      object retValue = null;
      IInterpretedSignal valSig = null;
      switch (parType) {
      // The null-conditional call yields null when the signal is absent, and the caller then skips
      // this target.
      case SMSInterfaceUtils.UATDataTypes.int8: {
        return target.GetSignal("sbyteVal")?.GetValue<sbyte>("sbyteVal");
      }
      case SMSInterfaceUtils.UATDataTypes.uint8: {
        return target.GetSignal("byteVal")?.GetValue<byte>("byteVal");
      }
      case SMSInterfaceUtils.UATDataTypes.int16:
      case SMSInterfaceUtils.UATDataTypes.uint16: {
        valSig = target.GetSignal("ushortVal");
        if (valSig == null)                    
          return null;
        ushort valShort = valSig.GetValue<ushort>("ushortVal");
        // uint16 is returned as read, while int16 is passed through ChangeType to short.
        if (SMSInterfaceUtils.UATDataTypes.uint16 == parType)
          return valShort;
        return valShort.ChangeType(typeof(short));
      }
      case SMSInterfaceUtils.UATDataTypes.int64:
      case SMSInterfaceUtils.UATDataTypes.uint64:
      case SMSInterfaceUtils.UATDataTypes.f64: {
        valSig = target.GetSignal("ulongVal");
        if (valSig == null)
          return null;        
        ulong valULong = valSig.GetValue<ulong>("ulongVal");
        if (SMSInterfaceUtils.UATDataTypes.uint64 == parType)
          return valULong;
        // f64 becomes a double and int64 becomes a long; uint64 has already returned unchanged
        // above.
        return valULong.ChangeType(SMSInterfaceUtils.UATDataTypes.f64 == parType ? typeof(double) : typeof(long));
      }
      default: {
        valSig = target.GetSignal("uintVal");
        // With uintVal present, only IEEE754Float, Int and uint32 give a value, and any other type
        // leaves null. Without uintVal, Int reads intVal and every other type reads floatVal.
        if (valSig is not null) {
          uint valUint = valSig.GetValue<uint>("uintVal");
          switch (parType) {
          case SMSInterfaceUtils.UATDataTypes.IEEE754Float:
            retValue = valUint.ChangeType(typeof(float));
            break;
          case SMSInterfaceUtils.UATDataTypes.Int:
            retValue = valUint.ChangeType(typeof(int));
            break;
          case SMSInterfaceUtils.UATDataTypes.uint32:
            retValue = valUint;
            break;
          }
        } else if (parType == SMSInterfaceUtils.UATDataTypes.Int) {
          retValue = target.GetValue<int>("intVal");
        } else {
          retValue = target.GetValue<float>("floatVal");
        }
        return retValue;
      }
      }
    }
  }
}
