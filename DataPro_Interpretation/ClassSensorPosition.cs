/*
 * Holds a sensor's position and orientation offsets as properties that a property grid can show,
 * and converts them to and from SensorPosition. The constructor that takes a SensorPosition and
 * ToSensorPosition copy the same six offsets field by field; ID is copied in neither direction.
 * GetObjectData writes the six offsets by name, and the serialization constructor reads them back.
 * The two last orientation offsets are read only when more than four members are stored, so data
 * holding just the first four still loads.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [
    Serializable()
    ]
    public sealed class ClassSensorPosition : ISerializable
    {
        [Browsable(false)]
        public int ID { get; set; }

        [Browsable(true)]
        [Category("Position")]
        public float XPosOffset { get; set; }
        [Browsable(true)]
        [Category("Position")]
        public float YPosOffset { get; set; }
        /// <summary>
        /// Hidden from property grids, but it is still copied and serialized like the other
        /// offsets.
        /// </summary>
        [Browsable(false)]
        [Category("Position")]
        public float ZPosOffset { get; set; }

        [Browsable(true)]
        [Category("Position")]
        public float XOrientOffset { get; set; }
        [Browsable(true)]
        [Category("Position")]
        public float XZOrientOffset { get; set; }
        [Browsable(true)]
        [Category("Position")]
        public float YZOrientOffset { get; set; }

        /// <summary>
        /// Leaves every offset at 0 and ID at 0.
        /// </summary>
        public ClassSensorPosition() { }

        public ClassSensorPosition(SensorPosition position)
        {
              XPosOffset = position.XPosOffset;
              YPosOffset = position.YPosOffset;
              ZPosOffset = position.ZPosOffset;
              XOrientOffset = position.XOrientOffset;
              XZOrientOffset = position.XZOrientOffset;
              YZOrientOffset = position.YZOrientOffset;
        }

        public SensorPosition ToSensorPosition()
        {
              return new SensorPosition
              {
                  XPosOffset = XPosOffset
                  , YPosOffset = YPosOffset
                  , ZPosOffset = ZPosOffset
                  , XOrientOffset = XOrientOffset
                  , XZOrientOffset = XZOrientOffset
                  , YZOrientOffset = YZOrientOffset
              };
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
              info.AddValue("XPosOffset", XPosOffset);
              info.AddValue("YPosOffset", YPosOffset);
              info.AddValue("ZPosOffset", ZPosOffset);
              info.AddValue("XOrientOffset", XOrientOffset);
              info.AddValue("XZOrientOffset", XZOrientOffset);
              info.AddValue("YZOrientOffset", YZOrientOffset);
        }

        public ClassSensorPosition(SerializationInfo info, StreamingContext context)
        {
              // If any read throws, for example on a missing name, reading stops there: offsets
              // already read keep their values and the rest stay at 0.
              try
              {
                  XPosOffset = info.GetSingle("XPosOffset");
                  YPosOffset = info.GetSingle("YPosOffset");
                  ZPosOffset = info.GetSingle("ZPosOffset");
                  XOrientOffset = info.GetSingle("XOrientOffset");
                  // With four or fewer stored members, XZOrientOffset and YZOrientOffset keep
                  // their default of 0.
                  if (info.MemberCount > 4)
                  {
                      XZOrientOffset = info.GetSingle("XZOrientOffset");
                      YZOrientOffset = info.GetSingle("YZOrientOffset");
                  }
              }
              catch
              {
              }
        }
    }
}
