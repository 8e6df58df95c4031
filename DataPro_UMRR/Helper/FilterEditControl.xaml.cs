/*
 * Decides for each object whether it passes a set of named filters and which display symbol it
 * gets, and provides a WPF control that edits one such filter. A TargetFilter holds an ordered
 * list of field filters. A field whose CheckFilterValue returns true rejects the object, unless an
 * active boolean nexus expression is set. In that case each field's pass result, keyed by a hash
 * name such as "#002", goes to FieldFilterNexus.CheckFilterNexus. FilteredTargetSettings combines
 * filters so an object passes if any active filter passes it. FilterEditControl.Init loads a
 * filter into ValueFilter rows, CheckValues validates them, and UpdateValues writes them back.
 * Hash names follow list position, so row order, field order and nexus keys must stay aligned.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using SmartFrame.WPF.Controls.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartFrame.Modules.DataPro.UMRR.Helper
{
    /// <summary>
    /// A named filter that combines field value filters, an optional boolean nexus expression over
    /// them, and the symbol used for objects that pass.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class TargetFilter
    {
        /// <summary>
        /// Callers supply this to look up the value of a named field on an object; IsObjectActive
        /// and IsNexusObjectActive use it instead of DescriptionHelper.
        /// </summary>
        public delegate object GetValue(string name, object T);
        public string Name { get; set; }
        public FieldFilterNexus BooleanNexus { get; set; }
        /// <summary>
        /// Position in this list decides each field's HashName ("#" plus the index), and the nexus
        /// refers to fields by that name, so reordering or removing entries changes what the
        /// expression refers to.
        /// </summary>
        public List<FieldFilterValue> FieldValueFilters { get; set; } = new List<FieldFilterValue>();
        public bool IsActive { get; set; } = true;
        public TargetSymbol.Settings Symbol { get; set; } = new TargetSymbol.Settings();
        /// <summary>
        /// Passed to CheckFilterNexus on the next nexus evaluation and reset to false in a finally
        /// block after every evaluation, so it takes effect for one call only.
        /// </summary>
        public bool UpdateFilter { get; set; } = false;
        /// <summary>
        /// HashName pads the id to at least three digits, so id 7 gives "#007" and id 1234 gives
        /// "#1234". Max defaults to 10000 and the field starts active. Any exception during
        /// construction is swallowed and null is returned.
        /// </summary>
        public static FieldFilterValue Create(string Name, uint id, double min, string op, double max = 10000, bool active = true)
        {
            try
            {
                return new FieldFilterValue(Name) { HashName = "#" + id.ToString("D3"), Min = min, Max = max, Operator = op, Active = active };
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Returns null for a null or empty name list, or if building fails. Otherwise it returns a
        /// new filter with one field filter for each distinct, non-blank name.
        /// </summary>
        public static TargetFilter Create(string Name, List<string> choosenFieldList)
        {
            try
            {
                if (choosenFieldList == null || !choosenFieldList.Any())
                {
                    return null;
                }
                TargetFilter newFilter = new TargetFilter() { Name = Name };
                newFilter.UpdateFieldList(choosenFieldList);
                return newFilter;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Adds a field filter for each new non-blank name and skips names already present. Each
        /// new field is active, uses operator "in" and has range 0 to 10000. It then prunes
        /// inactive fields that are no longer chosen.
        /// </summary>
        public void UpdateFieldList(List<string> choosenFieldList)
        {
            foreach (string name in choosenFieldList)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (getFieldFilter(name) == null)
                    {
                        // The id is the current count, so with two existing fields the new one
                        // becomes "#002". A null result from Create is simply not added.
                        var field = Create(name, Convert.ToUInt32(FieldValueFilters.Count), 0, "in");
                        if (field != null)
                        {
                            FieldValueFilters.Add(field);
                        }
                    }
                }
            }
            // Pruning is skipped while a nexus is active, so no field the expression may reference
            // is removed. Active fields are kept even when their name is no longer in the list.
            // ToArray lets the loop remove entries from the list it walks.
            if (!(BooleanNexus?.Active ?? false))
            {
                foreach (var field in FieldValueFilters.ToArray())
                {
                    if (!field.Active && !choosenFieldList.Contains(field.Name))
                    {
                        FieldValueFilters.Remove(field);
                    }
                }
            }
        }
        /// <summary>
        /// False when switched off. True when an active nexus has a non-empty expression. Otherwise
        /// true only if at least one field filter is active.
        /// </summary>
        public bool Active
        {
            get
            {
                if (!IsActive)
                {
                    return false;
                }
                if ((BooleanNexus?.Active ?? false) && !String.IsNullOrEmpty(BooleanNexus.nexus))
                {
                    return true;
                }
                foreach (FieldFilterValue field in FieldValueFilters)
                {
                    if (field.Active)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Without a nexus, returns Symbol only when no active field rejects the object. It returns
        /// null as soon as one active field's CheckFilterValue is true, and also null when no field
        /// is active.
        /// </summary>
        public TargetSymbol.Settings getDisplaySymbol(object T, SmartFrame.App.Manager.Helper.DescriptionHelper.ObjectType objectType)
        {
            if ((BooleanNexus?.Active ?? false) && !String.IsNullOrEmpty(BooleanNexus.nexus))
            {
                return getNexusDisplaySymbol(T, objectType);
            }
            bool anyActiveField = false;
            foreach (FieldFilterValue field in FieldValueFilters)
            {
                if (field.Active)
                {
                    anyActiveField = true;
                    if (field.CheckFilterValue(DescriptionHelper.Instance.GetFieldValue(objectType, field.Name, T)))
                    {
                        return null;
                    }
                }
            }
            if (!anyActiveField)
            {
                return null;
            }
            return Symbol;
        }
        /// <summary>
        /// A null object never passes. With no value getter, or when the filter is inactive, every
        /// object passes. Otherwise any single active field that rejects the value makes the object
        /// fail, unless the nexus path decides.
        /// </summary>
        public bool IsObjectActive(object T, GetValue getValue)
        {
            if (T == null)
            {
                return false;
            }
            if (getValue == null || !Active)
            {
                return true;
            }
            if ((BooleanNexus?.Active ?? false) && !String.IsNullOrEmpty(BooleanNexus.nexus))
            {
                return IsNexusObjectActive(T, getValue);
            }
            foreach (FieldFilterValue field in FieldValueFilters)
            {
                if (field.Active && field.CheckFilterValue(getValue(field.Name, T)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a map from HashName to (field name, passed) for every field the nexus names, then
        /// lets CheckFilterNexus evaluate the expression. A result of 1 returns Symbol and 0
        /// returns null. Any other value reports an error, switches the nexus off and returns null.
        /// </summary>
        private TargetSymbol.Settings getNexusDisplaySymbol(object T, SmartFrame.App.Manager.Helper.DescriptionHelper.ObjectType objectType)
        {
            Dictionary<string, Tuple<string, bool>> fieldFilterNames = new Dictionary<string, Tuple<string, bool>>();
            foreach (var name in BooleanNexus.fields.Values)
            {
                var fieldValue = DescriptionHelper.Instance.GetFieldValue(objectType, name, T);
                try
                {
                    // First throws when no field has this name; the catch then leaves that hash
                    // name out of the map. With duplicate names, the earliest field wins.
                    var field = FieldValueFilters.First(ffv => ffv.Name == name);
                    if (field != null)
                    {
                        fieldFilterNames[field.HashName] = new Tuple<string, bool>(field.Name, !field.CheckFilterValue(fieldValue));
                    }
                }
                catch
                {

                }
            }
            try
            {
                var test = BooleanNexus.CheckFilterNexus(fieldFilterNames, UpdateFilter);
                if (test != 0)
                {
                    if (test == 1)
                    {
                        return Symbol;
                    }
                    else
                    {
                        ErrorManager.Error("Error processing logical operation for filtering." + Environment.NewLine + " The filtering is no longer active.");
                        BooleanNexus.Active = false;
                    }
                }
            }
            catch
            {

            }
            finally
            {
                // Runs whether evaluation succeeded, failed or threw, so the one-shot UpdateFilter
                // flag never survives an evaluation.
                UpdateFilter = false;
            }
            return null;
        }
        /// <summary>
        /// Same evaluation as getNexusDisplaySymbol, with values taken from the getter. A result of
        /// 1 means the object passes. Other non-zero results silently switch the nexus off, and the
        /// object fails.
        /// </summary>
        public bool IsNexusObjectActive(object T, GetValue getValue)
        {
            Dictionary<string, Tuple<string, bool>> fieldFilterNames = new Dictionary<string, Tuple<string, bool>>();
            foreach (var name in BooleanNexus.fields.Values)
            {
                var fieldValue = getValue(name, T);
                try
                {
                    var field = FieldValueFilters.First(ffv => ffv.Name == name);
                    if (field != null)
                    {
                        fieldFilterNames[field.HashName] = new Tuple<string, bool>(field.Name, !field.CheckFilterValue(fieldValue));
                    }
                }
                catch
                {

                }
            }
            try
            {
                var test = BooleanNexus.CheckFilterNexus(fieldFilterNames, UpdateFilter);
                if (test != 0)
                {
                    if (test == 1)
                    {
                        return true;
                    }
                    else
                    {
                        BooleanNexus.Active = false;
                    }
                }
            }
            catch
            {

            }
            finally
            {
                UpdateFilter = false;
            }
            return false;
        }
        /// <summary>
        /// Exact, case-sensitive name match returning the first hit; blank names always give null.
        /// </summary>
        private FieldFilterValue getFieldFilter(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                foreach (FieldFilterValue field in FieldValueFilters)
                {
                    if (name.Equals(field.Name))
                    {
                        return field;
                    }
                }
            }
            return null;
        }
    }
    /// <summary>
    /// List of filters in which Add keeps names unique; order matters for which filter's symbol
    /// wins.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FilteredTargetSettings : List<TargetFilter>
    {
        /// <summary>
        /// Returns the first filter whose name equals the given one, or null.
        /// </summary>
        public TargetFilter getFilter(string name)
        {
            foreach (TargetFilter field in this)
            {
                if (field.Name.Equals(name))
                {
                    return field;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the first filter with that name and does nothing when none matches; the inner
        /// call resolves to the List overload taking a TargetFilter.
        /// </summary>
        public void Remove(string name)
        {
            TargetFilter filter = this.getFilter(name);
            if (filter != null)
            {
                this.Remove(filter);
            }
        }
        /// <summary>
        /// Hides List.Add, so a filter whose name already exists is silently ignored. This hiding
        /// only applies when called through a FilteredTargetSettings reference; through a
        /// List&lt;TargetFilter&gt; reference the base Add runs without the check.
        /// </summary>
        public new void Add(TargetFilter tF)
        {
            if (getFilter(tF.Name) == null)
            {
                base.Add(tF);
            }
        }
        /// <summary>
        /// Goes through the hiding Add, so duplicates are skipped, including duplicates within tFs
        /// itself.
        /// </summary>
        public new void AddRange(IEnumerable<TargetFilter> tFs)
        {
            foreach (var tF in tFs)
            {
                this.Add(tF);
            }
        }
        /// <summary>
        /// True if at least one contained filter is active.
        /// </summary>
        public bool Active
        {
            get
            {
                foreach (TargetFilter filters in this)
                {
                    if (filters.Active)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Wraps a single new filter; returns null when TargetFilter.Create does, e.g. for an empty
        /// name list.
        /// </summary>
        public static FilteredTargetSettings Create(string Name, List<string> choosenFieldList)
        {
            try
            {
                var newTF = TargetFilter.Create(Name, choosenFieldList);
                if (newTF == null)
                {
                    return null;
                }
                FilteredTargetSettings newList = new FilteredTargetSettings();
                newList?.Add(newTF);
                return newList;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// An empty list first gets a filter named "#1", unless the name list is null or empty, in
        /// which case nothing changes. Then every filter, including the new one, merges the chosen
        /// names.
        /// </summary>
        public void UpdateFieldList(List<string> choosenFieldList)
        {
            if (this.Count == 0)
            {
                var newTF = TargetFilter.Create("#1", choosenFieldList);
                if (newTF == null)
                {
                    return;
                }
                this.Add(newTF);
            }
            foreach (TargetFilter filter in this)
            {
                filter.UpdateFieldList(choosenFieldList);
            }
        }

        /// <summary>
        /// Walks filters in order, and the first active filter that yields a symbol sets t.Settings
        /// and returns true. If at least one active filter rejected the object, t is left unchanged
        /// and the result is false. With no active filter at all, t gets defSymbol and the result
        /// is true. Example: A inactive and B active but rejecting gives false.
        /// </summary>
        public bool GetDisplaySymbol(object T, PlotTarget t, DescriptionHelper.ObjectType objectType, TargetSymbol.Settings defSymbol)
        {
            bool hadActiveFilters = false;
            foreach (TargetFilter filter in this)
            {
                if (filter.Active)
                {
                    var symbol = filter.getDisplaySymbol(T, objectType);
                    if (symbol != null)
                    {
                        t.Settings = symbol;
                        return true;
                    }
                    else
                    {
                        hadActiveFilters = true;
                    }
                }
            }
            if (hadActiveFilters)
            {
                return false;
            }
            t.Settings = defSymbol;
            return true;
        }
        /// <summary>
        /// Filters combine by OR: the object passes if any active filter passes it. A null object
        /// always fails, and a missing getter or no active filter lets everything pass.
        /// </summary>
        public bool IsObjectActive(object T, TargetFilter.GetValue getValue)
        {
            if (T == null)
            {
                return false;
            }
            if (getValue == null || !Active)
            {
                return true;
            }
            foreach (TargetFilter filter in this)
            {
                if (filter.Active && filter.IsObjectActive(T, getValue))
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Interaction logic for FilterEditControl.xaml
    /// </summary>
    public partial class FilterEditControl : UserControl
    {
        /// <summary>
        /// Maps every TargetSymbol.Shapes value to its name. It is filled once in the static
        /// constructor, supplies the combo box items, and is searched in reverse in UpdateValues.
        /// </summary>
        private static readonly Dictionary<TargetSymbol.Shapes, String> _symbolShapes;
        /// <summary>
        /// Row picked by the last right-button press, used as the drag origin.
        /// </summary>
        private ValueFilter dragSource;

        static FilterEditControl()
        {
            _symbolShapes = new Dictionary<TargetSymbol.Shapes, String>();
            foreach (TargetSymbol.Shapes val in Enum.GetValues(typeof(TargetSymbol.Shapes)))
            {
                _symbolShapes[val] = val.ToString();
            }
        }

        /// <summary>
        /// InitDialog must run before Init, because Init selects the shape among the combo items
        /// InitDialog adds.
        /// </summary>
        public FilterEditControl(TargetFilter filter)
        {
            InitializeComponent();
            this.InitDialog();
            this.Init(filter);
        }
        /// <summary>
        /// Write-only; only enables or disables the remove button.
        /// </summary>
        public bool IsRemovable
        {
            set
            {
                this.RemoveBtn.IsEnabled = value;
            }
        }
        /// <summary>
        /// For each row, Min must be non-empty and parseable, and Max too when its box is enabled.
        /// A bad row only blocks saving when its checkbox is checked. Having any checked row and
        /// the nexus checked at the same time is rejected: the nexus is unchecked and false is
        /// returned.
        /// </summary>
        public bool CheckValues()
        {
            bool error = false;
            bool anyMinMaxNexus = false;
            foreach (UIElement child in ChooseFieldStack.Children)
            {
                if (child is ValueFilter)
                {
                    try
                    {
                        ValueFilter valueFilter = child as ValueFilter;
                        // Reset for each row, so a bad unchecked row does not taint the next one.
                        error = false;
                        // A null (three-state) IsChecked throws here; the outer catch then skips
                        // the row entirely.
                        anyMinMaxNexus |= valueFilter.ckbName.IsChecked.Value;
                        try
                        {
                            if (String.IsNullOrEmpty(valueFilter.tbMin.Text))
                            {
                                error = true;
                            }
                            else
                            {
                                // The parsed value is discarded; only the exception on bad text
                                // matters.
                                HMIConverter.getValidDouble(valueFilter.tbMin.Text);
                            }
                            if (valueFilter.tbMax.IsEnabled)
                            {
                                if (String.IsNullOrEmpty(valueFilter.tbMax.Text))
                                {
                                    error = true;
                                }
                                else
                                {
                                    HMIConverter.getValidDouble(valueFilter.tbMax.Text);
                                }
                            }
                        }
                        catch
                        {
                            error = true;
                        }
                        if (error)
                        {
                            if (valueFilter.ckbName.IsChecked.Value)
                            {
                                WPF.Controls.MessageBox.Show(this, "Please correct line " + valueFilter.ValueName);
                                return false;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            if (anyMinMaxNexus)
            {
                if (ckbNexusActive.IsChecked.Value)
                {
                    WPF.Controls.MessageBox.Show(this, "At least one filter and the logical operation is activated." + Environment.NewLine + " This is not possible, therefore the logical operation has been deactivated.");
                    ckbNexusActive.IsChecked = false;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Leaves the filter untouched when it is null or validation fails. It then writes name,
        /// shape, color and size, clamping size to 0..128 (e.g. "200" becomes 128). Next it
        /// rebuilds the field list from the rows in order and finally sets or clears the nexus.
        /// </summary>
        public bool UpdateValues(TargetFilter filter)
        {
            if (filter == null || !CheckValues())
            {
                return false;
            }
            filter.Name = this.FilterName.Input.Text;
            if (SymbolSelect.SelectedItem is String shapeName)
            {
                filter.Symbol.shape = _symbolShapes.First(kv => kv.Value == shapeName).Key;
            }
            Color color = SymbolColor.SelectedColor;
            filter.Symbol.color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            // Size clamps to 0..128, e.g. "200" becomes 128 and "-5" becomes 0.
            filter.Symbol.size = Math.Min(128, Math.Max(0, HMIConverter.getInt(SymbolSize.Input.Text)));
            filter.IsActive = FilterActive.IsChecked.Value;
            // The list is cleared in place, so every field is recreated from the rows and its
            // HashName index follows the new list count.
            filter.FieldValueFilters?.Clear();
            if (filter.FieldValueFilters == null)
            {
                filter.FieldValueFilters = new List<FieldFilterValue>();
            }
            foreach (UIElement child in ChooseFieldStack.Children)
            {
                if (child is ValueFilter)
                {
                    try
                    {
                        ValueFilter valueFilter = child as ValueFilter;
                        // When the Max box is disabled the stored Max is 0. A row that throws is
                        // skipped, and later rows take the next index from the list count.
                        var fieldValue = TargetFilter.Create(valueFilter.ValueName, Convert.ToUInt32(filter.FieldValueFilters.Count), HMIConverter.getValidDouble(valueFilter.tbMin.Text), valueFilter.cBOperator.SelectedItem.ToString(), valueFilter.tbMax.IsEnabled ? HMIConverter.getValidDouble(valueFilter.tbMax.Text) : 0, valueFilter.ckbName.IsChecked.Value);
                        if (fieldValue != null)
                        {
                            filter.FieldValueFilters.Add(fieldValue);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // The nexus fields map is derived from the expression text against the freshly built
            // field list; unchecking drops the nexus object entirely.
            if (ckbNexusActive.IsChecked.Value)
            {
                if (filter.BooleanNexus == null)
                {
                    filter.BooleanNexus = new FieldFilterNexus();
                }
                filter.BooleanNexus.Active = true;
                filter.BooleanNexus.nexus = this.tbNexusFilter.Text;
                filter.BooleanNexus.fields = GetFieldList(filter.FieldValueFilters);
            }
            else
            {
                filter.BooleanNexus = null;
            }
            return true;
        }
        /// <summary>
        /// Selects the first shape as a default, which Init replaces when the filter's shape is
        /// found.
        /// </summary>
        private void InitDialog()
        {
            FilterName.Init(string.Empty, SmartFrame.WPF.Controls.Properties.Resources.str_Name, null);
            FilterName.Input.HorizontalContentAlignment = HorizontalAlignment.Left;
            SymbolSize.Init(string.Empty, SmartFrame.WPF.Controls.Properties.Resources.str_Size, null);
            SymbolSize.Input.Width = SymbolSize.Input.MinWidth = 25d;
            foreach (String s in _symbolShapes.Values)
            {
                this.SymbolSelect.Items.Add(s);
            }
            SymbolSelect.SelectedIndex = 0;
        }
        /// <summary>
        /// Fills the controls from the filter and adds one row for each field. The nexus checkbox
        /// and text are recomputed in every loop pass, so with no fields they keep their XAML
        /// defaults.
        /// </summary>
        private void Init(TargetFilter filter)
        {
            this.FilterName.Input.Text = filter.Name;
            FilterActive.IsChecked = filter.IsActive;
            for (int i = 0; i < this.SymbolSelect.Items.Count; ++i)
            {
                if (filter.Symbol.shape.ToString().Equals(this.SymbolSelect.Items[i] as String))
                {
                    this.SymbolSelect.SelectedIndex = i;
                    break;
                }
            }
            SymbolSize.Input.Text = Math.Abs(filter.Symbol.size).ToString();
            SymbolColor.SelectedColor = Color.FromArgb(filter.Symbol.color.A, filter.Symbol.color.R, filter.Symbol.color.G, filter.Symbol.color.B);


            int id = 0;
            foreach (FieldFilterValue filterKey in filter.FieldValueFilters)
            {
                try
                {
                    ValueFilter valueFilter = new ValueFilter(filterKey.Name);
                    valueFilter.tbMax.AllowDrop = false;
                    valueFilter.tbMin.AllowDrop = false;
                    valueFilter.ckbName.AllowDrop = false;
                    // Rows are labelled by display position, and the field's HashName is rewritten
                    // to match, so stored hash names are renumbered.
                    valueFilter.lblSign.Content = "#" + id.ToString("D3");
                    filterKey.HashName = valueFilter.lblSign.Content.ToString();
                    System.Windows.Input.Keyboard.Focus(valueFilter);
                    // Bitwise operators show their operands in hex, e.g. Min 255 becomes "0xFF". A
                    // negative value makes Convert.ToUInt64 throw, and the catch then drops the
                    // row.
                    if (filterKey.Operator == "&" || filterKey.Operator == "|" || filterKey.Operator == "^")
                    {
                        valueFilter.tbMin.Text = "0x" + Convert.ToUInt64(filterKey.Min).ToString("X");
                        valueFilter.tbMax.Text = "0x" + Convert.ToUInt64(filterKey.Max).ToString("X");
                    }
                    else
                    {
                        valueFilter.tbMin.Text = filterKey.Min.ToString();
                        valueFilter.tbMax.Text = filterKey.Max.ToString();
                    }
                    // A missing operator is shown as "in".
                    valueFilter.cBOperator.SelectedItem = filterKey.Operator == null ? "in" : filterKey.Operator;
                    valueFilter.ckbName.IsChecked = filterKey.Active;
                    this.ChooseFieldStack.Children.Add(valueFilter);
                    id++;
                    // The stored expression is kept only if every key "#NNN" indexes an existing
                    // field with the same name. For example, with fields [a, b, c] the key "#002"
                    // must map to "c". Otherwise the nexus is shown unchecked with empty text.
                    if (filter.BooleanNexus?.Active ?? false)
                    {
                        var emptyNexus = false;
                        if (filter.BooleanNexus.fields != null)
                        {
                            foreach (string hashName in filter.BooleanNexus.fields.Keys)
                            {
                                // Drops the leading '#' and parses the remaining digits as the
                                // field index.
                                int count = HMIConverter.getInt(hashName.Substring(1, hashName.Length - 1));
                                if (count < 0 || count >= filter.FieldValueFilters.Count)
                                {
                                    emptyNexus = true;
                                    break;
                                }
                                if (filter.FieldValueFilters[count].Name != filter.BooleanNexus.fields[hashName])
                                {
                                    emptyNexus = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            emptyNexus = true;
                        }
                        if (!emptyNexus)
                        {
                            ckbNexusActive.IsChecked = true;
                            tbNexusFilter.Text = filter.BooleanNexus.nexus;
                        }
                        else
                        {
                            ckbNexusActive.IsChecked = false;
                            tbNexusFilter.Text = string.Empty;
                        }
                    }
                    else
                    {
                        ckbNexusActive.IsChecked = false;
                        tbNexusFilter.Text = string.Empty;
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Scans the expression for each '#' and takes it plus the next three characters as a
        /// token. For example, "#000 &amp; #002" with three fields maps "#000" and "#002" to the
        /// names of fields 0 and 2. Tokens that fail parsing, fall out of range or repeat are
        /// skipped. Scanning always continues after the four characters.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetFieldList(List<FieldFilterValue> FilterValues)
        {
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            if (!this.tbNexusFilter.Text.Contains("#"))
            {
                return result;
            }
            int indexOfSign = 0;
            string text = this.tbNexusFilter.Text;
            while (indexOfSign != -1)
            {
                indexOfSign = text.IndexOf("#");
                if (indexOfSign != -1)
                {
                    // A '#' with fewer than three characters after it ends the scan.
                    if (indexOfSign + 4 > text.Length)
                    {
                        break;
                    }
                    string hashedFieldName = text.Substring(indexOfSign, 4);
                    int indexOfFilter;
                    if (int.TryParse(hashedFieldName.Substring(1, hashedFieldName.Length - 1), out indexOfFilter) && indexOfFilter >= 0 && indexOfFilter < FilterValues.Count && !result.ContainsKey(hashedFieldName))
                    {
                        result.Add(hashedFieldName, FilterValues[indexOfFilter].Name);
                    }
                    text = text.Substring(indexOfSign + 4, text.Length - indexOfSign - 4);
                }
            }
            return result;
        }

        /// <summary>
        /// Hit-tests the right-clicked row and starts a Move drag whose data is that row's label
        /// plus a space, e.g. "#002 ".
        /// </summary>
        private void ChooseFieldStack_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StackPanel stackPanel;
            if (!((stackPanel = (sender as StackPanel)) != null))
            {
                return;
            }
            UIElementCollection uiElements = stackPanel.Children;
            System.Windows.Point mousePosition = e.GetPosition(stackPanel);
            this.dragSource = null;
            if (uiElements.Count <= 0)
            {

                return;
            }
            // Assumes all rows share the first row's height. The truncating cast turns Y = 65 with
            // 30-pixel rows into row 2.
            int elementHight = (int)(mousePosition.Y / ((uiElements[0] as ValueFilter).valueBorder.ActualHeight));
            // A click below the last row leaves dragSource null and starts no drag.
            if (uiElements.Count <= elementHight)
            {
                return;
            }
            this.dragSource = (uiElements[elementHight] as ValueFilter);
            object valueFilter = FilterEditControl.GetDataFromValueFilter(this.dragSource);
            if (valueFilter != null)
            {
                System.Windows.DragDrop.DoDragDrop(this.dragSource, valueFilter, System.Windows.DragDropEffects.Move);
            }
        }
        /// <summary>
        /// Unchecks every row without touching the nexus checkbox.
        /// </summary>
        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            ActivateAllFilter(false);
        }

        /// <summary>
        /// Checking the nexus unchecks all rows, keeping the mutual exclusion that CheckValues
        /// enforces.
        /// </summary>
        private void ckbNexusActive_Click(object sender, RoutedEventArgs e)
        {
            if (ckbNexusActive.IsChecked.GetValueOrDefault())
            {
                ActivateAllFilter(false);
            }
        }

        /// <summary>
        /// Rows that are not ValueFilter controls are ignored.
        /// </summary>
        private void ActivateAllFilter(bool check)
        {
            foreach (UIElement child in ChooseFieldStack.Children)
            {
                ValueFilter valueFilter = child as ValueFilter;
                if (valueFilter != null)
                {
                    valueFilter.ckbName.IsChecked = check;
                }
            }
        }

        private static object GetDataFromValueFilter(ValueFilter source)
        {
            string sourceName = source.lblSign.Content?.ToString();
            return sourceName + " ";
        }

        /// <summary>
        /// Opens the label's tooltip on click. A ToolTip object is opened directly; plain content
        /// is wrapped in a new ToolTip that closes on its own (StaysOpen false). A label without a
        /// tooltip does nothing.
        /// </summary>
        private void NexusTTip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Label nexusTip = sender as Label;
            ToolTip toolTip = new ToolTip();
            if (nexusTip.ToolTip != null)
            {
                if (nexusTip.ToolTip is System.Windows.Controls.ToolTip)
                {
                    (nexusTip.ToolTip as System.Windows.Controls.ToolTip).IsOpen = true;
                    return;
                }
                toolTip.Content = nexusTip.ToolTip;
                toolTip.StaysOpen = false;
                toolTip.IsOpen = true;
            }
        }

        /// <summary>
        /// Raised when the shape selection or name text changes, or when the handler wired to
        /// CheckBox_Checked fires.
        /// </summary>
        public event EventHandler FilterChanged;

        private void SymbolSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterChanged?.Invoke(this, new EventArgs());
        }
        private void FilterName_InputTextChanged(object sender, EventArgs e)
        {
            FilterChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised by the remove button so the owner can react; this control does not remove itself.
        /// </summary>
        public event EventHandler RemoveFilter;

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            RemoveFilter?.Invoke(this, new EventArgs());
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FilterChanged?.Invoke(this, new EventArgs());
        }
    }
}
