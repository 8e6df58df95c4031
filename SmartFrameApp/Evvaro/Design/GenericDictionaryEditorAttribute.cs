using System;

namespace Evvaro.Design
{
    /// <summary>
    /// Put beside a GenericDictionaryEditor on a dictionary property: converters, editors,
    /// attribute providers and display names for the Key and Value of its entries. Unset members
    /// leave the defaults of the types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GenericDictionaryEditorAttribute : Attribute
    {
        public Type KeyConverterType { get; set; }
        public Type KeyEditorType { get; set; }
        public Type KeyAttributeProviderType { get; set; }
        public string KeyDisplayName { get; set; }

        public Type ValueConverterType { get; set; }
        public Type ValueEditorType { get; set; }
        public Type ValueAttributeProviderType { get; set; }
        public string ValueDisplayName { get; set; }

        /// <summary>
        /// Caption of the editor dialog; null keeps the default caption.
        /// </summary>
        public string Title { get; set; }

        public DisplayTextFormats DisplayTextFormat { get; set; }

        /// <summary>
        /// How the editor lists an entry: "key: value" or the value alone.
        /// </summary>
        public enum DisplayTextFormats
        {
            KeyValue,
            ValueOnly,
            // Name the TMEM configurator uses.
            KeyOnly,
        }
    }
}
