/*
 * Holds shared property name constants; ObservableList uses the count, indexer and values names
 * when it raises PropertyChanged.
 */
namespace SmartFrame.Basic
{
    /// <summary>
    /// Common Class of SmartFrame Workspace
    /// </summary>
    public class PropertyName
    {
        public const string CountString = "Count";
        /// <summary>
        /// Item[] is the name that bindings to an indexer listen for.
        /// </summary>
        public const string IndexerName = "Item[]";
        public const string KeysName = "Keys";
        public const string ValuesName = "Values";

        public PropertyName() { }
    }
}
