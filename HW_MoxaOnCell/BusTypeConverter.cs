/*
 * Gives the MoxaOnCell module its own BusTypeConverter type, which inherits everything from the
 * generic converter unchanged.
 */
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules;


namespace SmartFrame.Modules.HW.MoxaOnCell
{
    public class BusTypeConverter : SmartFrame.Generic.TypeConverters.BusTypeConverter
    {
        public BusTypeConverter() : base()
        {

        }
    }
}
