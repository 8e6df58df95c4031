/*
 * Shows a list of objects in a read-only DataGridView, with one row per list entry and one column
 * per browsable public property, or per public field when the item type has no properties. Set
 * ListItemType first, because the Settings setter reads its template instance and cached
 * properties to build the header menu and the columns. Then fill BindingSource and call EndUpdate,
 * which copies the values of the visible rows into the cells as text. Right-click menus change
 * which columns are shown and their Dec/Hex/String format. They can also mark cells to show a
 * running minimum or maximum, kept in minMaxStorage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Controls.Grid
{
  public class DataGridControl : UserControl
  {
    /// <summary>
    /// Template instance of ListItemType, used by SetColumns and InitContextMenu to reflect
    /// members; EndUpdate points it at each row's item in turn and puts the template back when it
    /// finishes.
    /// </summary>
    private object tmpData = null;
    private ContextMenuStrip headerContextMenu;
    private Type listItemType = null;
    private List<object> bindingSource = null;
    private DataGridControlSettings settings;
            private DataGridViewAutoSizeColumnMode autoSizeColumnMode = DataGridViewAutoSizeColumnMode.None;
    /// <summary>
    /// Scratch key shared by ShowTypes_Click and UpdateCell; both overwrite ColumnName and RowIndex
    /// before each dictionary lookup.
    /// </summary>
    private CellID cellID;
    /// <summary>
    /// Per cell, the extreme value seen so far for cells marked Min or Max; emptied by the
    /// reset-values menu item.
    /// </summary>
    private Dictionary<CellID, Object> minMaxStorage = new Dictionary<CellID, Object>();
    /// <summary>
    /// Filled by the ListItemType setter; when it is non-null and non-empty EndUpdate reads
    /// properties, otherwise it falls back to public fields.
    /// </summary>
    private PropertyInfo[] propInfos = null;
    private IContainer components;
    private DataGridView dataGridView1;
    private ToolStripMenuItem clearDataTSMI;
    public ContextMenuStrip GridContextMenu;
    private ToolStripMenuItem showTSMI;
    private ToolStripMenuItem resetValuesTSMI;

    public DataGridControl()
    {
      // The three grid menu items start hidden; hosts reveal them through the Show...InContextMenu
      // properties.
      this.InitializeComponent();

      this.clearDataTSMI.Text = Properties.Resources.clearDataTSMI;
      this.showTSMI.Text = Properties.Resources.showTSMI;
      this.resetValuesTSMI.Text = Properties.Resources.resetValuesTSMI;

      this.clearDataTSMI.Click += new EventHandler(clearDataTSMI_Click);
      this.clearDataTSMI.Visible = false;
      this.showTSMI.Visible = false;
      this.resetValuesTSMI.Visible = false;

      CreateShowContextMenu();
      this.DoubleBuffered = true;
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
    }

    /// <summary>
    /// Builds the Show submenu with one item per ShowTypes value, keeping the value in Tag; the
    /// submenu is cleared first so a second call does not duplicate items.
    /// </summary>
    private void CreateShowContextMenu()
    {
      showTSMI.DropDownItems.Clear();
      foreach (ShowTypes showType in Enum.GetValues(typeof(ShowTypes)))
      {
        String showTypeTxt = LocalizationUtil.GetLocalizedString(showType);
        ToolStripMenuItem tsi = new ToolStripMenuItem(showTypeTxt);
        tsi.Tag = showType;
        tsi.Click += new EventHandler(ShowTypes_Click);
        showTSMI.DropDownItems.Add(tsi);
      }
    }

    /// <summary>
    /// Marks the selected cells: Current drops the cell's entry so the raw value shows again, while
    /// any other choice adds or replaces the entry. Cells in the column named "Name" are skipped,
    /// and EndUpdate then redraws with the new mode.
    /// </summary>
    private void ShowTypes_Click(Object sender, EventArgs e)
    {
      if (!(sender is ToolStripMenuItem))
      {
        return;
      }
      ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
      if (!(tsi.Tag is ShowTypes))
      {
        return;
      }

      ShowTypes showType = (ShowTypes)tsi.Tag;
      foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
      {
        cellID.ColumnName = dataGridView1.Columns[cell.ColumnIndex].Name;
        cellID.RowIndex = cell.RowIndex;
        if (showType == ShowTypes.Current)
        {
          if (settings.ShowTypesList.ContainsKey(cellID))
          {
            settings.ShowTypesList.Remove(cellID);
          }
        }
        else if (cellID.ColumnName != "Name")
        {
          if (settings.ShowTypesList.ContainsKey(cellID))
          {
            settings.ShowTypesList[cellID] = showType;
          }
          else
          {
            settings.ShowTypesList.Add(cellID, showType);
          }
        }
      }

      this.EndUpdate();
    }

    public Boolean ShowClearDataInContextMenu
    {
      get
      {
        return this.clearDataTSMI.Visible;
      }
      set
      {
        this.clearDataTSMI.Visible = value;
      }
    }

    public Boolean ShowShowItemInContextMenu
    {
      get
      {
        return this.showTSMI.Visible;
      }
      set
      {
        this.showTSMI.Visible = value;
      }
    }

    public Boolean ShowResetValuesItemInContextMenu
    {
      get
      {
        return this.resetValuesTSMI.Visible;
      }
      set
      {
        this.resetValuesTSMI.Visible = value;
      }
    }

    /// <summary>
    /// Activator.CreateInstance needs a public parameterless constructor on the type; setting null
    /// leaves the old template and cached properties in place.
    /// </summary>
    public Type ListItemType
    {
      get
      {
        return listItemType;
      }
      set
      {
        listItemType = value;
        if(value != null)
        {
          tmpData = Activator.CreateInstance(listItemType);
          propInfos = tmpData.GetType().GetProperties();
        }
      }
    }

    /// <summary>
    /// The list is held by reference; EndUpdate maps row N to entry N, so changes the caller makes
    /// show up at the next EndUpdate.
    /// </summary>
    public List<object> BindingSource
    {
      get
      {
        return bindingSource;
      }
      set
      {
        bindingSource = value;
      }
    }

    /// <summary>
    /// Read by AddColumn, so it only affects columns created after it is set.
    /// </summary>
    public DataGridViewAutoSizeColumnMode AutoSizeColumnMode
    {
      get
      {
        return autoSizeColumnMode;
      }
      set
      {
        autoSizeColumnMode = value;
      }
    }

    public DataGridView DataGrid
    {
      get
      {
        return dataGridView1;
      }
      set
      {
        dataGridView1 = value;
      }
    }

    /// <summary>
    /// A null value is ignored. InitContextMenu runs before SetColumns because AddColumn attaches
    /// the header menu that exists at that moment; it also reads propInfos, so ListItemType must
    /// already be set. A RowCount of 0 or more fixes the row count, while -1 lets EndUpdate size
    /// the grid to the list. SetColumnSettings then builds a saved column list from the grid if
    /// none existed.
    /// </summary>
    public DataGridControlSettings Settings
    {
      get
      {
        return settings;
      }
      set
      {
        if(value == null)
        {
          return;
        }
        settings = value;
        InitContextMenu();
        SetColumns();

        if (settings.RowCount >= 0)
        {
          dataGridView1.RowCount = settings.RowCount;
        }

        SetColumnSettings();
      }
    }

    private void clearDataTSMI_Click( object sender, EventArgs e )
    {
      ClearData( sender, e );
    }

    /// <summary>
    /// Does nothing; only EndUpdate refreshes the grid.
    /// </summary>
    public void BeginUpdate()
    {
    }

    /// <summary>
    /// Refreshes only displayed rows and cells, so scrolling needs another call to fill newly
    /// visible rows. With RowCount -1 and 5 list items the grid gets 6 rows, and the last is
    /// blanked because it has no item. Cells are matched to members by column Name equal to the
    /// member name.
    /// </summary>
    public void EndUpdate()
     {
      object template = tmpData;
      if(settings.RowCount == -1)
      {
        dataGridView1.RowCount = bindingSource.Count + 1;
      }
      foreach (DataGridViewRow row in dataGridView1.Rows)
      {
        if (row.Displayed)
        {
          if (bindingSource.Count <= row.Index)
          {
            tmpData = null;
          }
          else
          {
            tmpData = bindingSource[row.Index];
          }
          Object value = null;
          foreach (DataGridViewCell cell in row.Cells)
          {
            if (cell.Displayed)
            {
              if (this.dataGridView1.Columns[cell.ColumnIndex].Name == SmartFrame.App.Properties.Resources.disp_BufferPos)
              {
                String valStr = row.Index.ToString();
                // The position text is only written, and the cell repainted, when it differs from
                // what is shown.
                if (cell.Value == null || valStr != ((String)cell.Value))
                {
                  cell.Value = valStr;
                  this.dataGridView1.InvalidateCell(cell);
                }
              }

              // Rows past the end of the list get an empty string in every displayed cell.
              if (this.tmpData == null)
              {
                value = "";
                UpdateCell(cell, value);
              }
              else if (propInfos != null && this.propInfos.Length > 0)
              {
                foreach(PropertyInfo pi in this.propInfos)
                {
                  if (this.dataGridView1.Columns[cell.ColumnIndex].Name == pi.Name)
                  {
                    value = pi.GetValue(this.tmpData, null);
                    UpdateCell(cell, value);
                    break;
                  }
                }
              }
              else
              {
                // Used when the item type exposes no properties; only public fields are matched to
                // columns.
                FieldInfo[] fieldInfos = this.tmpData.GetType().GetFields();
                foreach (FieldInfo fi in fieldInfos)
                {
                  if (fi.IsPublic)
                  {
                    if (this.dataGridView1.Columns[cell.ColumnIndex].Name == fi.Name)
                    {
                      value = fi.GetValue(tmpData);
                      UpdateCell(cell, value);
                      break;
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Restores the template, since SetColumns and InitContextMenu reflect on tmpData.
      tmpData = template;
    }

    /// <summary>
    /// Turns a value into cell text. For a cell marked Min or Max whose value is IComparable and
    /// not a string, the first value seen is stored. Each later value replaces the stored one only
    /// if it is a new extreme, and otherwise the stored one is shown instead. Example for Max:
    /// stored 5, new 7 gives compare &gt; 0, so 7 is stored and shown; a later 3 gives compare &lt;
    /// 0, so 5 is shown.
    /// </summary>
    private void UpdateCell(DataGridViewCell cell, Object o)
    {
      cellID.ColumnName = this.DataGrid.Columns[cell.ColumnIndex].Name;
      cellID.RowIndex = cell.RowIndex;

      string show = "";

      if(this.settings.ShowTypesList.ContainsKey(cellID) && !(o is String) && o is IComparable)
      {

        if(!this.minMaxStorage.ContainsKey(cellID))
        {
          this.minMaxStorage.Add(cellID, o);
        }

        IComparable newOValue = o as IComparable;
        IComparable minMaxOValue = (IComparable)this.minMaxStorage[cellID];
        int compare = 0;

        bool newMinMaxValue = false;
        // CompareTo between different runtime types cannot be trusted, so when the type changes
        // the stored value is replaced and the new value is shown.
        if(newOValue.GetType() == minMaxOValue.GetType())
        {
          compare = newOValue.CompareTo(minMaxOValue);
        }
        else // Type of the property has changed
        {
          this.minMaxStorage[cellID] = o;
          compare = 0;
        }
        switch (this.settings.ShowTypesList[cellID])
        {
          case ShowTypes.Min:
            show = SmartFrame.App.Properties.Resources.minValue + ": ";
            if(compare < 0)
            {
              newMinMaxValue = true;
            }
            break;
          case ShowTypes.Max:
            show = SmartFrame.App.Properties.Resources.maxValue + ": ";
            if (compare > 0)
            {
              newMinMaxValue = true;
            }
            break;
        }

        if(newMinMaxValue)
        {
          this.minMaxStorage[cellID] = o;
        }
        else
        {
          o = this.minMaxStorage[cellID];
        }
      }
      string txt = "";
      // Null and strings are shown as they are; anything else goes through the column's Tag
      // format.
      if (o == null || o is String)
      {
        txt = (String)o;
      }
      else if (this.dataGridView1.Columns[cell.ColumnIndex].Tag is String && (String)this.dataGridView1.Columns[cell.ColumnIndex].Tag == "Hex")
      {
        String textMaybe = o.ToString();
        if (o is System.Int64)
        {
          txt = Int64.Parse(textMaybe).ToString("X");
        }
        else if (o is System.UInt64)
        {
          txt = ((System.UInt64)o).ToString("X");
        }
        else if (o is System.Int32)
        {
          txt = Int32.Parse(textMaybe).ToString("X");
        }
        else if (o is System.UInt32)
        {
          txt = ((System.UInt32)o).ToString("X");
        }
        else if (o is System.Int16)
        {
          txt = Int16.Parse(textMaybe).ToString("X");
        }
        else if (o is System.UInt16)
        {
          txt = ((System.UInt16)o).ToString("X");
        }
        else if (o is System.Char)
        {
          // Convert.ToByte throws OverflowException for a char above 255.
          Byte b = Convert.ToByte(o);
          txt = b.ToString("X");
        }
        else if (o is System.Byte)
        {
          txt = ((System.Byte)o).ToString("X");
        }
        else
        {
          txt = o.ToString();
        }
      }
      else
      {
        txt = o.ToString();
      }
      // The Min/Max label goes in front of the text; the cell is only assigned when the text
      // changes.
      txt = show + txt;
      if (cell.Value == null || txt != ((String)cell.Value))
      {
        cell.Value = txt;
      }
    }

    /// <summary>
    /// Gives a fresh template and an empty list; propInfos keeps whatever the ListItemType setter
    /// cached.
    /// </summary>
    public void InitDataGrid()
    {
      tmpData = Activator.CreateInstance(listItemType);
      bindingSource = new List<object>();
    }

    /// <summary>
    /// Without a saved column list, adds one column per browsable property, headed by its display
    /// name, or per public field, each tagged "S". With a saved list, columns follow its order,
    /// width and Format. The saved header text is first refreshed from the current display name of
    /// the matching property.
    /// </summary>
    public void SetColumns()
    {
      this.dataGridView1.Columns.Clear();
      
      if (settings.ColumnSettingsList == null || settings.ColumnSettingsList.Count==0)
      {
        PropertyInfo[] propertyInfos = tmpData.GetType().GetProperties();
        if (propertyInfos.Length > 0)
        {
          foreach (PropertyInfo pi in propertyInfos)
          {
            String name = SmartFrame.Basic.PropertyUtil.GetDisplayName(pi);
            Boolean browsable = SmartFrame.Basic.PropertyUtil.GetBrowsableState(pi);
            if(browsable)
            {
              this.AddColumn(name, pi.Name);
              this.dataGridView1.Columns[this.dataGridView1.Columns.Count - 1].Tag = "S";
            }
          }
        }
        else
        {
          FieldInfo[] fieldInfos = tmpData.GetType().GetFields();

          foreach (FieldInfo fi in fieldInfos)
          {
            if (fi.IsPublic)
            {
              this.AddColumn(fi.Name, fi.Name);
              this.dataGridView1.Columns[this.dataGridView1.Columns.Count - 1].Tag = "S";
            }
          }
        }
      }
      else
      {
        foreach (DataGridColumn c in settings.ColumnSettingsList)
        {
          PropertyInfo[] propertyInfos = this.tmpData.GetType().GetProperties();
          foreach (PropertyInfo pi in propertyInfos)
          {
            String name = SmartFrame.Basic.PropertyUtil.GetDisplayName(pi);
            Boolean browsable = SmartFrame.Basic.PropertyUtil.GetBrowsableState(pi);
            if (browsable)
            {
              if (c.Name == pi.Name)
              {
                if(c.Text != name)
                {
                  // Writes the current display name back into the saved settings, not only into
                  // the grid header.
                  c.Text = name;
                }
              }
            }
          }
          this.AddColumn(c.Text, c.Name, c.Width);
          this.dataGridView1.Columns[this.dataGridView1.Columns.Count - 1].Tag = c.Format;
        }
      }
    }

    /// <summary>
    /// Builds the header menu: a buffer-position item, then one item per browsable property or per
    /// public field. With no saved list every item is checked; with one, only items whose Name
    /// matches a saved column are checked and they get its Format in Tag. Each item then gets Dec,
    /// Hex and String subitems tagged with the column name, and the subitem matching the saved
    /// format is checked, with String for any other format.
    /// </summary>
    public void InitContextMenu()
    {
      this.headerContextMenu = new ContextMenuStrip();
      ToolStripMenuItem bufferPosLabel = new ToolStripMenuItem(SmartFrame.App.Properties.Resources.disp_BufferPos, null, new System.EventHandler(dataGrid_ColumnHeaderContextMenuClicked));
      bufferPosLabel.Name = SmartFrame.App.Properties.Resources.disp_BufferPos;
      this.headerContextMenu.Items.Add(bufferPosLabel);
      if(settings.ColumnSettingsList == null)
      {
        ((ToolStripMenuItem)this.headerContextMenu.Items[this.headerContextMenu.Items.Count - 1]).Checked = true;
      }
      if (propInfos.Length > 0)
      {
        PropertyInfo[] propertyInfos = tmpData.GetType().GetProperties();
        foreach (PropertyInfo pi in propertyInfos)
        {
          String name = SmartFrame.Basic.PropertyUtil.GetDisplayName(pi);
          Boolean browsable = SmartFrame.Basic.PropertyUtil.GetBrowsableState(pi);
          if (browsable)
          {
            bufferPosLabel = new ToolStripMenuItem(name, null, new System.EventHandler(dataGrid_ColumnHeaderContextMenuClicked));
            bufferPosLabel.Name = pi.Name;
            this.headerContextMenu.Items.Add(bufferPosLabel);
            if (settings.ColumnSettingsList == null)
            {
              ((ToolStripMenuItem)this.headerContextMenu.Items[this.headerContextMenu.Items.Count - 1]).Checked = true;
            }
          }
        }
      }
      else
      {
        FieldInfo[] fieldInfos = tmpData.GetType().GetFields();

        foreach (FieldInfo fi in fieldInfos)
        {
          if (fi.IsPublic)
          {
            this.headerContextMenu.Items.Add(fi.Name, null, new System.EventHandler(dataGrid_ColumnHeaderContextMenuClicked)).Name = fi.Name;
            if (settings.ColumnSettingsList == null)
            {
              ((ToolStripMenuItem)this.headerContextMenu.Items[this.headerContextMenu.Items.Count - 1]).Checked = true;
            }
          }
        }
      }

      if (settings.ColumnSettingsList != null)
      {
        foreach (DataGridColumn c in settings.ColumnSettingsList)
        {
          foreach (ToolStripMenuItem item in this.headerContextMenu.Items)
          {
            if (item.Name == c.Name)
            {
              item.Checked = true;
              item.Tag = c.Format;
            }
          }
        }
      }

      //Add child menu items for formats available for columns
      foreach (ToolStripMenuItem item in this.headerContextMenu.Items)
      {
        //Create 'Dec' Item
        ToolStripMenuItem decToolStripItem = new ToolStripMenuItem();
        decToolStripItem.Tag = item.Name;
        decToolStripItem.Text = Properties.Resources.tsiDec;
        decToolStripItem.Click += dataGrid_ColumnHeaderContextMenuFormatClicked;
        item.DropDownItems.Add(decToolStripItem);

        //Create 'Hex' Item
        ToolStripMenuItem hexToolStripItem = new ToolStripMenuItem();
        hexToolStripItem.Tag = item.Name;
        hexToolStripItem.Text = Properties.Resources.tsiHex;
        hexToolStripItem.Click += dataGrid_ColumnHeaderContextMenuFormatClicked;
        item.DropDownItems.Add(hexToolStripItem);

        //Create 'String' Item
        ToolStripMenuItem stringToolStripItem = new ToolStripMenuItem();
        stringToolStripItem.Tag = item.Name;
        stringToolStripItem.Text = Properties.Resources.tsiString;
        stringToolStripItem.Click += dataGrid_ColumnHeaderContextMenuFormatClicked;
        item.DropDownItems.Add(stringToolStripItem);

        if (this.settings.ColumnSettingsList != null)
        {
          foreach (DataGridColumn col in this.settings.ColumnSettingsList)
          {
            if (item.Text == col.Text)
            {
              switch (col.Format)
              {
                case "Dec":
                  decToolStripItem.Checked = true;
                  break;
                case "Hex":
                  hexToolStripItem.Checked = true;
                  break;
                default:
                  stringToolStripItem.Checked = true;
                  break;
              }
            }
          }
        }
        else
        {
          stringToolStripItem.Checked = true;
        }
      }
    }

    /// <summary>
    /// Makes the clicked format the only checked subitem. It then stores the format text in both
    /// the saved column and the grid column's Tag, where UpdateCell reads it. Only text equal to
    /// "Hex" changes how values are formatted.
    /// </summary>
    public void dataGrid_ColumnHeaderContextMenuFormatClicked(object sender, System.EventArgs e)
    {
      ToolStripDropDownItem buttonClicked;
      if (sender is ToolStripDropDownItem)
      {
        buttonClicked = (ToolStripDropDownItem)sender;
      }
      else
      {
        return;
      }
      var prenButton = ((ToolStripMenuItem)buttonClicked.OwnerItem);
      foreach (ToolStripMenuItem item in prenButton.DropDownItems)
      {
        item.Checked = false;
        if (item == buttonClicked)
        {
          ((ToolStripMenuItem)buttonClicked).Checked = true;
        }
      }


      foreach (DataGridColumn c in this.settings.ColumnSettingsList)
      {
        if ((String)buttonClicked.Tag == c.Name)
        {
          c.Format = buttonClicked.Text;
          break;
        }
      }

      // Casting to DataGridViewTextBoxColumn holds because AddColumn only creates that column
      // type.
      foreach (DataGridViewTextBoxColumn c in this.dataGridView1.Columns)
      {
        if ((String)buttonClicked.Tag == c.Name)
        {
          c.Tag = buttonClicked.Text;
          break;
        }
      }
      this.EndUpdate();
    }


    /// <summary>
    /// Toggles a column. SetColumnSettings runs first so there is a saved list to edit. A checked
    /// item removes the saved entry with matching Text and the grid column with its Name; break
    /// leaves the loop at once because the list was just modified. An unchecked item appends a
    /// 100-pixel column. The Checked flag is flipped here by hand.
    /// </summary>
    public void dataGrid_ColumnHeaderContextMenuClicked(object sender, System.EventArgs e)
    {
      ToolStripMenuItem buttonClicked = (ToolStripMenuItem)sender;

      this.SetColumnSettings();

      if (buttonClicked.Checked)
      {
        foreach(DataGridColumn c in this.settings.ColumnSettingsList)
        {
          if ( c.Text == buttonClicked.Text)
          {
            this.settings.ColumnSettingsList.Remove(c);
            this.dataGridView1.Columns.Remove(c.Name);
            break;
          }
        }
      }
      else
      {
        this.settings.ColumnSettingsList.Add(new DataGridColumn(buttonClicked.Text, buttonClicked.Name, 100));
        AddColumn(buttonClicked.Text, buttonClicked.Name);
      }
      buttonClicked.Checked = !buttonClicked.Checked;
    }

    /// <summary>
    /// Only creates the saved list when it is null, copying the header text, name and width of
    /// every current grid column.
    /// </summary>
    public void SetColumnSettings()
    {
      if(settings.ColumnSettingsList == null)
      {
        settings.ColumnSettingsList = new List<DataGridColumn>();
        foreach (DataGridViewColumn col in dataGridView1.Columns)
        {
          settings.ColumnSettingsList.Add(new DataGridColumn(col.HeaderText, col.Name, col.Width));
        }
      }
    }

    /// <summary>
    /// Columns are not sortable. The header menu attached is the one present at call time, so
    /// InitContextMenu must run before columns are added.
    /// </summary>
    private void AddColumn(String text, String name, int width)
    {
      DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();

      column.HeaderText = text;
      column.Name = name;
      column.Width = width;
      column.SortMode = DataGridViewColumnSortMode.NotSortable;
      column.AutoSizeMode = this.autoSizeColumnMode;
      column.HeaderCell.ContextMenuStrip = this.headerContextMenu;

      this.dataGridView1.Columns.Add(column);

    }

    private void AddColumn(String text, String name)
    {
      this.AddColumn(text, name, 100);
    }

    /// <summary>
    /// Empties the list and blanks the displayed cells; the row count stays as it is. Refresh plus
    /// Update repaints at once instead of waiting for the message loop.
    /// </summary>
    public void ClearData( object sender, EventArgs e )
    {
      bindingSource.Clear();
      foreach(DataGridViewRow row in dataGridView1.Rows)
      {
        if(row.Displayed)
        {
          foreach(DataGridViewCell cell in row.Cells)
          {
            if(cell.Displayed)
            {
              cell.Value = null;
              this.dataGridView1.InvalidateCell(cell);
            }
          }
        }
      }
      dataGridView1.Refresh();
      dataGridView1.Update();
    }

    /// <summary>
    /// Keeps the saved width in step with user resizing; the first saved entry with matching header
    /// text wins.
    /// </summary>
    private void dataGridView1_ColumnWidthChanged( object sender, DataGridViewColumnEventArgs e )
    {
      if(settings.ColumnSettingsList == null)
      {
        return;
      }
      foreach(DataGridColumn col in settings.ColumnSettingsList)
      {
        if(col.Text == e.Column.HeaderText)
        {
          col.Width = e.Column.Width;
          return;
        }
      }
    }

    /// <summary>
    /// Moves the saved entry to the column's new display index, so SetColumns rebuilds the columns
    /// in the order the user dragged them to.
    /// </summary>
    private void dataGridView1_ColumnDisplayIndexChanged( object sender, DataGridViewColumnEventArgs e )
    {
      if(settings.ColumnSettingsList == null)
      {
        return;
      }
      foreach(DataGridColumn col in settings.ColumnSettingsList)
      {
        if(col.Text == e.Column.HeaderText)
        {
          settings.ColumnSettingsList.Remove(col);
          settings.ColumnSettingsList.Insert(e.Column.DisplayIndex, col);
          return;
        }
      }
    }

    private void showTSMI_DropDownOpening( object sender, EventArgs e )
    {
    }

    /// <summary>
    /// Sets a property named "Value" to zero on each list item. The zero is a boxed Int32, so the
    /// property must accept an int. Min/Max history is also cleared so extremes restart from the
    /// next values; the grid changes at the next EndUpdate.
    /// </summary>
    private void resetValuesToolStripMenuItem_Click( object sender, EventArgs e )
    {
      Object valuesBackup;
      for (int i = 0; i < this.bindingSource.Count; i++)
      {
        valuesBackup = this.bindingSource[i];
        foreach (PropertyInfo info in valuesBackup.GetType().GetProperties())
        {
          if (info.Name == "Value")
          {
            info.SetValue(valuesBackup, 0, null);
            break;
          }
        }
      }
      this.minMaxStorage.Clear();
    }

    /// <summary>
    /// Detaches the Show and format handlers that were added in code before the designer components
    /// are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      foreach (ToolStripMenuItem item in this.showTSMI.DropDownItems)
      {
        item.Click -= new EventHandler(ShowTypes_Click);
      }
      if (this.headerContextMenu != null)
      {
        foreach (ToolStripMenuItem item in this.headerContextMenu.Items)
        {
          foreach (ToolStripMenuItem formatItem in item.DropDownItems)
          {
            formatItem.Click -= new EventHandler(dataGrid_ColumnHeaderContextMenuFormatClicked);
          }
        }
      }
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a read-only grid with cell selection and no row headers. The width and display-order
    /// events are hooked here to keep the saved settings in step. A column AutoSizeMode other than
    /// NotSet overrides the grid-wide Fill mode, and AddColumn sets it from AutoSizeColumnMode,
    /// which defaults to None.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
      DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
      this.dataGridView1 = new DataGridView();
      this.GridContextMenu = new ContextMenuStrip(this.components);
      this.clearDataTSMI = new ToolStripMenuItem();
      this.showTSMI = new ToolStripMenuItem();
      this.resetValuesTSMI = new ToolStripMenuItem();
      ((ISupportInitialize)(this.dataGridView1)).BeginInit();
      this.GridContextMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToOrderColumns = true;
      this.dataGridView1.AllowUserToResizeRows = false;
      this.dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
      this.dataGridView1.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
      headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
      headerCellStyle.BackColor = SystemColors.Control;
      headerCellStyle.Font = new Font("Palatino Linotype", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      headerCellStyle.ForeColor = SystemColors.WindowText;
      headerCellStyle.SelectionBackColor = SystemColors.Highlight;
      headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
      headerCellStyle.WrapMode = DataGridViewTriState.True;
      this.dataGridView1.ColumnHeadersDefaultCellStyle = headerCellStyle;
      this.dataGridView1.ContextMenuStrip = this.GridContextMenu;
      defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
      defaultCellStyle.BackColor = SystemColors.Window;
      defaultCellStyle.Font = new Font("Courier New", 8.25F, FontStyle.Bold);
      defaultCellStyle.ForeColor = SystemColors.ControlText;
      defaultCellStyle.NullValue = null;
      defaultCellStyle.Padding = new Padding(1, 0, 1, 0);
      defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
      defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
      defaultCellStyle.WrapMode = DataGridViewTriState.True;
      this.dataGridView1.DefaultCellStyle = defaultCellStyle;
      this.dataGridView1.Dock = DockStyle.Fill;
      this.dataGridView1.GridColor = Color.Black;
      this.dataGridView1.Location = new Point(0, 0);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.ReadOnly = true;
      this.dataGridView1.RowHeadersVisible = false;
      this.dataGridView1.RowTemplate.Height = 18;
      this.dataGridView1.RowTemplate.ReadOnly = true;
      this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
      this.dataGridView1.ShowCellErrors = false;
      this.dataGridView1.ShowCellToolTips = false;
      this.dataGridView1.ShowEditingIcon = false;
      this.dataGridView1.ShowRowErrors = false;
      this.dataGridView1.Size = new Size(150, 150);
      this.dataGridView1.TabIndex = 1;
      this.dataGridView1.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(this.dataGridView1_ColumnDisplayIndexChanged);
      this.dataGridView1.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.dataGridView1_ColumnWidthChanged);
      this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      // 
      // GridContextMenu
      // 
      this.GridContextMenu.Items.AddRange(new ToolStripItem[] {
        this.clearDataTSMI,
        this.showTSMI,
        this.resetValuesTSMI});
      this.GridContextMenu.Name = "gridContextMenu";
      this.GridContextMenu.ShowImageMargin = false;
      this.GridContextMenu.Size = new Size(128, 92);
      // 
      // clearDataTSMI
      // 
      this.clearDataTSMI.Name = "clearDataTSMI";
      this.clearDataTSMI.Size = new Size(127, 22);
      this.clearDataTSMI.Text = "Clear Grid";
      // 
      // showTSMI
      // 
      this.showTSMI.Name = "showTSMI";
      this.showTSMI.Size = new Size(127, 22);
      this.showTSMI.Text = "Show";
      this.showTSMI.DropDownOpening += new EventHandler(this.showTSMI_DropDownOpening);
      // 
      // resetValuesTSMI
      // 
      this.resetValuesTSMI.Name = "resetValuesTSMI";
      this.resetValuesTSMI.Size = new Size(127, 22);
      this.resetValuesTSMI.Text = "Reset Values";
      this.resetValuesTSMI.Click += new EventHandler(this.resetValuesToolStripMenuItem_Click);
      // 
      // DataGridControl
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.dataGridView1);
      this.Name = "DataGridControl";
      ((ISupportInitialize)(this.dataGridView1)).EndInit();
      this.GridContextMenu.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
