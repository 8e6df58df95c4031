/*
 * Plain data record pairing a numeric ID with a content key, name and description.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator {
    public class ItemData {
        public uint ID { get; set; }
        public string ContentKey { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
