using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

namespace Evvaro.Design
{
    /// <summary>
    /// Property grid editor for an IDictionary&lt;TKey, TValue&gt;: the entries are edited as
    /// EditableKeyValuePair items and written back into the dictionary when the dialog is
    /// accepted. A GenericDictionaryEditorAttribute on the property shapes the Key and Value.
    /// </summary>
    public class GenericDictionaryEditor<TKey, TValue> : CollectionEditor
    {
        private GenericDictionaryEditorAttribute m_EditorAttribute = new GenericDictionaryEditorAttribute();

        public GenericDictionaryEditor(Type type) : base(type) { }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The attribute is read anew on each edit and falls back to the defaults without a
            // context or attribute. It must be set before base.EditValue, because the items are
            // created during that call.
            m_EditorAttribute = context?.PropertyDescriptor?.Attributes[typeof(GenericDictionaryEditorAttribute)] as GenericDictionaryEditorAttribute
                ?? new GenericDictionaryEditorAttribute();
            return base.EditValue(context, provider, value);
        }

        protected override Type CreateCollectionItemType()
        {
            return typeof(EditableKeyValuePair<TKey, TValue>);
        }

        protected override object CreateInstance(Type itemType)
        {
            // New entries start with the defaults from DefaultProvider for key and value.
            return new EditableKeyValuePair<TKey, TValue>(new DefaultProvider<TKey>().GetDefault(DefaultUsage.Key),
                new DefaultProvider<TValue>().GetDefault(DefaultUsage.Value), m_EditorAttribute);
        }

        protected override object[] GetItems(object editValue)
        {
            IDictionary<TKey, TValue> dictionary = editValue as IDictionary<TKey, TValue>;
            if (dictionary == null)
            {
                return new object[0];
            }
            // The items are copies, so edits reach the dictionary only through SetItems.
            return dictionary.Select(pair => (object)new EditableKeyValuePair<TKey, TValue>(pair.Key, pair.Value, m_EditorAttribute)).ToArray();
        }

        protected override object SetItems(object editValue, object[] value)
        {
            IDictionary<TKey, TValue> dictionary = editValue as IDictionary<TKey, TValue>;
            if (dictionary != null)
            {
                // The dictionary is cleared and refilled. With duplicate keys the indexer lets the
                // later entry win rather than throwing.
                dictionary.Clear();
                foreach (EditableKeyValuePair<TKey, TValue> pair in value)
                {
                    dictionary[pair.Key] = pair.Value;
                }
            }
            // The same dictionary instance is returned.
            return editValue;
        }

        protected override string GetDisplayText(object value)
        {
            EditableKeyValuePair<TKey, TValue> pair = value as EditableKeyValuePair<TKey, TValue>;
            if (pair != null && m_EditorAttribute.DisplayTextFormat == GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly)
            {
                return string.Format("{0}", pair.Value);
            }
            return pair != null ? string.Format("{0}: {1}", pair.Key, pair.Value) : base.GetDisplayText(value);
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm form = base.CreateCollectionForm();
            // The form title is changed only when the attribute gives one.
            if (m_EditorAttribute.Title != null)
            {
                form.Text = m_EditorAttribute.Title;
            }
            return form;
        }
    }
}
