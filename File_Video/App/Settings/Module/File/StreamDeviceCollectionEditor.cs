/*
 * Collection editor for the CameraModels property, handing the base editor a localized
 * camera-model category text and that property name.
 */
using SmartFrame.App.Settings.Editor;
using SmartFrame.Generic.Properties;
using System;

namespace SmartFrame.App.Settings.Module.File
{
  public class StreamDeviceCollectionEditor : HMIItemCollectionEditor
  {
    public const string PropertyName = "CameraModels";

    public StreamDeviceCollectionEditor(Type type)
      : base(type, global::SmartFrame.Generic.Properties.Resources.cat_CameraModel, PropertyName)
    {
    }
  }
}
