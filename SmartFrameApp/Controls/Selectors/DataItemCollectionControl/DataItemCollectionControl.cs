/*
 * Shows a CustomBindingList of DataItem objects as a flow panel of DataItemButton controls, with a
 * panel of command buttons on one side, an optional filter bar, and actions to add, remove,
 * reorder, import and export items. The list's ListChanged event drives the view: structural
 * changes rebuild the buttons through UpdateButtons and are passed on as ListChanged, while
 * per-item changes are passed on as ItemChanged and only trigger a repaint. Selection is kept on
 * the DataItem objects themselves, so clicks and Ctrl+A change item state, and the move, remove
 * and export actions act on whichever items are selected. SetupControl recomputes the layout on
 * load, on resize and when ButtonsPosition changes. Import deserializes a saved list through a
 * binder that only admits listed types, lets a dialog merge it, and then replaces the list
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Controls.Selectors.DataItemCollectionControl
{
    public partial class DataItemCollectionControl : UserControl
    {
        /// <summary>
        /// Shared by every instance and filled from the resources by the first constructor that
        /// finds them null.
        /// </summary>
        private static Bitmap plus2_bitmap = null;
        private static Bitmap minus2_bitmap = null;
        private static Bitmap import_icon_16x16_bitmap = null;
        private static Bitmap export_icon_16x16_bitmap = null;

        /// <summary>
        /// Default colours returned and replaced through the Gradient* properties below.
        /// </summary>
        protected Color gradientButtonDark = Color.FromArgb(178, 193, 140);
        protected Color gradientButtonLight = Color.FromArgb(234, 240, 207);
        protected Color gradientButtonHoverDark = Color.FromArgb(247, 192, 91);
        protected Color gradientButtonHoverLight = Color.FromArgb(255, 255, 220);
        protected Color gradientButtonSelectedDark = Color.FromArgb(239, 150, 21);
        protected Color gradientButtonSelectedLight = Color.FromArgb(251, 230, 148);

        /// <summary>
        /// Starts at 0 until ButtonHeight is set, because the setter's minimum of 18 only applies
        /// to assigned values.
        /// </summary>
        protected int buttonHeight;

        /// <summary>
        /// SetupControl lays out only Left, Right, Bottom and Top. Top|Bottom is matched but
        /// changes nothing, and any other combination matches no case and also leaves the current
        /// layout.
        /// </summary>
        protected AnchorStyles buttonsPosition = System.Windows.Forms.AnchorStyles.Bottom;
        private bool showImportExportButtons = true;
        private bool showFilter = false;
        private bool showSymbol = false;
        private Padding symbolMargin = new Padding(5);

        /// <summary>
        /// Replacing this list through ItemList calls SetupItemList again, so the handler is
        /// attached to the new list.
        /// </summary>
        private CustomBindingList<DataItem> itemList = new CustomBindingList<DataItem>();
        /// <summary>
        /// Types the Add button can create. Adding needs a constructor that takes the item name as
        /// a string, and GetTypesToExportArray needs a parameterless one.
        /// </summary>
        private Type[] dataItemTypes = new Type[] { typeof(DataItem) };

        /// <summary>
        /// Lets UpdateButtons re-queue itself on the UI thread.
        /// </summary>
        private delegate void UpdateButtonsInvoked();

        public DataItemCollectionControl()
        {
            if (DataItemCollectionControl.plus2_bitmap == null)
            {
                DataItemCollectionControl.plus2_bitmap = Properties.Resources.plus2;
            }
            if (DataItemCollectionControl.minus2_bitmap == null)
            {
                DataItemCollectionControl.minus2_bitmap = Properties.Resources.minus2;
            }
            if (DataItemCollectionControl.import_icon_16x16_bitmap == null)
            {
                DataItemCollectionControl.import_icon_16x16_bitmap = Properties.Resources.import_icon_16x16;
            }
            if (DataItemCollectionControl.export_icon_16x16_bitmap == null)
            {
                DataItemCollectionControl.export_icon_16x16_bitmap = Properties.Resources.export_icon_16x16;
            }

            // The bitmaps are loaded before the designer code runs, and the list handler is
            // attached after it.
            InitializeComponent();
            SetupItemList();
        }

        private void SetupItemList()
        {
            this.itemList.AllowNew = true;              // Default value
            this.itemList.AllowRemove = true;           // Default value
            this.itemList.RaiseListChangedEvents = true;        // Default value
            this.itemList.AllowEdit = true;             // Default value
            // Removing before adding keeps exactly one subscription when this method runs again on
            // the same list.
            this.itemList.ListChanged -= new ListChangedEventHandler(this.itemList_ListChanged);
            this.itemList.ListChanged += new ListChangedEventHandler(this.itemList_ListChanged);
        }

        private void DataItemCollectionControl_Load(object sender, EventArgs e)
        {
            // Layout is deferred to Load, because only then does the control have its final size.
            SetupControl();
            this.chkFilter.Text = Properties.Resources.chkFilter;
        }

        [DescriptionAttribute("Specifies the height of each button on the OutlookBar"),
         CategoryAttribute("Layout")]
        public int ButtonHeight
        {
            get
            {
                return buttonHeight;
            }
            set
            {
                // Values are clamped to at least 18, so 10 is stored as 18 and 30 is stored as 30.
                if (value > 18)
                {
                    buttonHeight = value;
                }
                else
                {
                    buttonHeight = 18;
                }
            }
        }
        [Browsable(false)]
        public int ButtonWidth
        {
            get
            {
                // The panel width minus 2, and minus the scrollbar when it shows. For example, 200
                // − 2 − 17 = 181 with a 17-pixel scrollbar. The value is clamped to 1 so a button
                // never gets a zero or negative width.
                int width = flpItemButtonCollection.Width - 2 - (flpItemButtonCollection.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0);
                if (width <= 0) { return 1; }
                return width;
            }
        }

        [Description("Dark gradient color of the button"),
        Category("Appearance")]
        public Color GradientButtonNormalDark
        {
            get { return gradientButtonDark; }
            set { gradientButtonDark = value; }
        }

        [Description("Light gradient color of the button"),
        Category("Appearance")]
        public Color GradientButtonNormalLight
        {
            get { return gradientButtonLight; }
            set { gradientButtonLight = value; }
        }

        [Description("Dark gradient color of the button when the mouse is moving over it"),
        Category("Appearance")]
        public Color GradientButtonHoverDark
        {
            get { return gradientButtonHoverDark; }
            set { gradientButtonHoverDark = value; }
        }

        [Description("Light gradient color of the button when the mouse is moving over it"),
        Category("Appearance")]
        public Color GradientButtonHoverLight
        {
            get { return gradientButtonHoverLight; }
            set { gradientButtonHoverLight = value; }
        }

        [Description("Dark gradient color of the seleced button"),
        Category("Appearance")]
        public Color GradientButtonSelectedDark
        {
            get { return gradientButtonSelectedDark; }
            set { gradientButtonSelectedDark = value; }
        }

        [Description("Light gradient color of the seleced button"),
        Category("Appearance")]
        public Color GradientButtonSelectedLight
        {
            get { return gradientButtonSelectedLight; }
            set { gradientButtonSelectedLight = value; }
        }

        [Description("Specifies if the control buttons are below, on top, left or right of items collection"),
        Category("Layout")]
        public AnchorStyles ButtonsPosition
        {
            get { return buttonsPosition; }
            set
            {
                // The layout is redone at once, not on the next resize.
                buttonsPosition = value;
                SetupControl();
            }
        }

        [Description("Specifies if buttons for item import and export are displayed"),
         Category("Layout")]
        public bool ShowImportExportButtons
        {
            get { return showImportExportButtons; }
            set
            {
                showImportExportButtons = value;
                btnImport.Visible = value;
                btnExport.Visible = value;
            }
        }

        [Description("Specifies if the filter controls are displayed"),
         Category("Layout")]
        public bool ShowFilter
        {
            get { return showFilter; }
            set
            {
                // Only the filter bar's visibility changes here. The item panel keeps its top
                // offset until SetupControl next runs on load or resize.
                showFilter = value;
                flpFilter.Visible = value;
            }
        }


        [Description("Specifies if a status symbol should be drawn on the item buttons"),
         Category("Layout")]
        public bool ShowSymbol
        {
            get { return showSymbol; }
            set { showSymbol = value; }
        }

        [Description("Specifies if a status symbol should be drawn on the item buttons"),
             Category("Layout")]
        public Padding SymbolMargin
        {
            get { return symbolMargin; }
            set { symbolMargin = value; }
        }

        private void SetupControl()
        {
            // y is the top edge available below the filter bar, or 0 when the filter is hidden.
            // Example for Bottom: with a height of 300, a filter bottom of 25 and a 30-pixel
            // button panel, the items sit at y 25 with height 245 and the buttons sit at y 270.
            int y = 0;
            this.flpFilter.Visible = showFilter;
            if (showFilter) { y = this.flpFilter.Bounds.Bottom; }
            switch (buttonsPosition)
            {
                case AnchorStyles.Left:
                    flpButtons.Location = new System.Drawing.Point(0, y);
                    flpItemButtonCollection.Location = new System.Drawing.Point(flpButtons.Width, y);
                    flpButtons.FlowDirection = FlowDirection.TopDown;
                    flpItemButtonCollection.Size = new Size(this.Width - flpButtons.Width, this.Height - y);
                    break;

                case AnchorStyles.Right:
                    flpItemButtonCollection.Location = new System.Drawing.Point(0, y);
                    flpButtons.Location = new System.Drawing.Point(this.Width - flpButtons.Width, y);
                    flpButtons.FlowDirection = FlowDirection.TopDown;
                    flpItemButtonCollection.Size = new Size(this.Width - flpButtons.Width, this.Height - y);
                    break;

                case AnchorStyles.Bottom:
                    flpItemButtonCollection.Location = new System.Drawing.Point(0, y);
                    flpButtons.Location = new System.Drawing.Point(0, this.Height - flpButtons.Height);
                    flpButtons.FlowDirection = FlowDirection.LeftToRight;
                    flpItemButtonCollection.Size = new Size(this.Width, this.Height - flpButtons.Height - y);
                    break;

                case AnchorStyles.Top:
                    flpButtons.Location = new System.Drawing.Point(0, y);
                    // Placed under the button panel, whose Bottom already includes the y offset,
                    // so the height is the remainder of the control.
                    flpItemButtonCollection.Location = new System.Drawing.Point(0, flpButtons.Bottom);
                    flpButtons.FlowDirection = FlowDirection.LeftToRight;
                    flpItemButtonCollection.Size = new Size(this.Width, this.Height - flpButtons.Bottom);
                    break;

                case AnchorStyles.Top | AnchorStyles.Bottom:
                    break;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public CustomBindingList<DataItem> ItemList
        {
            get { return itemList; }
            set
            {
                // A null value fails in SetupItemList. Any other list gets the handler and a full
                // button rebuild.
                itemList = value;
                SetupItemList();
                UpdateButtons();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Type[] DataItemTypes
        {
            get { return dataItemTypes; }
            set
            {
                // The array is accepted only when every type strictly derives from DataItem, and
                // anything else is silently ignored. IsSubclassOf is false for DataItem itself, so
                // the base type cannot be set again. An empty array passes the check, and
                // afterwards add, import and export all return early.
                if (value.All(a => a.IsSubclassOf(typeof(DataItem))))
                {
                    dataItemTypes = value;
                }
            }
        }

        /// <summary>
        /// Existing buttons are reused: the panel is trimmed or padded until it has one button per
        /// item, and then item i is assigned to button i. For example, 5 buttons and 3 items
        /// removes the last 2 and maps the rest. A call from another thread queues itself with
        /// BeginInvoke and returns before the rebuild happens.
        /// </summary>
        void UpdateButtons()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateButtonsInvoked(this.UpdateButtons));
                return;
            }
            // Layout is suspended so that adding or removing many buttons causes one relayout
            // instead of one per control.
            flpItemButtonCollection.SuspendLayout();
            // Remove buttons if there are to many of them
            while (flpItemButtonCollection.Controls.Count > itemList.Count)
            {
                flpItemButtonCollection.Controls.RemoveAt(flpItemButtonCollection.Controls.Count - 1);
            }

            // Add buttons if there aren't enough of them
            while (flpItemButtonCollection.Controls.Count < itemList.Count)
            {
                DataItemButton button = new DataItemButton(this);
                button.Click += new EventHandler(newTemplateButton_Click);
                button.DoubleClick += new EventHandler(newTemplateButton_DoubleClick);
                flpItemButtonCollection.Controls.Add(button);
            }

            int i = 0;
            // The cast in this loop requires the panel to hold only DataItemButton controls.
            foreach (DataItemButton button in flpItemButtonCollection.Controls)
            {
                button.DataItem = itemList[i++];
            }
            flpItemButtonCollection.ResumeLayout();
            // Repaints the children as well, so reused buttons show their new items.
            this.Invalidate(true);

        }
        private void newTemplateButton_DoubleClick(object sender, EventArgs e)
        {
        }

        private void newTemplateButton_Click(object sender, EventArgs e)
        {
            // Only plain Ctrl counts as a Ctrl-click, so Ctrl+Shift takes this branch. A plain
            // click clears every selection and then selects the clicked item.
            if (Control.ModifierKeys != Keys.Control)
            {
                foreach (DataItem item in itemList)
                {
                    item.SilentSelection(false);
                }
            }
            // A Ctrl-click toggles the clicked item and leaves the others as they are.
            if (Control.ModifierKeys == Keys.Control)
            {
                ((DataItemButton)sender).DataItem.IsSelected = !((DataItemButton)sender).DataItem.IsSelected;
            }
            else
            {
                ((DataItemButton)sender).DataItem.IsSelected = true;
            }

            // Repaints the panel and every button so the new selection states are drawn.
            this.Invalidate(true);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+A selects every item, including buttons hidden by the filter. The key still
            // goes to the base handler, so it is not consumed here.
            if (keyData == (Keys.A | Keys.Control))
            {
                foreach (DataItem item in itemList)
                {
                    item.SilentSelection(true);
                }
                this.Invalidate(true);
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public event ListChangedEventHandler ListChanged;
        public event ListChangedEventHandler ItemChanged;

        private void itemList_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Add, delete, move and reset changes need the button set rebuilt before subscribers
            // hear of them. ItemChanged keeps the buttons and only repaints.
            if (e.ListChangedType != ListChangedType.ItemChanged)
            {
                UpdateButtons();
                if (ListChanged != null)
                {
                    ListChanged(sender, e);
                }
            }
            else
            {
                if (ItemChanged != null)
                {
                    ItemChanged(sender, e);
                }
                if (this.InvokeRequired)
                {
                    // Invoke waits until the UI thread has run the repaint.
                    this.Invoke(new System.Windows.Forms.MethodInvoker(this.Invalidate), true);
                }
                else
                {
                    this.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Base for generated names. If it is never set, null joins as empty, so the first name is
        /// " 0".
        /// </summary>
        public string DefaultItemName {get;set;}

        private void btnAddItem_Click(object sender, EventArgs e)
        {
            // Add item of selected type
            Type dataItemType = null;
            // With several types the user picks one, and cancelling returns null and adds nothing.
            // The choice also overwrites DefaultItemName with "New <type name>", which persists
            // for later adds.
            if (dataItemTypes.Length > 1)
            {
                ChooseTypeDlg choice = new ChooseTypeDlg(dataItemTypes.ToList());
                choice.ShowDialog();
                dataItemType = choice.SelectedType;
                if (dataItemType == null) { return; }
                DefaultItemName = "New " + dataItemType.Name;
            }
            else if(dataItemTypes.Length == 1)
            {
                dataItemType = dataItemTypes[0];
            }
            else
            {
                return;
            }

            int alias = 0;
            string itemName = string.Empty;
            // Tries the suffixes 0, 1, 2 and so on until the name is unused. For example, with
            // "New Item 0" and "New Item 1" already present, the new item is "New Item 2".
            do
            {
                itemName = DefaultItemName + " " + alias++;
            } while (itemList.Any(a => a.Name == itemName));

            // Adding raises ListChanged, which rebuilds the buttons.
            itemList.Add(Activator.CreateInstance(dataItemType, itemName) as DataItem);
        }

        private void btnRemoveItem_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(Properties.Resources.stringConfirmRemovingQuestion,
                Properties.Resources.stringConfirmRemovingTitle,
                MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) { return; }

            // Events stay off while the items are removed, so there is no rebuild for each one.
            // ToList takes a snapshot, because removing while enumerating the list would throw.
            // Each item is disposed before it is removed.
            itemList.RaiseListChangedEvents = false;
            itemList.Where(a => a.IsSelected).ToList().ForEach(a => { a.Dispose(); itemList.Remove(a); });
            itemList.RaiseListChangedEvents = true;
            // Raises one Reset, which runs UpdateButtons once and is forwarded as ListChanged.
            itemList.ResetBindings();
        }

        private void DataItemCollectionControl_Resize(object sender, EventArgs e)
        {
            SetupControl();
            this.Invalidate(true);
        }

        private void btnMoveItemUp_Click(object sender, EventArgs e)
        {
            // Items are moved in list order, topmost first.
            itemList.Where(a => a.IsSelected).ToList().ForEach(a => itemList.MoveItemUp(a));
        }

        private void btnMoveItemDown_Click(object sender, EventArgs e)
        {
            // Reversed, so the bottommost selected item moves first.
            itemList.Where(a => a.IsSelected).Reverse().ToList().ForEach(a => itemList.MoveItemDown(a));
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                if (dataItemTypes.Length == 0) { return; }

                OpenFileDialog openFileDialog = new OpenFileDialog();
                // The file filter is named after the first item type only.
                openFileDialog.Filter = dataItemTypes[0].Name + " settings |*.set";

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The allowed set combines the types reported by every item type. Building it
                    // creates one instance of each type.
                    binaryFormatter.Binder = new ImportBinder(GetTypesToExportArray());
                    using (FileStream fileStream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // A rejected type, a missing file or a root object that is not a
                        // List<DataItem> throws into the catch below before the current list is
                        // touched.
                        var items = (List<DataItem>)binaryFormatter.Deserialize(fileStream);
                        DataItemImportDialog importDialog = new DataItemImportDialog(ItemList.ToList(), items);
                        if (importDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // On OK, every current item is disposed and the list is replaced by
                            // the dialog's merged result. ResetBindings then rebuilds the buttons
                            // once.
                            foreach (object dItem in ItemList)
                            {
                                if (dItem is IDisposable)
                                {
                                    ((IDisposable)dItem).Dispose();
                                }
                            }
                            ItemList.Clear();
                            ItemList.AddRange(importDialog.ListAfterImport, true);
                            ItemList.ResetBindings();
                        }
                    }
                }
            }
            catch (Exception importException)
            {
                //  handle or display error
                ErrorManager.Instance.HandleException(importException, SwitchLevel.Warning, false);
            }
        }

        private Type[] GetTypesToExportArray()
        {
            List<Type> ret = new List<Type>();
            foreach (Type dataItemType in dataItemTypes)
            {
                // The temporary instance is used only to ask for its export types. Duplicate types
                // are kept, which does not change the Contains checks in the binder.
                ret.AddRange((Activator.CreateInstance(dataItemType) as DataItem).GetTypesToExport());
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Limits an imported settings file to the types an export writes: the item list, data
        /// items, the types the item types name for export, and primitives, strings, enums and
        /// arrays of these. Any other type throws, and the import reports the error.
        /// </summary>
        private sealed class ImportBinder : SerializationBinder
        {
            private readonly Type[] exportTypes;

            public ImportBinder(Type[] exportTypes)
            {
                this.exportTypes = exportTypes;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is resolved from its assembly-qualified name. A type that cannot be
                // resolved, or is not allowed, throws and aborts the whole Deserialize call.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type)) { throw new SerializationException(typeName); }
                return type;
            }

            private bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively. For example, int[][] leads
                // to int[] and then to int, which is allowed.
                if (type.IsArray) { return IsAllowed(type.GetElementType()); }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(List<DataItem>)
                    || typeof(DataItem).IsAssignableFrom(type) || exportTypes.Contains(type);
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                if (dataItemTypes.Length == 0) { return; }

                // Only selected items are exported, and with no selection no dialog opens.
                List<DataItem> itemsToExport = ItemList.Where(a => a.IsSelected).ToList();

                if (itemsToExport.Count > 0)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = dataItemTypes[0].Name + " settings (.set)|*.set";
                    // With one item the default name is "<item name>_Export.set". With several it
                    // is the first type's full name, namespace included, plus "s_Export.set".
                    saveFileDialog.FileName = (itemsToExport.Count == 1 ? itemsToExport[0].Name : dataItemTypes[0]?.ToString() + "s") + "_Export.set";
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        using (FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // The root object is written as a List<DataItem>, which matches the
                            // cast the import performs.
                            binaryFormatter.Serialize(fileStream, itemsToExport);
                        }
                    }
                }
            }
            catch (Exception exportException)
            {
                //  handle or display error
                ErrorManager.Instance.HandleException(exportException, SwitchLevel.Warning, false);
            }
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            // Typing re-filters only while the filter checkbox is ticked.
            if (chkFilter.Checked)
            {
                ApplyFilter(txtFilter.Text);
            }
        }

        private void chkFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (chkFilter.Checked)
            {
                ApplyFilter(txtFilter.Text);
            }
            else
            {
                // Unticking the checkbox shows every button again but keeps the typed text.
                UnApplyFilter();
            }
        }

        private void ApplyFilter(string filterStringText)
        {
            flpItemButtonCollection.SuspendLayout();
            // Commas mean OR and ampersands mean AND. Any '&' switches the whole text to AND mode,
            // and then commas stay inside the terms. For example, "a, b" shows items matching
            // either term, and "a & b" shows items matching both.
            string[] filerStringArray = filterStringText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] andFilerStringArray = filterStringText.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (!filterStringText.Contains('&') && filerStringArray.Length != 0)
            {
                // Trimming comes after the split, so a whitespace-only piece such as " " becomes
                // an empty term that is still tested.
                for (int i = 0; i < filerStringArray.Length; i++) { filerStringArray[i] = filerStringArray[i].Trim(); }
                foreach (DataItemButton button in flpItemButtonCollection.Controls)
                {
                    bool found = false;
                    foreach (string filterString in filerStringArray)
                    {
                        found |= button.DataItem.IsFiltered(filterString);
                    }
                    button.Visible = found;
                }
            }
            else if (filterStringText.Contains('&') && andFilerStringArray.Length != 0)
            {
                for (int i = 0; i < andFilerStringArray.Length; i++) { andFilerStringArray[i] = andFilerStringArray[i].Trim(); }
                foreach (DataItemButton button in flpItemButtonCollection.Controls)
                {
                    bool found = true;
                    foreach (string filterString in andFilerStringArray)
                    {
                        found &= button.DataItem.IsFiltered(filterString);
                    }
                    button.Visible = found;
                }
            }
            else
            {
                // Text that is empty or made only of separators, such as ",," or "&", shows every
                // button.
                UnApplyFilter();
            }
            flpItemButtonCollection.ResumeLayout();
        }

        private void UnApplyFilter()
        {
            // This can run inside ApplyFilter's own suspend. Suspend and resume calls nest, so
            // layout resumes only at the outer ResumeLayout.
            flpItemButtonCollection.SuspendLayout();
            foreach (DataItemButton button in flpItemButtonCollection.Controls)
            {
                button.Visible = true;
            }
            flpItemButtonCollection.ResumeLayout();
        }
    }
}
