/*
 * Holds shared string constants for the services: XML namespace identifiers, with the type and
 * Windows-service namespaces nested under the default one, and relative address paths for three
 * services.
 */
namespace SmartFrame.Basic.Services
{
    public static class Common
    {
        internal const string DefaultNameSpace = "http://schemas.branetor.de/SmartFrameServices";

        public const string NamespaceWindowsServices = "http://schemas.branetor.de/SmartFrameServices/WindowsServices";
        public const string NamespaceTypes = "http://schemas.branetor.de/SmartFrameServices/Types";

        public static readonly string ServiceAddressSFData = "WindowsServices/SFData";
        public static readonly string ServiceAddressControlHW = "WindowsServices/ControlHW";
        public static readonly string ServiceAddressDebug = "WindowsServices/Debug";
    }
}
