using System;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// Dialog that shows the properties of an object (settings) in a property grid.
    /// </summary>
    public class PropertyEditor : Form
    {
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };

        public PropertyEditor()
        {
            Text = Properties.Resources.str_settings;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(400, 500);
            ShowInTaskbar = false;
            Controls.Add(propertyGrid);
        }

        /// <summary>
        /// Shows the object; false when there is none or its type is closed to the user level or
        /// app type the program runs with.
        /// </summary>
        public bool SetPropertyObject(object target)
        {
            SFPropertyAccessControlAttribute access = target == null ? null
                : (SFPropertyAccessControlAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(SFPropertyAccessControlAttribute));
            if (target == null || (access != null && !access.Browsable))
            {
                LogManager.Log(Properties.Resources.errorPropertyEditorAccessDenied, SwitchLevel.Warning);
                return false;
            }
            propertyGrid.SelectedObject = target;
            return true;
        }

        /// <summary>
        /// True: the grid opens with every item expanded.
        /// </summary>
        public bool ExpandAllGridItems { get; set; }

        public bool HideToolBar
        {
            get { return !propertyGrid.ToolbarVisible; }
            set { propertyGrid.ToolbarVisible = !value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (ExpandAllGridItems)
            {
                propertyGrid.ExpandAllGridItems();
            }
        }

        /// <summary>
        /// Reads a settings list saved with BinaryFormatter; the settings it is for may merge it
        /// into their own list (OnImportMerge), else the list read replaces theirs.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, object> LoadDictionaryFromFile(string path, Settings.Module.ModuleSettings settings)
        {
            System.Collections.Generic.Dictionary<string, object> importedList;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new SFDeserializationBinder();
                importedList = (System.Collections.Generic.Dictionary<string, object>)formatter.Deserialize(stream);
            }
            return settings?.OnImportMerge(importedList) ?? importedList;
        }

        /// <summary>
        /// Lets the user pick the file (in the folder of path, if given) and reads it as
        /// LoadDictionaryFromFile does; null when the user cancels.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, object> AskLoadDictionaryFromFile(string path, Settings.Module.ModuleSettings settings)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                string folder = string.IsNullOrWhiteSpace(path) ? null : System.IO.Path.GetDirectoryName(path);
                if (System.IO.Directory.Exists(folder))
                {
                    dialog.InitialDirectory = folder;
                }
                return dialog.ShowDialog() == DialogResult.OK ? LoadDictionaryFromFile(dialog.FileName, settings) : null;
            }
        }

        /// <summary>
        /// This dialog has no import and export buttons, so there is nothing to switch.
        /// </summary>
        public void EnableImportExport(bool enable)
        {
        }
    }
}
