/*
 * Intel or Motorola byte-order choice that is kept only for reading values from older desktop
 * files.
 */
using System;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [Obsolete("enum MessageFormat is deprecated, please use SmartFrame.Basic.CANSpec.DataFormat instead. Usage of this enum shall be limited to read of legacy Desktop-Files.")]
    public enum MessageFormat
    {
        INTEL,
        MOTOROLA
    }
}
