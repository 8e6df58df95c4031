using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.DataPro.Interpretation
{
  /// <summary>
  /// Class for Manipulating Sensor settings when the synthetic copy of Generic sensor is used
  /// </summary>
  public class GenericSensorManager
  {      
    /// <summary>
    /// Expands each reference sensor named in the settings into copies and inserts them right after
    /// it, shifting later sensor numbers. The sensor and message lists are changed in place.
    /// Returns false if anything throws, and the lists may then be left partly changed.
    /// </summary>
    internal static bool ReadMessageDefinition(
      ref List<ReadSensorDefinition> readSensorDefinitionList,
      ref List<ReadMessageDefinition> readMessageDefinitionList,
      List<GenericSensorSettings> genericSensorSettingsList)      
    {
      try
      {
        // Maps each reference sensor number to the list position where its next copy goes. That
        // starts as reference number + 1 and moves up as other copies are inserted before it.
        Dictionary<int, int> sensorNoCopyOfix = new Dictionary<int, int>();
        Dictionary<int, ReadSensorDefinition> id2SensorName = new Dictionary<int, ReadSensorDefinition>();
        List<ReadSensorDefinition> rsdList2Copy = new List<ReadSensorDefinition>();

        foreach (GenericSensorSettings item in genericSensorSettingsList)
        {
          foreach (ReadSensorDefinition sensorText in readSensorDefinitionList)
          {
            if (sensorText.SensorNo == item.ReferenceSensor)
            {
              // Only the first settings entry for a given reference sensor is recorded, so a
              // duplicate entry does not add the key twice.
              if (sensorNoCopyOfix.ContainsKey(item.ReferenceSensor)) break;

              sensorNoCopyOfix.Add(item.ReferenceSensor, sensorText.SensorNo + 1);
              id2SensorName.Add(item.ReferenceSensor, sensorText);

              break;
            }
          }
        }
        // Make copies of sensors with signals with hardcoded meaning for Sensor/Object count in that Bus
        foreach (ReadSensorDefinition sd in readSensorDefinitionList)
        {
          // Sensors flagged as auto-detect types are cloned now, before any copies are inserted,
          // and appended at the very end. Their numbers then follow every generated copy.
          if (InterpretationTypeUtil.AutoDetectionTypes.Contains((InterpretationTypes)sd.HardCoded))
          {
            ReadSensorDefinition copySD = (ReadSensorDefinition)sd.Clone();
            copySD.SensorName = "AutoDetect_" + copySD.SensorName;
            copySD.BusNo = 0;
            copySD.UsageType = 30;

            rsdList2Copy.Add(copySD);
          }
        }

        int newSensorNo;

        foreach (GenericSensorSettings iter in genericSensorSettingsList)
        {
          if (id2SensorName.ContainsKey(iter.ReferenceSensor))
          {
            ReadSensorDefinition refSensor = id2SensorName[iter.ReferenceSensor];

            // assign the new bus assignment first if there is any: the reference's own entry is
            // keyed by its local ID (0 when none is set).
            int refKey = iter.LocalSensorIDs.Count > 0 ? iter.LocalSensorIDs[0] : 0;
            if (iter.BusAssignmentList != null && iter.BusAssignmentList.ContainsKey(refKey))
              refSensor.BusNo = iter.BusAssignmentList[refKey];

            // The offset is stored on the reference sensor itself, so clones made below inherit
            // it.
            refSensor.IDOffset = (uint)iter.IDOffset;

            int busNo = refSensor.BusNo;
            int last_bus = 0;
            int maxNrCopies = iter.NrOfCopies;

            // The runtime count overrides the configured count only when the flag is set. MergeGSS
            // clears the flag whenever the core settings change.
            if (iter.UseNrOfCopiesRuntime)
              maxNrCopies = iter.NrOfCopiesRuntime;
            // we only make one refenrence sensor, so remove it completely
            if (maxNrCopies == -1)
            {
              // A copy count of -1 drops the reference sensor. Every sensor from its position
              // onward is renumbered down by one before it is removed.
              for (int idxToRemove = readSensorDefinitionList.IndexOf(refSensor); idxToRemove < readSensorDefinitionList.Count; idxToRemove++)
              {
                readSensorDefinitionList[idxToRemove].SensorNo--;
              }
              foreach (int keyToDecrement in sensorNoCopyOfix.Keys.ToList())
              {
                if (sensorNoCopyOfix[keyToDecrement] > readSensorDefinitionList.IndexOf(refSensor))
                  sensorNoCopyOfix[keyToDecrement]--;
              }
              readSensorDefinitionList.Remove(refSensor);
            }
            else
            {
              if (iter.SensorNamesToUse != null && iter.SensorNamesToUse.Count > 0)
                refSensor.SensorName = iter.SensorNamesToUse[0];

              // Copies are cloned from this object. If the reference keeps local ID 0, copies are
              // taken from the reference itself. Otherwise a snapshot is taken before its IDs and
              // messages are shifted, so copies start from unshifted IDs.
              ReadSensorDefinition copySD = refSensor;

              if (iter.LocalSensorIDs.Count > 0)
              {
                refSensor.DeviceID = iter.LocalSensorIDs[0]; // set the local ID of the reference sensor

                if (iter.LocalSensorIDs[0] != 0)
                {
                  copySD = refSensor.Clone() as ReadSensorDefinition;

                  ManipulatePossibleIDs(refSensor, iter.LocalSensorIDs[0], iter, readMessageDefinitionList);
                  GenerateMessageDefinition(refSensor, iter.LocalSensorIDs[0], ref readMessageDefinitionList, iter);
                }
              }
              else if (refSensor.IDOffset >= refSensor.Range)
              {
                refSensor.DeviceID = 0;
              }

              // Copy numbers run from 1 to maxNrCopies. Copy 0 is the reference sensor itself.
              for (int copyNo = 1; copyNo <= maxNrCopies; copyNo++)
              {
                ReadSensorDefinition copySDLocal = createCopy(copySD, iter, copyNo);

                // A bus change resets the local ID count. For example, if the bus changes at copy
                // 4, copies 4 and 5 get local IDs 0 and 1. IgnoreCANBusForIDOffset keeps the count
                // running across buses.
                if (busNo != copySDLocal.BusNo && !iter.IgnoreCANBusForIDOffset) 
                  last_bus = copyNo;

                busNo = copySDLocal.BusNo;

                // An explicit entry in LocalSensorIDs at this copy index wins over the computed
                // value.
                int localSensorID = iter.LocalSensorIDs.Count > copyNo ? iter.LocalSensorIDs[copyNo] : copyNo - last_bus;
                copySDLocal.DeviceID = localSensorID;


                ManipulatePossibleIDs(copySDLocal, localSensorID, iter, readMessageDefinitionList);
                GenerateMessageDefinition(copySDLocal, localSensorID, ref readMessageDefinitionList, iter);

                // The insert position is read fresh for every copy, because each insertion below
                // advances it.
                newSensorNo = sensorNoCopyOfix[iter.ReferenceSensor];

                foreach (ReadSensorDefinition itemSensor in readSensorDefinitionList)
                {
                  // A copy's name must differ from every existing sensor name, otherwise the whole
                  // run is aborted.
                  if (copySDLocal.SensorName == itemSensor.SensorName)
                    throw new Exception("GenericSensorManager: Duplicate Sensorname: " + copySDLocal.SensorName);

                  // Sensors at or after the insert position move up one number to make room for
                  // the copy.
                  if (itemSensor.SensorNo >= newSensorNo) itemSensor.SensorNo++;
                }

                // If the position is past the end of the list, the copy is appended instead of
                // inserted, so Insert cannot go out of range.
                if (readSensorDefinitionList.Count < newSensorNo)
                {
                  readSensorDefinitionList.Add(copySDLocal);
                }
                else
                {
                  readSensorDefinitionList.Insert(newSensorNo, copySDLocal);
                }               
                
                // Pending insert positions of other reference sensors at or after this one shift
                // by one too. Otherwise their copies would land one slot early.
                foreach (int intItem in sensorNoCopyOfix.Keys.ToList())
                {
                  if (sensorNoCopyOfix[intItem] >= newSensorNo)
                    sensorNoCopyOfix[intItem]++;
                }
              }
              // change the original sensor name so that it would correspond to the first bus so that adjacent sensor name in high end graphs would show the first bus
              refSensor.SensorName = getNameAdjust(refSensor, iter.BusAssignmentList.ContainsKey(refKey) ? new KeyValuePair<int, int>(refKey, iter.BusAssignmentList[refKey]) : new KeyValuePair<int, int>(0, refSensor.BusNo));
            }
          }
        }

        // The appended auto-detect clones get consecutive numbers after the last sensor.
        int listCount = readSensorDefinitionList.Count; // Adjust new sensors at end of list

        foreach (ReadSensorDefinition iter in rsdList2Copy)
        {
          iter.SensorNo = listCount++;
          readSensorDefinitionList.Add(iter);
        }

        return true;
      }
      catch (Exception e)
      {        
        App.Manager.ErrorManager.Instance.HandleException(e, App.Manager.SwitchLevel.Warning);        
      }

      return false;
    } 
    /// <summary>
    /// makes a copy of original read sensor defintion and adjust the names and bus no 
    /// </summary>
    /// <returns>clone read sensor definition for the copy</returns>
    private static ReadSensorDefinition createCopy(ReadSensorDefinition rsdOrig, GenericSensorSettings gss, int idx)
    {
      // create non-reference copy of reference sensors
      ReadSensorDefinition newRefSD = (ReadSensorDefinition)rsdOrig.Clone();
      
      // The bus-assignment entry at the copy's index gives the local ID and bus. Without one, the
      // key is the copy index and the value is the inherited bus.
      KeyValuePair<int, int> id2Ch = idx < gss.BusAssignmentList.Count
                          ? gss.BusAssignmentList.ElementAt(idx)
                          : new KeyValuePair<int, int>(idx, newRefSD.BusNo);

      // The clone starts from the reference's number, so this gives a provisional number. The
      // caller renumbers sensors as it inserts.
      newRefSD.SensorNo += idx;
      newRefSD.SensorName = gss.SensorNamesToUse != null && gss.SensorNamesToUse.Count > idx 
                            ? gss.SensorNamesToUse[idx] 
                            : getNameAdjust(newRefSD, id2Ch);

      // The bus lookup uses the entry's key. If that key has no assignment, the inherited bus is
      // kept.
      newRefSD.BusNo = gss.GetBusNr(id2Ch.Key, newRefSD.BusNo);

      return newRefSD;
    }
    /// <summary>
    /// projects the sensor name depeding on the copy mode to adjust and name the copy acuratly as the copied sensor.
    /// </summary>
    private static string getNameAdjust(ReadSensorDefinition rsd, KeyValuePair<int, int> ID2Ch)
    {
      switch (rsd.CopyMode)
      {
        case CANSpecCopyModes.PerBus:
          // Per-bus copies get the bus number as a suffix, for example "Radar" on bus 2 becomes
          // "Radar_CH2".
          return rsd.SensorName + "_CH" + ID2Ch.Value;
        case CANSpecCopyModes.PerSensor:
        case CANSpecCopyModes.PerTMIB:
          // Per-ID copies replace every '0' in the name with the local ID, or append "_ID" plus
          // the ID. Example: "Obj0" with ID 3 becomes "Obj3", and "Radar" becomes "Radar_ID3".
          return rsd.SensorName.Contains("0") ? rsd.SensorName.Replace("0", ID2Ch.Key.ToString()) : rsd.SensorName + "_ID" + ID2Ch.Key;
        case CANSpecCopyModes.CopyPerCANChannel:
        case CANSpecCopyModes.NoCopy:
        default:
          break;
      }

      return rsd.SensorName;
    }
    /// <summary>
    /// Updates the copied Messages' IDs, depending on the GSS acccording to their local id of the copied sensors.
    /// </summary>
    private static void ManipulatePossibleIDs(ReadSensorDefinition copySD, int localSensorID, GenericSensorSettings gss, List<ReadMessageDefinition> readMessageDefinitionList)
    {
      // Local ID 0 means the sensor keeps its configured IDs.
      if (localSensorID == 0) return;

      // The shift is relative to ReferenceSensorID. For example, with IDOffset 16, local ID 3 and
      // reference ID 1, IDs move by 32. A negative product wraps when cast to uint, and the
      // addition then wraps as well.
      uint IDOffset = (uint)(gss.IDOffset * (localSensorID - gss.ReferenceSensorID));

      for (int idx1 = 0; idx1 < copySD.PossibleIDs.Count; idx1++)
        copySD.PossibleIDs[idx1] += IDOffset;
    }
    /// <summary>
    /// Generates the needed Messages and Signals for a copied sensor depending on the GSS settings.
    /// </summary>
    private static void GenerateMessageDefinition(ReadSensorDefinition copySD, int localSensorID, ref List<ReadMessageDefinition> readMessageDefinitionList, GenericSensorSettings gss)
    {
      if (localSensorID == 0) return;

      uint IDOffset = (uint)(gss.IDOffset * (localSensorID - gss.ReferenceSensorID));
      // Calculated signals of object type 4 step by IDOffset - 1, never below 0. For example, with
      // IDOffset 16 and a difference of 2 the step is 30 instead of 32.
      uint IDOffsetUseIDBits = (uint)(Math.Max(gss.IDOffset - 1, 0) * (localSensorID - gss.ReferenceSensorID)); // for calc. signals

      foreach (List<MessageFlowElement> flowList in copySD.FlowControlList)
      {
        for (int idx1 = 0; idx1 < flowList.Count; idx1++)
        {
          MessageFlowElement mfe = flowList[idx1];
          ReadMessageDefinition sourceMD = new ReadMessageDefinition();

          bool bMsgFound = false;

          foreach (ReadMessageDefinition itemMSG in readMessageDefinitionList)
          {
            if (mfe.MessageName == itemMSG.MessageName)
            {
              // ReadMessageDefinition is a struct, so the found definition is a copy and the rename
              // below leaves the source message in the list as it is. The ID and signal lists get
              // fresh containers, so the shifts below do not reach the source either.
              sourceMD = itemMSG;
              sourceMD.PossibleIDs = new List<uint>(itemMSG.PossibleIDs);
              sourceMD.SignalList = new List<ReadSignalDefinition>(itemMSG.SignalList);
              bMsgFound = true;
              break;
            }
          }
          if (!bMsgFound) throw new Exception("GenericSensorManager: GenerateMessageDefinition: ReadMessageDefinition not found");

          // The copy's message name comes from replacing every '0' with the local ID, or from
          // appending "_" and the ID. The flow element is written back because it is stored as a
          // value.
          if (sourceMD.MessageName.Contains("0")) sourceMD.MessageName = sourceMD.MessageName.Replace("0", localSensorID.ToString());
          else sourceMD.MessageName += "_" + localSensorID.ToString();
          mfe.MessageName = sourceMD.MessageName;
          flowList[idx1] = mfe;

          // If a message with the derived name already exists, it is reused as is and no shifted
          // definition is added.
          bool bMsgDefFound = false;
          foreach (ReadMessageDefinition itemMSGDef in readMessageDefinitionList)
          {
            if (sourceMD.MessageName == itemMSGDef.MessageName)
            {
              bMsgDefFound = true;
              break;
            }
          }

          if (!bMsgDefFound)
          {
            for (int idx2 = 0; idx2 < sourceMD.PossibleIDs.Count; idx2++)
              sourceMD.PossibleIDs[idx2] += IDOffset;

            for (int idx2 = 0; idx2 < sourceMD.SignalList.Count; idx2++)
            {
              ReadSignalDefinition sigDef = sourceMD.SignalList[idx2];

              if (sigDef.UseIDBits)
              {
                // Only signals that carry ID bits are offset. The signal is written back because
                // the element is stored as a value.
                sigDef.Offset += (sourceMD.ObjectType == 4 ? IDOffsetUseIDBits : IDOffset);

                sourceMD.SignalList[idx2] = sigDef;
              }
            }
            readMessageDefinitionList.Add(sourceMD);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the generic sensor settings from the devices on the buses: each sensor whose copy
    /// mode asks for copies becomes the reference for the mapped devices (TMIBs for PerTMIB, else
    /// sensors) of its interface subtype whose features match the sensor's feature sets, ordered by
    /// bus and device ID. PerBus makes one sensor per bus; the other modes one per device ID, whose
    /// CAN IDs are shifted by IDOffset per ID. A reference that no device matches is removed.
    /// </summary>
    public static void CreateGenericSensorSettingsFromMapping(ICANSpecDeviceMapping deviceMapping, List<GenericSensorSettings> genericSensorSettingsList,
      List<ReadSensorDefinition> readSensorDefinitionList, Dictionary<short, ICANSpecInterface> interfaces,
      Dictionary<short, ICANSpecFeatureSet> featureSets, Dictionary<InterpretationTypes, CANSpecCopyModes> copyModeOverrides)
    {
      genericSensorSettingsList.Clear();
      foreach (ReadSensorDefinition rsd in readSensorDefinitionList)
      {
        CANSpecCopyModes copyMode = rsd.CopyMode;
        if (copyModeOverrides != null && copyModeOverrides.ContainsKey((InterpretationTypes)rsd.HardCoded))
          copyMode = copyModeOverrides[(InterpretationTypes)rsd.HardCoded];
        if (CANSpecCopyModes.NoCopy == copyMode || CANSpecCopyModes.HideChannel == copyMode)
          continue;

        CANSpecInterfaceSubType subType = interfaces.ContainsKey(rsd.InterfaceID) ? interfaces[rsd.InterfaceID].Subtype : CANSpecInterfaceSubType.ANY;
        bool perTMIB = CANSpecCopyModes.PerTMIB == copyMode;
        IEnumerable<ICANSpecBaseDeviceMapping> devices = perTMIB ? deviceMapping.TMIBs.Cast<ICANSpecBaseDeviceMapping>() : deviceMapping.Sensors;
        IFeatureSetCheck checker = perTMIB ? (IFeatureSetCheck)new TMIBChecker() : new SensorChecker();
        List<ICANSpecFeatureSet> sets = (rsd.FeatureSetIDs ?? new List<short>()).Where(featureSets.ContainsKey).Select(id => featureSets[id]).ToList();
        List<ICANSpecBaseDeviceMapping> found = devices
          .Where(d => (CANSpecInterfaceSubType.ANY == subType || d.SubType == subType)
                      && NORVOLINFileFeatureSet.AllFeaturesMatchProxy(checker, d, sets, rsd.FeatureSetOperator, featureSets))
          .OrderBy(d => d.BusNr).ThenBy(d => d.DeviceID)
          .GroupBy(d => CANSpecCopyModes.PerBus == copyMode ? d.BusNr : d.DeviceID).Select(g => g.First()).ToList();

        GenericSensorSettings gss = new GenericSensorSettings();
        gss.ReferenceSensor = rsd.SensorNo;
        gss.ReferenceSensorName = rsd.SensorName;
        gss.ReferenceSensorID = Math.Max(rsd.DeviceID, 0);
        gss.InterfaceID = rsd.InterfaceID;
        gss.IDOffset = (int)rsd.IDOffset;
        for (int idx = 0; idx < found.Count; idx++)
        {
          int localID = CANSpecCopyModes.PerBus == copyMode ? 0 : found[idx].DeviceID;
          gss.LocalSensorIDs.Add(localID);
          gss.BusAssignmentList.Add(CANSpecCopyModes.PerBus == copyMode ? idx : localID, found[idx].BusNr);
        }
        gss.NrOfCopies = found.Count - 1;
        genericSensorSettingsList.Add(gss);
      }
    }

    /// <summary>
    /// Merges two genereic sensor settings Lists
    /// </summary>
    /// <param name="target">List to be modified</param>
    /// <param name="source">List to merge from</param>
    public static void MergeGSS(List<GenericSensorSettings> target, List<GenericSensorSettings> source)
    {
      // Entries are paired by position, and only up to the shorter list.
      for (int idx = 0; idx < target.Count && idx < source.Count; idx++)
      {
        GenericSensorSettings gosSrc = source[idx];
        GenericSensorSettings gssTarget = target[idx];

        if (gosSrc.ReferenceSensor == gssTarget.ReferenceSensor)
        {
          // A change in offset, count or bus string makes the source win. It also turns off the
          // runtime copy count, so the merged configured count applies.
          if (gosSrc.IDOffset != gssTarget.IDOffset || gosSrc.NrOfCopies != gssTarget.NrOfCopies || gosSrc.BusAssignment != gssTarget.BusAssignment)
          {
            gssTarget.NrOfCopies = gosSrc.NrOfCopies;
            gssTarget.BusAssignment = gosSrc.BusAssignment;
            gssTarget.IDOffset = gosSrc.IDOffset;
            gssTarget.UseNrOfCopiesRuntime = false;
          }
        }
      }
    }

    private class SensorChecker : NORVOLINFileDeviceFeatureCheck, IFeatureSetCheck
    {
      public bool CheckFeatures(ICANSpecFeatureSet stub, ICANSpecBaseDeviceMapping sensorMapping)
      {
        // The result starts from the operator's identity value, for example true for AND. An empty
        // feature set returns that value unchanged.
        bool initalValue = CompareUtils.GetIdentityValue(stub.Operator);
        bool res = initalValue;

        if (!stub.Features.Any())
          return res;

        DefinedValue<uint> protocolMajorVal = new DefinedValue<uint>(0u, false);
        DefinedValue<uint> protocolMinorVal = new DefinedValue<uint>(0u, false);
        DefinedValue<uint> protocolMMVal = new DefinedValue<uint>(0u, false);
        DefinedValue<int> appInterfaceID = new DefinedValue<int>(0, false);

        App.Module.IO.ApplicationProtocolType proto = ((sensorMapping as App.Module.IO.IProtocolUser) == null) ? App.Module.IO.ApplicationProtocolType.Undefined : ((App.Module.IO.IProtocolUser)sensorMapping).DataProtocol;
        // The result is PortData or not, and it is marked defined only when the protocol is
        // known.
        DefinedValue<bool> isPortProto = new DefinedValue<bool>(App.Module.IO.ApplicationProtocolType.PortData == proto, App.Module.IO.ApplicationProtocolType.Undefined != proto);

        if (sensorMapping is IVersionDevice)
        {
          IVersionDevice vd = (IVersionDevice)sensorMapping;

          // A user interface version counts only when the ID, major and minor are all defined and
          // the version is not 0.0. Otherwise the defaults used are version 6.0, combined value
          // 600 and interface ID 1.
          bool bUserVersionIsDefined = vd.UserIfcID.IsDefined && vd.UserIfcMajorVersion.IsDefined && vd.UserIfcMinorVersion.IsDefined &&
                                       (0 < vd.UserIfcMajorVersion || 0 < vd.UserIfcMinorVersion);

          protocolMajorVal = new DefinedValue<uint>(bUserVersionIsDefined ? Convert.ToUInt32(vd.UserIfcMajorVersion) : 6u, true);
          protocolMinorVal = new DefinedValue<uint>(bUserVersionIsDefined ? Convert.ToUInt32(vd.UserIfcMinorVersion) : 0u, true);
          protocolMMVal = new DefinedValue<uint>(bUserVersionIsDefined ? Convert.ToUInt32(VersionUtil.VersionMM(vd.UserIfcMajorVersion, vd.UserIfcMinorVersion)) : 600u, true);
          appInterfaceID = new DefinedValue<int>(bUserVersionIsDefined ? (int)vd.UserIfcID : 1, true);
        }

        Func<bool, bool, bool> op = CompareUtils.GetBoolOperation(stub.Operator);

        foreach (ICANSpecFeatureSetItem item in stub.Features.Values)
        {
          if (IsFeatureItem(item, "StatisticsModuleVersion"))
          {
            if (sensorMapping is ITMSensor)
              res = op(res, CheckFeature(item, ((ITMSensor)sensorMapping).StatisticModuleVersion, initalValue));
          }
          else if (IsFeatureItem(item, "CalType"))
          {
            if (sensorMapping is ICalibrationDevice)
              res = op(res, CheckFeature(item, ((ICalibrationDevice)sensorMapping).CalType, initalValue));
          }
          else if (IsFeatureItem(item, "UsesPortProtocol"))
          {
            res = op(res, CheckFeature(item, isPortProto, initalValue));
          }
          else if (IsFeatureItem(item, "AppInterfaceID"))
          {
            res = op(res, CheckFeature(item, appInterfaceID, initalValue));
          }
          else if (IsFeatureItem(item, "AppInterfaceVersion"))
          {
            res = op(res, CheckFeature(item, protocolMMVal, initalValue));
          }
          else if (IsFeatureItem(item, "AppInterfaceMajor"))
          {
            res = op(res, CheckFeature(item, protocolMajorVal, initalValue));
          }
          else if (IsFeatureItem(item, "AppInterfaceMinor"))
          {
            res = op(res, CheckFeature(item, protocolMinorVal, initalValue));
          }
          else if (sensorMapping is ITrackingDevice)
          {
            if (IsFeatureItem(item, "TrackingVersion"))
            {
              res = op(res, CheckFeature(item, ((ITrackingDevice)sensorMapping).TrackingVersion, initalValue));
            }
            if (IsFeatureItem(item, "SplineVersion"))
            {
              res = op(res, CheckFeature(item, ((ITrackingDevice)sensorMapping).SplineVersion, initalValue));
            }
            if (IsFeatureItem(item, "PolygonVersion"))
            {
              res = op(res, CheckFeature(item, ((ITrackingDevice)sensorMapping).PolygonVersion, initalValue));
            }
          }
        }

        return res;
      }

      /// <summary>
      /// Check if Item key starts with FeatureKey
      /// </summary>
      /// <param name="item">Feature set item</param>
      /// <param name="FeatureKey">Feature key</param>
      /// <returns>true: equal, false: not</returns>
      private static bool IsFeatureItem(ICANSpecFeatureSetItem item, string FeatureKey)
      {
        // Matching is by prefix, so a key like "CalType2" is also treated as "CalType".
        return item.Key.StartsWith(FeatureKey);
      }
    }

    private class TMIBChecker : NORVOLINFileDeviceFeatureCheck, IFeatureSetCheck
    {
      public bool CheckFeatures(ICANSpecFeatureSet stub, ICANSpecBaseDeviceMapping sensorMapping)
      {
        return true;
      }
    }
  }

  [Serializable]
  /// <summary>
  /// Class for Generic Sensor settings.
  /// </summary>
  public class GenericSensorSettings : System.Runtime.Serialization.ISerializable
  {
    private string busAssignment = string.Empty;
    /// <summary>
    /// Sensor/Object Index to be replaced,
    /// 0 sensor is the original one.
    /// </summary>
    public int ReferenceSensor { get; set; }
    /// <summary>
    /// CAN ID offset to be added for each subsequent Sensor
    /// </summary>
    public int IDOffset { get; set; }
    /// <summary>
    /// SensorID which has the configured ID set in the Virtual Sensor Configuration.
    /// </summary>
    public int ReferenceSensorID { get; set; }
    /// <summary>
    /// Additional Number of copy(ies) which is used for calculation during data post processing or runtime.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public int NrOfCopiesRuntime { get; set; }

    /// <summary>
    /// boolean value to know if the copy type need to be considered the runtime one.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public bool UseNrOfCopiesRuntime { get; set; }

    /// <summary>
    /// Number of copy(ies) of the Reference sensor to be made.
    /// </summary>
    public int NrOfCopies
    {
      get { return nrOfSensor; }
      set { nrOfSensor = value; CheckBusAssignment(); }
    }
    private int nrOfSensor;

    /// <summary>
    /// A string template for the CAN Bus assignment for the generic sensor copies
    /// Format: ">X:Y|" to assign messages with starting sensor id X to bus no Y
    /// Example: ">3:2|>7:0" means in a 11 sensor with the generic ref at ID 0 the following assignments are
    /// ID 1-3: Bus 1 (default), ID 4-7: bus ID 2, ID 8-11: bus 3.
    /// </summary>
    public string BusAssignment
    {
      get { return busAssignment; }
      set { busAssignment = value; CheckBusAssignment(); }
    }
    private Dictionary<int, int> busAssignmentList = new Dictionary<int, int>(); // <id, bus>
    /// <summary>
    /// Bus Assignment list. Not to be used by the user directly use BusAssignment string.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public Dictionary<int, int> BusAssignmentList { get { return busAssignmentList; } set { busAssignmentList = value; } }

    /// <summary>
    /// Not used anymore!!
    /// Dictionary to assign Special Offset for given Sensors
    /// refer to GenericSensor.cs
    /// Key: Sensor (index)
    /// Value: Offset to be added
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    [Obsolete("Do not use!")]
    public Dictionary<int, uint> SpecialOffsets { get { return specialOffsets; } set { specialOffsets = value; } }
    private Dictionary<int, uint> specialOffsets = new Dictionary<int, uint>(); // Sensor/special offset which is added when copy is near bus bounding
    /// <summary>
    /// Not used anymore!!
    /// Dictionary to assign Special Offset by using ID Bits for monitored objects.
    /// Key: Sensor (index)
    /// Value:[undefined] - if key exists, "use ID Bits" is true, FALSE otherwise
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    [Obsolete("Do not use!")]
    public Dictionary<int, uint> SpecialOffsetsUseIDBits { get { return specialOffsetsUseIDBits; } set { specialOffsetsUseIDBits = value; } }
    private Dictionary<int, uint> specialOffsetsUseIDBits = new Dictionary<int, uint>(); // Sensor/special offset key exists, "use ID Bits" is true, FALSE otherwise           

    private bool ignoreCANBusForIDOffset;
    /// <summary>
    /// Ignore Bus for the IDOffset calculation and adds +IDOffset regadrless a change of CAN Bus.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public bool IgnoreCANBusForIDOffset { get { return ignoreCANBusForIDOffset; } set { ignoreCANBusForIDOffset = value; } }
    /// <summary>
    /// Key value pair list(key: SensorID, value: LocalSensorID), LocalSensorID defines which sets off an IDBits value, 
    /// starting from 1. Can be negative, also not continuous.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    public List<int> LocalSensorIDs { get { return localSensorIDs; } set { localSensorIDs = value; } }
    private List<int> localSensorIDs = new List<int>();

    /// <summary>
    /// Checks if bus numbers assigned are not mismatched.
    /// </summary>
    private void CheckBusAssignment()
    {
      // An empty string leaves any earlier assignment list in place.
      if (BusAssignment == string.Empty) return;

      try
      {
        string[] allBusses = BusAssignment.Split(new char[] { '|' });

        if (allBusses.Length != 0)
        {
          busAssignmentList.Clear();

          foreach (string busText in allBusses)
          {
            if (busText.StartsWith(">") && busText.Contains(":"))
            {
              // Leading '>' and '=' characters are stripped, so ">=3:2" reads the same as ">3:2".
              string sensorOrBusIDs = busText.Trim(new char[] { '>' });
              sensorOrBusIDs = sensorOrBusIDs.Trim(new char[] { '=' });

              int sensorID = Int32.Parse(sensorOrBusIDs.Substring(0, sensorOrBusIDs.IndexOf(':')));
              int newBusNo = Int32.Parse(sensorOrBusIDs.Substring(sensorOrBusIDs.IndexOf(':') + 1));

              // ">X:Y" assigns bus Y to every copy index from X + 1 to NrOfCopies. Later entries
              // overwrite earlier ones, so with 11 copies, ">3:2|>7:0" gives 4-7 bus 2 and 8-11
              // bus 0.
              for (int i = (sensorID + 1); i < NrOfCopies + 1; ++i)
              {
                if (busAssignmentList.ContainsKey(i))
                {
                  busAssignmentList[i] = newBusNo;
                }
                else
                {
                  busAssignmentList.Add(i, newBusNo);
                }
              }
            }
            else
              throw new Exception();
          }          
        }
      }
      catch
      {        
        App.Manager.ErrorManager.Instance.HandleError("Invalid entry for bus assignment. Format to use: '>X:Y|' (X: SensorID, Y: BusNr, | separator)\n Example: >0:1|>11:3 Generic Sensors with ID 1 to 11 get bus nr 1, sensors with ID over 11 bus nr 3", App.Manager.SwitchLevel.Warning);        
      }
    }
    /// <summary>
    /// Reference sensor name that has been read from the project settings
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public string ReferenceSensorName { get; set; }

    /// <summary>
    /// Sensor Names to replace with.
    /// </summary>    
    [System.ComponentModel.Browsable(false)]
    public List<string> SensorNamesToUse { get { return sensorNamesToUse; } set { sensorNamesToUse = value; } }

    private List<string> sensorNamesToUse = new List<string>();

    [System.ComponentModel.Browsable(false)]
    public short InterfaceID { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public GenericSensorSettings()
    {
      ReferenceSensor = 0;
      ReferenceSensorID = 0;
      IDOffset = 0;
      NrOfCopies = 0;
      BusAssignment = string.Empty;
    }

    /// <summary>
    /// Serialization constructor
    /// </summary>
    public GenericSensorSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {        
      try
      {
        this.ReferenceSensor = info.GetInt32("ReferenceSensor");
        this.IDOffset = info.GetInt32("IDOffset");
        // "NrOfSensors" is the stored name for NrOfCopies, and it has to stay that way for older
        // saved data to load.
        this.NrOfCopies = info.GetInt32("NrOfSensors");
        this.BusAssignment = info.GetString("BusAssignment");

        // Older data may have fewer members, so the optional fields are read only when the count
        // allows. Any read failure leaves the defaults in place.
        if (info.MemberCount >= 5)
        {
          try
          {
            this.ReferenceSensorID = info.GetInt32("ReferenceSensorID");
          }
          catch
          {
          }
        }
        if (info.MemberCount >= 6)
        {
          this.LocalSensorIDs = info.GetValue("LocalSensorIDs", typeof(List<int>)) as List<int>;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Serialize object data
    /// </summary>
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("ReferenceSensor", this.ReferenceSensor);
      info.AddValue("ReferenceSensorID", this.ReferenceSensorID);
      info.AddValue("IDOffset", this.IDOffset);
      info.AddValue("NrOfSensors", this.NrOfCopies);
      info.AddValue("BusAssignment", this.BusAssignment);
      info.AddValue("LocalSensorIDs", this.LocalSensorIDs);
    }
    /// <summary>
    /// Projects the local bus number to be assigned
    /// </summary>
    /// <param name="sensorID">Relative sensor number to be tested for the bus assignement</param>
    /// <param name="originalBus">Bus number to be used if the local sensor number is not found</param>
    /// <returns>Return the projected bus number for the coresponding sensor</returns>
    public int GetBusNr(int sensorID, int originalBus)
    {
      return busAssignmentList.ContainsKey(sensorID) ? busAssignmentList[sensorID] : originalBus;
    }
  }

  /// <summary>
  /// Class for Generic Sensor settings collection.
  /// </summary>
  public class GenericSensorSettingsCollectionEditor : App.Settings.Editor.CustomCollectionEditor
  {
    /// <summary>
    /// Coonstructor
    /// </summary>
    /// <param name="type">Instance type</param>
    public GenericSensorSettingsCollectionEditor(Type type)
      : base(type)
    {
      this.collectionFormText = "Generic Sensors Setup";
    }
    /// <summary>
    /// Create collection form and grab cancel button event
    /// </summary>
    /// <returns>
    /// The CollectionForm object. 
    /// </returns>
    protected override System.ComponentModel.Design.CollectionEditor.CollectionForm CreateCollectionForm()
    {
      collectionForm = base.CreateCollectionForm();

      System.ComponentModel.Design.CollectionEditor.CollectionForm form = collectionForm;

      (form.CancelButton as System.Windows.Forms.Button).Click += new EventHandler(cancel_Click);
      form.CancelButton = null;

      return collectionForm;
    }

    private void cancel_Click(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Get the shown item(s)
    /// </summary>
    /// <param name="editValue">Value to be updated</param>
    protected override object[] GetItems(object editValue)
    {
      // The edited collection is kept so that the display text can resolve sensor names from it.
      genericSettings = editValue;
      this.typeName = "GenericSensorSettings";

      return base.GetItems(editValue);
    }
    /// <summary>
    /// Gets the text to be shown for the edited value
    /// </summary>
    /// <param name="value">Values to be shown</param>
    /// <returns>Text to be shown. Sensor name or "Ref"</returns>
    protected override string GetDisplayText(object value)
    {
      GenericSensorSettings enabledSensor = value as GenericSensorSettings;

      if (enabledSensor != null)
      {
        return "Ref: " + App.Manager.HelperMethods.Instance.GetSensorName(genericSettings, enabledSensor.ReferenceSensor);
      }
      else
      {
        return base.GetDisplayText(value);
      }
    }
    private object genericSettings;
    private List<GenericSensorSettings> list = new List<GenericSensorSettings>();

  }
}
