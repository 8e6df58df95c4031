/*
 * Keeps polygon status read from a value source: version, maximum polygon count, maximum nodes and
 * a list of per-polygon states. Update reads only the fields whose mask bits are set. Those bit
 * positions move up by 11 when the source is a polygon-status result, so one mask can select these
 * fields among others. Each per-polygon state is a 4-bit value, eight to a 32-bit word across two
 * words. The list is rebuilt only when both words are selected and marked defined. Update returns
 * an empty string in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.CANSpec.SensorParameter;
using SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class POLYGON_STATUS_TAG : BASIS_STATUS_TAG, IUpdateByIGetValue
    {
        public POLYGON_STATUS_TAG()
              : base(0x5)
        {
        }

        /// <summary>
        /// Default used until an Update reads MaxNumber.
        /// </summary>
        public uint MaxNumber { get; set; } = 16;

        public uint MaxNumberOfNodes { get; set; } = 8;

        public uint Version { get; set; } = 0;

        public List<PolygonStatusType> Status { get; set; } = new List<PolygonStatusType>();

        /// <summary>
        /// Counts every polygon whose state is not Inactive, so the count follows Status and
        /// is only as current as the last full rebuild.
        /// </summary>
        public Int32 NumberOfValid
        {
              get
              {
                  return Status.Count(a => a != PolygonStatusType.Inactive);
              }
        }

        //  Updates the object values from the given source.
        //  Returns the error message, or String.Empty if no errors
        public String Update(IGetValue source)
        {
              return Update(source, 0xFFFFFFFFFFFFFFFF);
        }

        public String Update(IGetValue source, ulong mask)
        {
              // With offset 11, Version follows mask bit 11, MaxNumber bit 12, the two status
              // words bits 14 and 15.
              var dynamicOffset =
                  source is StatusResult<TMPolygonStatus>
                      || (source as StatusResult<IDeviceStatus>)?.Parameter is TMPolygonStatus
                  ? 11
                  : 0;

              if (CalcUtil.IsBitSet(mask, dynamicOffset))
              {
                  Version = UpdateValue(Version, source, 0, "Version", "PolygonVersion");
              }

              if (CalcUtil.IsBitSet(mask, 1 + dynamicOffset))
              {
                  MaxNumber = UpdateValue(MaxNumber, source, 1, "MaxNumber", "PolygonMaxNumber");
              }

              if (CalcUtil.IsBitSet(mask, 2 + dynamicOffset))
              {
                  MaxNumberOfNodes = UpdateValue(MaxNumberOfNodes,
                      source,
                      2,
                      "MaxNumberOfCtrlPoints",
                      "PolygonMaxNumberOfCtrlPoints");
              }

              // When MaxNumber is 0, no status words are read and Status keeps its old entries.
              if (0 < MaxNumber)
              {
                  IDefinedValue<uint> values = null;
                  // Zero until read, so a word that is not read gives all-zero states.
                  var polyStatus1 = (uint)0;
                  var polyStatus2 = (uint)0;

                  if (CalcUtil.IsBitSet(mask, 3 + dynamicOffset))
                  {
                      values = source.GetValue<uint>(polyStatus1, "Status_0_7", "PolygonStatus_0_7");
                      // InitializedFields bit 3 records whether the low word was defined this
                      // time.
                      InitializedFields = InitializedFields.UpdateBit(0x3, values.IsDefined);
                      if (values.IsDefined)
                      {
                          polyStatus1 = values.Value;
                      }
                  }

                  if (8 < MaxNumber)
                  {
                      if (CalcUtil.IsBitSet(mask, 4 + dynamicOffset))
                      {
                          values = source.GetValue<uint>(polyStatus2,
                              "Status_8_15",
                              "PolygonStatus_8_15");
                          InitializedFields = InitializedFields.UpdateBit(0x4, values.IsDefined);
                          if (values.IsDefined)
                          {
                              polyStatus2 = values.Value;
                          }
                      }
                  }
                  else
                  {
                      // With eight or fewer polygons the high word is not needed, so it counts as
                      // initialized.
                      InitializedFields = InitializedFields.UpdateBit(0x4, true);
                  }

                  // Both mask bits must be set, even when MaxNumber is 8 or less.
                  if (CalcUtil.IsBitSet(mask, 3 + dynamicOffset)
                      && CalcUtil.IsBitSet(mask, 4 + dynamicOffset)
                      && InitializedFields.IsBitSet(0x3)
                      && InitializedFields.IsBitSet(0x4))
                  {
                      Status.Clear();
                      // Takes nibble i of the low word: 0x21 gives states 1 then 2.
                      for (var i = 0; i < Math.Min(MaxNumber, 8); ++i)
                      {
                          Status.Add((PolygonStatusType)((polyStatus1 >> (i * 4)) & 0xF));
                      }

                      // For MaxNumber 10 this takes Max(10,8)-8 = 2 high-word entries; for 5 it
                      // takes none. The cap of 8 limits Status to 16 entries.
                      for (var i = 0; i < Math.Min(Math.Max(MaxNumber, 8) - 8, 8); ++i)
                      {
                          Status.Add((PolygonStatusType)((polyStatus2 >> (i * 4)) & 0xF));
                      }
                  }
              }

              return String.Empty;
        }

        public bool SupportsPolygonsV2
        {
              get
              {
                  // Requires InitializedFields bit 0, the index passed with Version to
                  // UpdateValue, and version 2 or later.
                  return InitializedFields.IsBitSet(0) && Version >= 2;
              }
        }
    }
}
