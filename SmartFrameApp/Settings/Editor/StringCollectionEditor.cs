/*
 * Edits a List<string> in the standard collection dialog and uses static events to report when the
 * user accepts after changing something. Adding, removing or reordering an entry, or editing one
 * in the grid, sets a dirty flag. Clicking the accept button raises AcceptedWithChangedValues with
 * typeName only if the flag is set, then clears it. CreateCollectionForm wires the handlers by
 * finding the dialog's controls by index inside its first TableLayoutPanel, so they depend on the
 * layout the base class builds. Because the events are static, each subscriber hears from every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Editor
{
    public class StringCollectionEditor : CollectionEditor
    {
        protected CollectionForm collectionForm;
        protected string typeName = string.Empty;
        /// <summary>
        /// Dirty flag shared by the handlers below; only the accept handler clears it.
        /// </summary>
        private bool propertiesHaveChanged = false;

        public delegate void MyPropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);
        public static event MyPropertyValueChangedEventHandler MyPropertyValueChanged;

        /// <summary>
        /// Raised with the edited collection type whenever the list's selection changes.
        /// </summary>
        public static event EventHandler<Tuple<Type,CollectionEditorActions>> CollectionEditorAction;

        public static event PropertyChangedEventHandler AcceptedWithChangedValues;
        public StringCollectionEditor()
            : base(typeof(List<string>))
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            propertiesHaveChanged = true;
            // New entries start as empty strings, since string has no public parameterless
            // constructor for the base class to call.
            return string.Empty;
        }

        protected override void DestroyInstance(object instance)
        {
            propertiesHaveChanged = true;
            base.DestroyInstance(instance);
        }

        protected override CollectionForm CreateCollectionForm()
        {
            collectionForm = base.CreateCollectionForm();
            var _collectionForm = collectionForm;
            // Child positions 4, 5, 7 and 0 are taken as the list box, property grid, down button
            // and up button; the type checks skip a hook whose control has another type.
            var panel = _collectionForm.Controls[0] as TableLayoutPanel;
            (_collectionForm.AcceptButton as Button).Click += CustomCollectionEditor_Click;
            if (panel != null)
            {
                var lb = panel.Controls[4] as ListBox;
                if (lb != null)
                {
                    lb.SelectedValueChanged += Lb_SelectedValueChanged;
                }

                if (panel.Controls[5] as PropertyGrid is PropertyGrid propertyGrid)
                {
                    propertyGrid.PropertyValueChanged
                        += new PropertyValueChangedEventHandler(propertyGrid_PropertyValueChanged);
                }

                // Both order buttons share one handler, because only the fact that a move happened
                // is recorded.
                if (panel.Controls[7] is Button down)
                {
                    down.Click += CustomCollectionEditor_OrderChangeClick;
                }

                if (panel.Controls[0] is Button up)
                {
                    up.Click += CustomCollectionEditor_OrderChangeClick;
                }
            }

            return collectionForm;
        }

        private void Lb_SelectedValueChanged(object sender, EventArgs e)
        {
            CollectionEditorAction?.Invoke(this, new Tuple<Type, CollectionEditorActions>(CollectionType, CollectionEditorActions.SelectionChanged));
        }

        private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            MyPropertyValueChanged?.Invoke(sender, e);

            propertiesHaveChanged = true;
        }

        private void CustomCollectionEditor_OrderChangeClick(object sender, EventArgs e)
        {
            propertiesHaveChanged = true;
        }

        private void CustomCollectionEditor_Click(object sender, EventArgs e)
        {
            if (propertiesHaveChanged)
            {
                // typeName is empty unless a derived editor sets it, and it tells listeners which
                // setting changed.
                AcceptedWithChangedValues?.Invoke(sender, new PropertyChangedEventArgs(typeName));
            }
            // Reset even when nothing changed, so the next time the dialog opens it starts with a
            // clean flag.
            propertiesHaveChanged = false;
        }
    }
}
