/*
 * Holds a display name, short name and description for one item, plus a dictionary type that maps
 * keys of any type to such descriptors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace SmartFrame.Basic
{
    public class ItemDescriptor
    {
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string Description { get; private set; }
        public ItemDescriptor(string name, string shortName, string description)
        {
            Name = name;
            // A null, empty or whitespace-only short name falls back to the full name, so
            // ShortName is null only when name is null.
            ShortName = string.IsNullOrWhiteSpace(shortName) ? name : shortName;
            Description = description;
        }
    }
    /// <seealso cref="System.Collections.Generic.Dictionary{TKey, SmartFrame.Basic.ItemDescriptor}" />
    public class ItemSetDescription<TKey> : Dictionary<TKey, ItemDescriptor>
    {
    }
}
