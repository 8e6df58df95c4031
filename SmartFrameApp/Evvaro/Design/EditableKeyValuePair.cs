using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evvaro.Design
{
    /// <summary>
    /// Editable version of the <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>.
    /// This class is intenteded to be used in conjunction with the
    /// <see cref="Evvaro.Design.GenericDictionaryEditor"/> class.
    /// </summary>
    /// <typeparam name="TKey">Type that, when implemented, becomes a <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>'s <c>Key</c>.</typeparam>
    /// <typeparam name="TValue">Type that, when implemented, becomes a <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>'s <c>Value</c>.</typeparam>
    public class EditableKeyValuePair<TKey, TValue> : CustomTypeDescriptor
    {
        /// <summary>
        /// Must not be null when GetProperties runs, because every descriptor it builds reads from
        /// it.
        /// </summary>
        private GenericDictionaryEditorAttribute m_EditorAttribute;

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        /// <summary>
        /// Creates new instance of <see cref="Evvaro.Design.EditableKeyValuePair&lt;TKey,TValue&gt;" />.
        /// </summary>
        /// <param name="key">Key of the <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>.</param>
        /// <param name="value">Value of the <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>.</param>
        /// <param name="editorAttribute">
        /// <see cref="Evvaro.Design.GenericDictionaryEditorAttribute"/> that defines the types and
        /// attributes necessary for editing key and value editors.
        /// </param>
        public EditableKeyValuePair(TKey key, TValue value, GenericDictionaryEditorAttribute editorAttribute)
        {
            Key = key;
            Value = value;
            // Rejected here because GetProperties dereferences the attribute.
            if (editorAttribute == null)
            {
                throw new ArgumentNullException("editorAttribute");
            }
            m_EditorAttribute = editorAttribute;
        }

        /// <summary>
        /// The setter accepts null, but GetProperties then throws, so assign a non-null attribute
        /// before the pair is shown in a grid.
        /// </summary>
        public GenericDictionaryEditorAttribute EditorAttribute
        {
            get { return m_EditorAttribute; }
            set { m_EditorAttribute = value; }
        }

        /// <inheritdoc/>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored. The same two descriptors are returned whatever the
            // caller asks for.
            return GetProperties();
        }

        /// <inheritdoc/>
        public override PropertyDescriptorCollection GetProperties()
        {
            // Exactly two properties, Key and Value, are exposed. Every other public member,
            // including EditorAttribute, stays hidden from the property grid. Each proxy applies
            // the converter, editor, attribute provider and display name configured for its side.
            List<PropertyDescriptor> propDescriptors = new List<PropertyDescriptor>();

            // Create a proxy PropertyDescriptor for the Key property
            KeyValueDescriptor keyDesc = new KeyValueDescriptor(
                TypeDescriptor.CreateProperty(GetType(), "Key", typeof(TKey)),
                EditorAttribute.KeyConverterType,
                EditorAttribute.KeyEditorType,
                EditorAttribute.KeyAttributeProviderType,
                EditorAttribute.KeyDisplayName);
            propDescriptors.Add(keyDesc);

            // Create a proxy PropertyDescriptor for the Value property
            KeyValueDescriptor valueDesc = new KeyValueDescriptor(
                TypeDescriptor.CreateProperty(GetType(), "Value", typeof(TValue)),
                EditorAttribute.ValueConverterType,
                EditorAttribute.ValueEditorType,
                EditorAttribute.ValueAttributeProviderType,
                EditorAttribute.ValueDisplayName);
            propDescriptors.Add(valueDesc);

            return new PropertyDescriptorCollection(propDescriptors.ToArray());
        }

        /// <inheritdoc/>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returning this makes the proxy descriptors read and write Key and Value on this pair
            // itself.
            return this;
        }
    }
}
