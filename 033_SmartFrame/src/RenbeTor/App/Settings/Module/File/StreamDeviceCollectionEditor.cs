using RenbeTor.App.Settings.Editor;
using RenbeTor.Generic.Properties;
using System;

namespace RenbeTor.App.Settings.Module.File
{
  /// <summary>
  /// Editor for the camera model list, shown under the camera model category.
  /// </summary>
  public class StreamDeviceCollectionEditor : HMIItemCollectionEditor
  {
    public const string PropertyName = "CameraModels";

    public StreamDeviceCollectionEditor(Type type)
      : base(type, global::RenbeTor.Generic.Properties.Resources.cat_CameraModel, PropertyName)
    {
    }
  }
}
