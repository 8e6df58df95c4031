/*
 * Enums for time-to-string formats and for physical units. Each unit carries its display text
 * through StringValueAttribute, such as "[m/s]" for MeterPerSecond.
 */
namespace SmartFrame.App.Manager.Helper
{
    /// <summary>
    /// Each member name spells out its layout pattern. NoFormat comes first, so it has value 0 and
    /// is the default of an unset field.
    /// </summary>
    public enum TimeToStringFormats
    {
        NoFormat,
        hh_mm_ss,
        hh_mm_ss_f,
        d_hh_mm_ss_f,
        d_hh_mm_ss_ff,
        d_hh_mm_ss_fff,
        yyyy_mm_dd_hh_mm_ss,
    }

    public enum Units
    {
        /// <summary>
        /// NoUnit is explicitly 0, so an unset Units field means NoUnit. Later members count up
        /// from it, making DisplayHexadecimal 1 and MeterPerSecond 2.
        /// </summary>
        [StringValueAttribute("")]
        NoUnit = 0,
        /// <summary>
        /// DisplayHexadecimal is not a physical unit, and its attribute text is the member name
        /// rather than a bracketed unit.
        /// </summary>
        [StringValueAttribute("DisplayHexadecimal")]
        DisplayHexadecimal,
        [StringValueAttribute("[m/s]")]
        MeterPerSecond,
        [StringValueAttribute("[m/s^2]")]
        MeterPerSquareSecond,
        [StringValueAttribute("[m/bin]")]
        MeterPerBin,
        [StringValueAttribute("[m/(s*bin)]")]
        MeterPerSecondPerBin,
        [StringValueAttribute("[ms]")]
        MilliSecond,
        [StringValueAttribute("[s]")]
        Second,
        [StringValueAttribute("[m]")]
        Meter,
        [StringValueAttribute("[1/m]")]
        MeterInv,
        [StringValueAttribute("[dB]")]
        dB,
        [StringValueAttribute("[Hz]")]
        Hz,
        [StringValueAttribute("[kHz]")]
        kHz,
        [StringValueAttribute("[MHz]")]
        MHz,
        [StringValueAttribute("[GHz]")]
        GHz,
        [StringValueAttribute("[rad]")]
        Rad,
        [StringValueAttribute("[rad/s]")]
        RadPerSecond,
        [StringValueAttribute("[rad/s^2]")]
        RadPerSquareSecond,
        [StringValueAttribute("[Bin]")]
        Bin,
        [StringValueAttribute("[°]")]
        Deg,
        [StringValueAttribute("[°/min]")]
        DegPerMin,
        [StringValueAttribute("[°/s]")]
        DegPerSecond,
        [StringValueAttribute("[m^2]")]
        SquareMeter,
        [StringValueAttribute("[Grad^2]")]
        DiffPhaseVariance,
        [StringValueAttribute("[dBm]")]
        dBm,
        /// <summary>
        /// MicroSecond is last, with value 25. Inserting a member earlier in the list would shift
        /// the numeric value of every member after it.
        /// </summary>
        [StringValueAttribute("[µs]")]
        MicroSecond,
    }
}
