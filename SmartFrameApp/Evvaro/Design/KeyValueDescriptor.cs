using System;
using System.ComponentModel;

namespace Evvaro.Design
{
    /// <summary>
    /// Stands for the Key or Value property of an EditableKeyValuePair with the converter, editor,
    /// attributes and display name given by GenericDictionaryEditorAttribute.
    /// </summary>
    public class KeyValueDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor m_Descriptor;
        private readonly Type m_ConverterType;
        private readonly Type m_EditorType;
        private readonly Type m_AttributeProviderType;
        private readonly string m_DisplayName;

        public KeyValueDescriptor(PropertyDescriptor descriptor, Type converterType, Type editorType, Type attributeProviderType, string displayName)
            : base(descriptor)
        {
            m_Descriptor = descriptor;
            m_ConverterType = converterType;
            m_EditorType = editorType;
            m_AttributeProviderType = attributeProviderType;
            m_DisplayName = displayName;
        }

        /// <summary>
        /// A null or empty display name falls back to the wrapped one.
        /// </summary>
        public override string DisplayName => string.IsNullOrEmpty(m_DisplayName) ? base.DisplayName : m_DisplayName;

        /// <summary>
        /// A new converter is created on each read, so the type needs a public parameterless
        /// constructor.
        /// </summary>
        public override TypeConverter Converter => m_ConverterType != null ? (TypeConverter)Activator.CreateInstance(m_ConverterType) : base.Converter;

        /// <summary>
        /// A new provider is created on each read and is given the property type. IsReadOnly reads
        /// this too.
        /// </summary>
        public override AttributeCollection Attributes => m_AttributeProviderType != null
            ? ((AttributeProvider)Activator.CreateInstance(m_AttributeProviderType)).GetAttributes(PropertyType)
            : base.Attributes;

        public override object GetEditor(Type editorBaseType)
        {
            return m_EditorType != null ? Activator.CreateInstance(m_EditorType) : base.GetEditor(editorBaseType);
        }

        public override Type ComponentType => m_Descriptor.ComponentType;

        /// <summary>
        /// The property is read-only if the wrapped one is, or if the attributes, possibly from the
        /// provider, contain ReadOnlyAttribute.Yes.
        /// </summary>
        public override bool IsReadOnly => m_Descriptor.IsReadOnly || Attributes.Contains(ReadOnlyAttribute.Yes);

        public override Type PropertyType => m_Descriptor.PropertyType;

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            return m_Descriptor.GetValue(component);
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            m_Descriptor.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Always true, so the property grid treats every value as changed from its default.
            return true;
        }
    }
}
