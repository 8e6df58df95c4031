/*
 * Base for collection editors of HMI items: it sets the dialog caption and property name fields
 * inherited from CustomCollectionEditor, hides the toolbar, and lists each item by its HMIName.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.App.Settings.Editor
{
    public abstract class HMIItemCollectionEditor : CustomCollectionEditor
    {
        public HMIItemCollectionEditor( Type type, string caption, string propertyName) : base(type)
        {
            collectionFormText = caption;
            typeName = propertyName;
        }

        protected override bool HideToolBar => true;

        protected override string GetDisplayText(object value)
        {
            // Items that are not HMINamedObject, or whose HMIName is null, fall back to the base
            // display text.
            return (value as HMINamedObject)?.HMIName??base.GetDisplayText(value);
        }
    }
}
