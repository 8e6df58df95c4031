/*
 * Property-grid collection editor for the ChannelList property, with the toolbar hidden. Each
 * channel is labeled by its display name, or by its position when it has none. Whenever the grid
 * edits a value or selects another item, the selected channel recomputes which of its properties
 * are visible or read-only, and then the grid redraws.
 */
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.File.Video.Properties;
using System;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Module.File
{
  public class VideoChannelCollectionEditor : CustomCollectionEditor
  {
    public const string PropertyName = "ChannelList";

    public VideoChannelCollectionEditor(Type type)
      : base(type)
    {
      collectionFormText = global::SmartFrame.Modules.File.Video.Properties.Resources.videoChannelFormText;
      typeName = PropertyName;
    }

    protected override bool HideToolBar => true;

    /// <summary>
    /// When a channel has no name, it is found by reference among the editor's items and labeled by
    /// its 1-based position. For example, the third item gets the channel text plus " 3". A channel
    /// not found there gets the auxiliary text.
    /// </summary>
    protected override string GetDisplayText(object value)
    {
      if (value is VideoChannelSettings videoChannelSettings)
      {
        if (!string.IsNullOrEmpty(videoChannelSettings.DeviceDisplayName))
          return videoChannelSettings.DeviceDisplayName;
        if (!string.IsNullOrEmpty(videoChannelSettings.DeviceName))
          return videoChannelSettings.DeviceName;
        object[] items = GetItems(value);
        for (int index = 0; index < items.Length; ++index)
        {
          if (items[index] == value)
            return global::SmartFrame.Modules.File.Video.Properties.Resources.videoChannelText + " " + (index + 1).ToString();
        }
        return global::SmartFrame.Modules.File.Video.Properties.Resources.auxVideoChannelText;
      }
      return base.GetDisplayText(value);
    }

    protected override void propertyGrid_PropertyValueChanged(
      object sender,
      PropertyValueChangedEventArgs e)
    {
      base.propertyGrid_PropertyValueChanged(sender, e);
      updatePropertyGrid(sender as PropertyGrid);
    }

    protected override void propertyGrid_SelectedObjectChanged(object sender, EventArgs e)
    {
      base.propertyGrid_SelectedObjectChanged(sender, e);
      updatePropertyGrid(sender as PropertyGrid);
    }

    /// <summary>
    /// Attributes are recomputed before Refresh so that the grid reads the new visibility. A
    /// selection that is not a channel is only refreshed.
    /// </summary>
    private void updatePropertyGrid(PropertyGrid pg)
    {
      if (pg == null)
        return;
      (pg.SelectedObject as VideoChannelSettings)?.SetBrowsableDependencies();
      pg.Refresh();
    }
  }
}
