/*
 * Plain container of seven string properties (countdown value, firmware version, serial number,
 * model number, RTC, temperature, interface version) with no logic or validation.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    internal class DataToDisplayInInfoRect
    {
        public string CountDownValue { get; set; }
        public string FWVersion { get; set; }
        public string SerialNo { get; set; }
        public string ModelNo { get; set; }
        public string RTC { get; set; }
        public string Temperature { get; set; }
        public string InterfaceVersion { get; set; }
    }
}
