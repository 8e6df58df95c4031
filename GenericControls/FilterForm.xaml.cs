/*
 * Dialog that lets the user edit a list of FieldFilterValue objects, one ValueFilter row per
 * entry, and optionally a FieldFilterNexus that combines the rows into a logical expression. The
 * constructor builds the rows and gives each a sign such as #000. It keeps the nexus only if the
 * nexus's stored sign-to-name map still matches the list. The OK handler writes row contents
 * straight back into the passed objects, refuses an active nexus together with active rows, and
 * rebuilds the nexus map from the expression text via GetFieldList. Right-dragging a row hands its
 * sign as text to a drop target.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaktionslogik für FilterForm.xaml
    /// </summary>
    public partial class FilterForm : Window
    {
        #region Property
        /// <summary>
        /// Returns the nexus only once the constructor has stored it, which happens inside the row
        /// loop, so it stays null when no nexus was passed or the filter list is empty.
        /// </summary>
        public FieldFilterNexus FilterNexus { get => filterNexus; }
        #endregion
        #region Constructor
        /// <summary>
        /// Initialisiert eine neue Instanz der FilterForm-Klasse.
        /// </summary>
        /// <param name="filterValues">Liste mit den Filtern</param>
        /// <param name="filterNexus">Die Filteranzeige oder null</param>
        public FilterForm(List<FieldFilterValue> filterValues, FieldFilterNexus filterNexus)
        {
            InitializeComponent();

            // The list is kept by reference: OK, Clear and the nexus checkbox change its elements
            // in place, so those changes reach the caller even when the dialog is cancelled.
            this.filterValues = filterValues;

            // Counts the rows added so far and becomes the number in each row's sign, so the first
            // row gets #000.
            int i = 0;

            // Wir habe kein FilterNexus
            if (filterNexus == null)
            {
                if (FilterNexus != null)
                {
                    FilterNexus.Active = false;
                    FilterNexus.nexus = "";
                    FilterNexus.fields = null;
                }
                // Without a nexus, the expression box, its checkbox and the info label are hidden
                // rather than collapsed, so they keep their space in the layout.
                tbNexusFilter.Visibility = Visibility.Hidden;
                ckbNexusActive.Visibility = Visibility.Hidden;
                lblInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                tbNexusFilter.Visibility = Visibility.Visible;
                ckbNexusActive.Visibility = Visibility.Visible;
                lblInfo.Visibility = Visibility.Visible;
            }
            // Alle benutzen Felder auf einen Panel anordnen
            foreach (FieldFilterValue filter in filterValues)
            {
                try
                {
                    // Each row is built from the filter's Name; btnOK_Click later matches rows
                    // back to filters by this name.
                    var valueFilter = new ValueFilter(filter.Name);
                    // Drops are turned off on the row's own inputs, so a sign dragged from a row
                    // is not accepted by a min, max or checkbox field.
                    valueFilter.tbMax.AllowDrop = false;
                    valueFilter.tbMin.AllowDrop = false;
                    valueFilter.ckbName.AllowDrop = false;
                    //Hash-Zeichnkette
                    valueFilter.lblSign.Content = "#" + i.ToString("D3");
                    // The sign, e.g. #007 for i = 7, is stored on the filter as HashName;
                    // GetFieldList and the nexus check below read the number after # as an index
                    // into filterValues.
                    filter.HashName = valueFilter.lblSign.Content.ToString();

                    // Tastaturfocus = linke Maus, solange das Fenster offen ist
                    Keyboard.Focus(valueFilter);

                    //Operatoren sind alle von Typ double - oder Hexstring in double konvertieren
                    if (filter.Operator == "&" ||
                        filter.Operator == "|" ||
                        filter.Operator == "^")
                    {   //als Hexstring anzeigen
                        // Bitwise operators show Min and Max as hexadecimal, e.g. 255 becomes
                        // 0xFF; ConvertToDouble accepts this 0x form back when OK is clicked.
                        valueFilter.tbMin.Text = "0x" + Convert.ToUInt64(filter.Min).ToString("X");
                        valueFilter.tbMax.Text = "0x" + Convert.ToUInt64(filter.Max).ToString("X");
                    }
                    else
                    {
                        // Other operators show the plain ToString form, which uses the current
                        // culture for doubles, as does the parsing in ConvertToDouble.
                        valueFilter.tbMin.Text = filter.Min.ToString();
                        valueFilter.tbMax.Text = filter.Max.ToString();
                    }
                    // A null operator falls back to in, the same default FieldFilterValue uses.
                    valueFilter.cBOperator.SelectedItem = filter.Operator == null ? "in" : filter.Operator;
                    valueFilter.ckbName.IsChecked = filter.Active;

                    // The row is added before i is incremented, so its sign matches its position
                    // in ChooseFieldStack.
                    ChooseFieldStack.Children.Add(valueFilter);
                    i++;
                    // Alle Felder auf der Filterpanel sind auch im FilterNexus vorhanden?
                    // Dann passt beide zusammen, ansonsten löscht man es!
                    if (filterNexus != null)
                    {
                        // Stored inside the loop, so the nexus is kept only when at least one row
                        // was processed; the link check below repeats for every row.
                        this.filterNexus = filterNexus;
                        bool notLinked = false;
                        if (filterNexus.fields != null)
                        {
                            foreach (string key in filterNexus.fields.Keys)
                            {
                                // Each key such as #002 becomes index 2, and the filter at that
                                // index must still carry the stored name; one mismatch marks the
                                // whole nexus as unlinked. An index beyond the list throws and is
                                // swallowed by the catch below.
                                if (filterValues[Convert.ToInt32(key.Substring(1, key.Length - 1))].Name != filterNexus.fields[key])
                                {
                                    notLinked = true;
                                    break;
                                }
                            }
                        }
                        else
                            notLinked = true;
                        // A linked nexus restores the checkbox and text. An unlinked one is
                        // cleared; because its fields then become an empty dictionary, later
                        // passes of this loop treat it as linked and copy the cleared state into
                        // the controls.
                        if (!notLinked)
                        {
                            ckbNexusActive.IsChecked = filterNexus.Active;
                            tbNexusFilter.Text = filterNexus.nexus;
                        }
                        else
                        {
                            filterNexus.Active = false;
                            filterNexus.nexus = "";
                            filterNexus.fields = new Dictionary<string, string>();
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion Constructor
        #region EventHandler
        /// <summary>
        /// Eventhandler für Klick auf den OK-Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Alle Datenfelder in Variable übertragen 
            foreach (UIElement elem in ChooseFieldStack.Children)
            {
                object value;
                if (elem is ValueFilter)
                {
                    try
                    {
                        ValueFilter valueFilter = (ValueFilter)elem;
                        // Both flags are reset for every row, so atLeastOneActive only means that
                        // this particular row is checked.
                        bool emptyMinOrMax = false;
                        bool atLeastOneActive = false;
                        foreach (FieldFilterValue filter in filterValues)
                        {
                            if (filter.Name == valueFilter.ValueName)
                            {
                                //Deklariert Min wird auch dann verwendet, wenn das Feld nicht bearbeitet wird
                                if (String.IsNullOrEmpty(valueFilter.tbMin.Text))
                                {
                                    // An empty Min only blocks closing when the row is checked; an
                                    // unchecked row with an empty field is accepted and keeps its
                                    // old Min.
                                    emptyMinOrMax = true;
                                }
                                else
                                {
                                    // On a failed conversion, ConvertToDouble has already shown a
                                    // message; the old Min is kept and processing goes on, so the
                                    // dialog can still close.
                                    if (ConvertToDouble(valueFilter.tbMin.Text, out value))
                                    {
                                        filter.Min = value;
                                    }
                                }
                                // Max is only read while its text box is enabled; a disabled box
                                // leaves the old Max untouched and never sets the empty flag.
                                if (valueFilter.tbMax.IsEnabled)
                                {
                                    if (String.IsNullOrEmpty(valueFilter.tbMax.Text))
                                    {
                                        emptyMinOrMax = true;
                                    }
                                    else
                                    {
                                        if (ConvertToDouble(valueFilter.tbMax.Text, out value))
                                        {
                                            filter.Max = value;
                                        }

                                    }
                                }
                                // A row with no selected operator throws here; the empty catch
                                // then skips the rest of that row, including its Active state.
                                filter.Operator = valueFilter.cBOperator.SelectedItem.ToString();
                                filter.Active = (valueFilter.ckbName.IsChecked == true);// (ValueActive - Wert)    
                                if (valueFilter.ckbName.IsChecked == true)
                                {
                                    atLeastOneActive = true;
                                }
                                // Returning leaves the dialog open; rows handled before this one
                                // have already been written into their filters.
                                if (emptyMinOrMax && valueFilter.ckbName.IsChecked == true)
                                {
                                    MessageBox.Show(this, "Please correct line " + valueFilter.ValueName);
                                    return;
                                }
                                break;
                            }
                        }
                        // An active row and an active nexus exclude each other: the nexus checkbox
                        // is cleared and the dialog stays open so the user can press OK again.
                        if (atLeastOneActive)
                        {
                            if (ckbNexusActive.IsChecked == true)
                            {
                                MessageBox.Show(this, "At least one filter and the logical operation is activated." + Environment.NewLine
                                                  + " This is not possible, therefore the logical operation has been deactivated.");
                                ckbNexusActive.IsChecked = false;
                                return;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // Um die Filter zu verknüpfen (Nexus)
            if (filterNexus != null)
            {
                // The sign map is rebuilt from the current expression text so that the constructor
                // can verify it against the list next time.
                filterNexus.Active = (ckbNexusActive.IsChecked == true);
                filterNexus.nexus = tbNexusFilter.Text;
                filterNexus.fields = GetFieldList();
            }
            DialogResult = true;
            Close();
        }
        private void btClear_Clicked(object sender, RoutedEventArgs e)
        {
            // Unchecks every row and clears Active on every filter at once, not only after OK.
            ActivateAllFilter(false);
        }
        /// <summary>
        /// Checkbox wurde deaktiviert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ckbActiv_Clicked(object sender, RoutedEventArgs e)
        {
            // Checking the nexus box deactivates all single filters, matching the rule enforced in
            // btnOK_Click; unchecking it changes nothing.
            if ((ckbNexusActive.IsChecked == true) == true)
            {
                ActivateAllFilter(false);
            }
        }
        /// <summary>
        /// Alle Filter benutzen oder nicht
        /// </summary>
        /// <param name="check">true == Alle  - false == Keine</param>
        private void ActivateAllFilter(bool check)
        {
            // Both the checkboxes and the model are updated, so the change persists even if the
            // dialog is later cancelled.
            foreach (UIElement elem in ChooseFieldStack.Children)
            {
                if (elem is ValueFilter)
                {
                    ValueFilter valueFilter = (ValueFilter)elem;
                    // Alle Checkboxen = unchecked == false
                    valueFilter.ckbName.IsChecked = check;
                }
            }
            foreach (FieldFilterValue filter in filterValues)
            {
                filter.Active = check;
            }
        }
        /// <summary>
        /// Maus klick im Filterfenster - Drag and Drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FieldStack_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Quelle des DD
            StackPanel stackSource = sender as StackPanel;
            if (stackSource == null)
            {
                return;
            }

            UIElementCollection valueFilters = stackSource.Children;
            Point pt = e.GetPosition(stackSource);
            dragSource = null;
            // Rows are taken to share the height of the first row's border: with 30-pixel rows, a
            // click at Y = 95 gives index 3, the fourth row.
            if (valueFilters.Count > 0)
            {
                // Wann die Boadergrösse geändert wird!
                int iCoord = (int)(pt.Y / ((valueFilters[0] as ValueFilter).valueBorder.ActualHeight));
                // A click below the last row selects nothing and starts no drag.
                if (valueFilters.Count <= iCoord) return;
                dragSource = valueFilters[iCoord] as ValueFilter;

                // The drag carries the row's sign plus a space, e.g. "#003 ", so signs dropped one
                // after another stay separated in the expression.
                object data = GetDataFromValueFilter(dragSource);

                if (data != null)
                {
                    // DoDragDrop blocks until the drag operation ends.
                    DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Move);
                }
            }
        }
        /// <summary>
        /// Einfügen von Angaben zum Ausdruck im Nexus-Filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblInfoToolTip_Click(object sender, MouseButtonEventArgs e)
        {
            // A ToolTip object already set on the label is opened directly. Any other tooltip
            // content is wrapped in a new ToolTip with StaysOpen false. A label without a tooltip
            // does nothing.
            Label lbl = sender as Label;
            ToolTip tt = new ToolTip();
            if (lbl.ToolTip != null)
            {
                if (lbl.ToolTip is ToolTip)
                {
                    ((ToolTip)lbl.ToolTip).IsOpen = true;
                    return;
                }
                tt.Content = lbl.ToolTip;
                tt.StaysOpen = false;
                tt.IsOpen = true;
            }
        }
        #endregion EventHandler
        #region Field
        /// <summary>
        /// Shared with the caller and edited in place by the handlers.
        /// </summary>
        private List<FieldFilterValue> filterValues;
        /// <summary>
        /// Null when no nexus was passed or the filter list was empty.
        /// </summary>
        private FieldFilterNexus filterNexus;
        /// <summary>
        /// The row under the mouse at the last right-click, or null when the click hit no row.
        /// </summary>
        private ValueFilter dragSource = null;
        #endregion Field
        #region Method
        /// <summary>
        /// Erzeugt eine Abbildung der Nexus-Filter-Liste
        /// </summary>
        /// <returns>Dictionary mit Ersetzunsgzeichen als Schlüssel und Feldnamen als Wert</returns>
        private Dictionary<string, string> GetFieldList()
        {
            // Scans the nexus text left to right for # plus three digits naming an existing index.
            // With three filters, #000 & (#002 | !#000) gives #000 and #002 mapped to their filter
            // names, and the repeated sign is stored once. Text without any # gives an empty map.
            var list = new Dictionary<string, string>();
            if (filterNexus.nexus.Contains("#") == false)
                return list;
            var idx = 0;
            var splitter = filterNexus.nexus;
            while (idx != -1)
            {
                idx = splitter.IndexOf("#");
                if (idx != -1)
                {
                    // The candidate is cut to at most four characters, so a # near the end never
                    // reads past the text.
                    var sign = splitter.Substring(idx, Math.Min(4, splitter.Length - idx));
                    int value;
                    // A sign without a number inside filterValues is skipped, and the scan
                    // continues after its '#'.
                    if (sign.Length == 4 && int.TryParse(sign.Substring(1, 3), out value) && value >= 0 && value < filterValues.Count)
                    {
                        if (!list.ContainsKey(sign)) list.Add(sign, filterValues[value].Name);
                        // After a valid sign, the scan resumes behind its four characters; an
                        // invalid one only skips the #.
                        splitter = splitter.Substring(idx + 4, splitter.Length - idx - 4);
                    }
                    else
                        splitter = splitter.Substring(idx + 1);
                }
            }
            return list;
        }
        /// <summary>
        /// Versucht einen double-Wert aus einem String zu generieren
        /// Hex-String wird auch angenommen
        /// </summary>
        /// <param name="valtxt">Der zu konvertierende Wert</param>
        /// <returns></returns>
        private bool ConvertToDouble(String valtxt, out object value)
        {
            // Text starting with 0x is parsed as hexadecimal into a boxed ulong, e.g. 0xFF gives
            // 255; anything else is parsed as a double with the current culture. The prefix check
            // is case-sensitive, so 0X goes to the double branch and fails there.
            bool converted = false;
            try
            {
                if (valtxt.StartsWith("0x"))
                {
                    value = Convert.ToUInt64(valtxt, 16);
                    converted = true;
                }
                else
                {
                    value = Convert.ToDouble(valtxt);
                    converted = true;
                }
                return converted;
            }
            catch
            {
                // The failure is reported to the user here, so callers only keep their old value;
                // value is set to 0 because an out parameter must be assigned.
                MessageBox.Show(this, "Invalid value " + valtxt);
                value = 0;

            }
            return false;
        }
        /// <summary>
        /// Gibt die Filter-Daten für den Drag&DropEvent zurück
        /// </summary>
        /// <param name="source">Quelle der Daten</param>
        private static object GetDataFromValueFilter(ValueFilter source)
        {
            // Gives e.g. #003 followed by a space; a row without a sign still yields a single
            // space.
            return (source.lblSign.Content == null ? null : source.lblSign.Content.ToString()) + " ";
        }
        #endregion Method
    }
}
