/*
 * A collection editor that takes its form text from a resource and labels each item "Cam" followed
 * by its index in the last fetched item array.
 */
using System;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Editor;

namespace SmartFrame.App.Module.View
{
    public class CamSettingsCollectionEditor : CustomCollectionEditor
    {

        public CamSettingsCollectionEditor(Type type) : base(type)
        {
            collectionFormText = Resources.colEditorCameraRangesText;
        }
        object[] values;


        protected override string GetDisplayText(object value)
        {
            // values is set only in GetItems, so GetItems must run first; items are matched by
            // reference, and unmatched ones get the base text.
            for (int i = 0; i < values.Length; i++)
            {
                if (value == values[i])
                    return "Cam" + i.ToString();
            }

            return base.GetDisplayText(value);
        }

        protected override object[] GetItems(object editValue)
        {
            values = base.GetItems(editValue);
            return values;
        }
    }
}
