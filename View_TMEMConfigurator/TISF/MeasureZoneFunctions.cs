/*
 * Names the four measure zone functions, numbered from 1, converted through ResourceEnumConverter.
 */
using System.ComponentModel;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum MeasureZoneFunctions
    {
        STOPBAR = 1,
        ADVANCE_DETECTION = 2,
        STATISTICS = 3,
        ADS = 4
    }
}
