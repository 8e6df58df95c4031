/*
 * Extends the standard collection editor dialog so that its edits can be watched and undone.
 * CreateCollectionForm reaches into the dialog's control layout by index to hook the item list,
 * the property grid, the accept button and two buttons, and to adjust texts. Each property grid
 * edit raises static events and records the first old value per property and component in
 * OriginalValues. Closing by the user replays those values in CancelChanges, while accepting
 * raises AcceptedWithChangedValues if anything changed. The events are static, so subscribers hear
 * from every editor instance. ChooseFolderEditor is a separate modal editor that picks a folder
 * path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Editor
{
    public class CustomCollectionEditor : CollectionEditor
    {
        public delegate void MyPropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

        /// <summary>
        /// Raised for each property grid edit, and again for each value restored on cancel.
        /// </summary>
        public static event MyPropertyValueChangedEventHandler MyPropertyValueChanged;
        public static event EventHandler<CustomPropertyChangedEventArgs> CustomPropertyChanged;

        /// <summary>
        /// Reports the collection type together with a selection change, a dialog close or a
        /// cancellation.
        /// </summary>
        public static event EventHandler<Tuple<Type, CollectionEditorActions>> CollectionEditorAction;

        public static event PropertyChangedEventHandler AcceptedWithChangedValues;


        /// <summary>
        /// Set by any property edit, item add or remove, or click on either hooked button; cleared
        /// when the accept button is clicked.
        /// </summary>
        private bool propertiesHaveChanged;

        protected CollectionForm collectionForm;
        /// <summary>
        /// Old values to put back on cancel, keyed by descriptor and the components they apply to.
        /// Tuple equality compares the arrays by reference, so each recorded change becomes its own
        /// entry; duplicates are avoided by getOriginalValuesToRestore instead.
        /// </summary>
        private Dictionary<Tuple<PropertyDescriptor, object[]>, object> OriginalValues = new Dictionary<Tuple<PropertyDescriptor, object[]>, object>();

        /// <summary>
        /// Derived editors override this to hide the property grid toolbar; here the toolbar stays
        /// visible.
        /// </summary>
        [DefaultValue(false)]
        protected virtual bool HideToolBar
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When not empty, replaces the dialog caption.
        /// </summary>
        protected string collectionFormText = string.Empty;
        /// <summary>
        /// Sent as PropertyName in AcceptedWithChangedValues.
        /// </summary>
        protected string typeName = string.Empty;


        public CustomCollectionEditor(Type type) : base(type) { }

        protected override CollectionForm CreateCollectionForm()
        {
            collectionForm = base.CreateCollectionForm();
            collectionForm.FormClosed += OnCollectionFormClosed;
            collectionForm.FormClosing += OnFormClosing;

            // change some texts and property persentation in the dialog
            Form dialog = collectionForm as Form;
            // The base dialog keeps its layout panel as its first control, and the indexes below
            // depend on that layout. Each as-cast followed by a null or type check skips its hook
            // when the control found there differs.
            TableLayoutPanel infoPanel = dialog.Controls[0] as TableLayoutPanel;
            (dialog.AcceptButton as Button).Click += CustomCollectionEditor_Click;

            if (infoPanel != null)
            {
                ListBox listBox = infoPanel.Controls[4] as ListBox;
                if (listBox != null)
                    listBox.SelectedValueChanged += Lb_SelectedValueChanged;

                if (infoPanel.Controls[3] is Label)
                {
                    Label lb = infoPanel.Controls[3] as Label;
                    lb.Text = string.Empty;
                }

                if (infoPanel.Controls[5] is PropertyGrid)
                {
                    PropertyGrid propertyGrid = infoPanel.Controls[5] as PropertyGrid;
                    propertyGrid.HelpVisible = true;
                    propertyGrid.PropertyValueChanged += propertyGrid_PropertyValueChanged;
                    propertyGrid.SelectedObjectsChanged += propertyGrid_SelectedObjectChanged;
                    propertyGrid.ToolbarVisible = !HideToolBar;
                }

                // Clicks on the buttons at indexes 7 and 0 only set propertiesHaveChanged here.
                Button moveDown = infoPanel.Controls[7] as Button;
                if (moveDown != null)
                    moveDown.Click += CustomCollectionEditor_OrderChangeClick;

                Button moveUp = infoPanel.Controls[0] as Button;
                if (moveUp != null)
                    moveUp.Click += CustomCollectionEditor_OrderChangeClick;
            }

            if (collectionFormText != string.Empty)
                collectionForm.Text = collectionFormText;

            return this.collectionForm;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Recorded values are restored only for CloseReason.UserClosing, but the record is
            // cleared on every close so nothing carries over to the next session.
            if (e.CloseReason == CloseReason.UserClosing)
                CancelChanges();
            OriginalValues.Clear();
        }

        private void Lb_SelectedValueChanged(object sender, EventArgs e)
        {
            CollectionEditorAction?.Invoke(this, new Tuple<Type, CollectionEditorActions>(base.CollectionType, CollectionEditorActions.SelectionChanged));
        }
        private void OnCollectionFormClosed(object sender, FormClosedEventArgs e)
        {
            CollectionEditorAction?.Invoke(this, new Tuple<Type, CollectionEditorActions>(base.CollectionType, CollectionEditorActions.Closed));
        }

        // rises the accepted event when the dialogs change is accepted
        private void CustomCollectionEditor_Click(object sender, EventArgs e)
        {
            // Listeners only hear about an accept that followed an actual change.
            if (propertiesHaveChanged)
            {
                // raise event
                AcceptedWithChangedValues?.Invoke(sender, new PropertyChangedEventArgs(typeName));
            }

            propertiesHaveChanged = false;
        }

        /// <summary>
        /// gets the list of original values to restore if the dialog is canceled called every time the propertygrid value has been changed
        /// </summary>
        /// <param name="descriptor">the property that has been changed</param>
        /// <param name="Targets">the array of changed items</param>
        /// <returns>array of objects that has to be restored</returns>
        private object[] getOriginalValuesToRestore(PropertyDescriptor descriptor, object[] Targets)
        {
            // Only reflection-based descriptors are tracked, recognised by their runtime type
            // name; for any other descriptor this returns null and nothing is recorded.
            if (!descriptor.GetType().Name.StartsWith("ReflectPropertyDescriptor"))
                return null;

            var res = new List<object>(Targets);
            // Drops every target that already has an original recorded for a property of the same
            // name, so the first old value wins. Example: targets A and B, with an entry for that
            // property covering A, leave only B.
            foreach (var tuple in OriginalValues.Keys)
            {
                if (tuple.Item1.Name.Equals(descriptor.Name))
                {
                    foreach (object comp in Targets)
                        if (tuple.Item2.Contains(comp))
                            res.Remove(comp);
                }
            }
            // Null when all targets are already covered, so the caller adds no entry.
            if (!res.Any())
                return null;
            return res.ToArray();
        }

        protected virtual void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            MyPropertyValueChanged?.Invoke(sender, e);

            PropertyGrid propertyGrid = sender as PropertyGrid;
            // One CustomPropertyChanged per selected component, carrying the value from before
            // this edit.
            foreach (var comp in propertyGrid.SelectedObjects)
                CustomPropertyChanged?.Invoke(this, new CustomPropertyChangedEventArgs(e.ChangedItem.PropertyDescriptor, comp, e.OldValue));
            // e.OldValue is stored only for the components still lacking an original, keyed by
            // this descriptor.
            var orgObjs = getOriginalValuesToRestore(e.ChangedItem.PropertyDescriptor, propertyGrid.SelectedObjects);
            if (orgObjs != null)
                OriginalValues[new Tuple<PropertyDescriptor, object[]>(e.ChangedItem.PropertyDescriptor, orgObjs)] = e.OldValue;
            propertiesHaveChanged = true;
        }

        protected virtual void propertyGrid_SelectedObjectChanged(object sender, EventArgs e)
        {
        }

        private void CustomCollectionEditor_OrderChangeClick(object sender, EventArgs e)
        {
            propertiesHaveChanged = true;
        }

        /// <summary>
        /// Removing or adding an item counts as a change for the accept event.
        /// </summary>
        protected override void DestroyInstance(object instance)
        {
            propertiesHaveChanged = true;
            base.DestroyInstance(instance);
        }

        protected override object CreateInstance(Type itemType)
        {
            propertiesHaveChanged = true;
            return base.CreateInstance(itemType);
        }
        /// <summary>
        /// Minimal grid item that only carries a descriptor, so CancelChanges can build
        /// PropertyValueChangedEventArgs without a real grid entry.
        /// </summary>
        class cancelItem : GridItem
        {
            private readonly PropertyDescriptor descriptor;

            public override GridItemCollection GridItems => null;

            public override GridItemType GridItemType => GridItemType.Property;

            public override string Label => string.Empty;

            public override GridItem Parent => null;

            public override PropertyDescriptor PropertyDescriptor => descriptor;

            public override object Value => null;

            public override bool Select()
            {
                return false;
            }

            public cancelItem(PropertyDescriptor dscr)
            {
                descriptor = dscr;
            }
        }
        protected override void CancelChanges()
        {
            // The CancelChanges action is raised before any value is restored.
            CollectionEditorAction?.Invoke(this, new Tuple<Type, CollectionEditorActions>(base.CollectionType, CollectionEditorActions.CancelChanges));

            foreach (var kvPair in OriginalValues)
            {
                foreach (var comp in kvPair.Key.Item2)
                {
                    try
                    {
                        // Each restore raises MyPropertyValueChanged with the restored value
                        // passed as the old value. A component whose SetValue throws is skipped,
                        // and the loop goes on.
                        kvPair.Key.Item1.SetValue(comp, kvPair.Value);
                        MyPropertyValueChanged?.Invoke(this, new PropertyValueChangedEventArgs(new cancelItem(kvPair.Key.Item1), kvPair.Value));
                    }
                    catch { }// its safe
                }
            }
            // Cleared before the base cancel so that a later close does not restore the same
            // values again.
            OriginalValues.Clear();
            base.CancelChanges();
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Announces the current value of the edited property before the dialog opens.
            CustomPropertyChanged?.Invoke(this, new CustomPropertyChangedEventArgs(context.PropertyDescriptor, context.Instance, value));

            return base.EditValue(context, provider, value);
        }
    }

    /// <summary>
    /// Immutable record of a descriptor, the component it belongs to and a value.
    /// </summary>
    public class CustomPropertyChangedEventArgs : EventArgs
    {
        public PropertyDescriptor Descriptor { get; private set; }
        public object Component { get; private set; }
        public object Value { get; private set; }

        public CustomPropertyChangedEventArgs(PropertyDescriptor descriptor, object component, object value)
        {
            Descriptor = descriptor;
            Component = component;
            Value = value;
        }
    }

    public class ChooseFolderEditor : UITypeEditor
    {
        /// <summary>
        /// One dialog per editor instance, reused across edits.
        /// </summary>
        private FolderBrowserDialog fbd = new FolderBrowserDialog();

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Starts at the current value, or at an empty path when the value is null. On OK the
            // chosen path string is returned; otherwise the base UITypeEditor result, the
            // unchanged value, is returned.
            fbd.SelectedPath = value?.ToString() ?? string.Empty;
            if (fbd.ShowDialog() == DialogResult.OK)
                return fbd.SelectedPath;
            return base.EditValue(context, provider, value);
        }
    }
}
