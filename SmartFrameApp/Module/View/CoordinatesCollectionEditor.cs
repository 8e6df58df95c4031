/*
 * A collection editor for point lists that only sets the inherited collectionFormText from a
 * resource; everything else comes from CustomCollectionEditor.
 */
using System;
using System.ComponentModel.Design;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Editor;

namespace SmartFrame.App.Module.View
{
    public class CoordinatesCollectionEditor : CustomCollectionEditor
    {
        public CoordinatesCollectionEditor(Type type) : base(type)
        {
            collectionFormText = Resources.colEditorCoordinatesText;
        }
    }
}
