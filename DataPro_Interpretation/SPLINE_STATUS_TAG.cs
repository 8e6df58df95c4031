/*
 * Keeps spline status read from a value source: version, maximum count, number of valid splines
 * and a bitmask of the valid ones. Update follows the polygon tag's pattern. Mask bits select
 * fields, and they move up by 5 when the source is a spline-status result. Bit 2 is never read,
 * and the maximum number of nodes is fixed at 6.
 */
using System;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class SPLINE_STATUS_TAG : BASIS_STATUS_TAG, IUpdateByIGetValue
    {
        public SPLINE_STATUS_TAG()
              : base(0x5)
        {
              // Bit 2 is marked initialized from the start because Update never reads a field for
              // it.
              InitializedFields = InitializedFields.UpdateBit(0x2, true);
        }

        public uint MaxNumber { get; set; } = 22;

        public uint MaxNumberOfNodes { get; set; } = 6;

        public uint Version { get; set; } = 0;

        public uint NumberOfValid { get; set; } = 0;

        public ulong ValidBitmask { get; set; }

        //  Updates the object values from the given source.
        //  Returns the error message, or String.Empty if no errors
        public String Update(IGetValue source)
        {
              return Update(source, 0xFFFFFFFFFFFFFFFF);
        }

        public String Update(IGetValue source, ulong mask)
        {
              var dynamicOffset =
                  source is StatusResult<TMSplineStatus>
                      || (source as StatusResult<IDeviceStatus>)?.Parameter is TMSplineStatus
                  ? 5
                  : 0;
              // Reset on every update, so any value set before is overwritten.
              MaxNumberOfNodes = Convert.ToUInt32(6);

              if (CalcUtil.IsBitSet(mask, dynamicOffset))
              {
                  Version = UpdateValue(Version, source, 0, "Version", "SplineVersion");
              }

              if (CalcUtil.IsBitSet(mask, 1 + dynamicOffset))
              {
                  MaxNumber = UpdateValue(MaxNumber, source, 1, "MaxNumber", "SplineMaxNumber");
              }

              if (CalcUtil.IsBitSet(mask, 3 + dynamicOffset))
              {
                  NumberOfValid = UpdateValue(NumberOfValid,
                      source,
                      3,
                      "NumberOfValidSplines",
                      "SplineNumberOfValid");
              }

              if (CalcUtil.IsBitSet(mask, 4 + dynamicOffset))
              {
                  // The value is read as uint, starting from 0 rather than the current mask, so
                  // the upper 32 bits of ValidBitmask end up zero.
                  ValidBitmask = UpdateValue((uint)0,
                      source,
                      4,
                      "Status_0_31",
                      "SplineStatus_0_31");
              }

              return String.Empty;
        }

        public bool SupportsSplinesV2
        {
              get
              {
                  // Needs Version to have been initialized (bit 0) and to be 2 or more.
                  return InitializedFields.IsBitSet(0) && Version >= 2;
              }
        }
    }
}
