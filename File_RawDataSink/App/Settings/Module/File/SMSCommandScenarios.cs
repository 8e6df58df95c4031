/*
 * Property-grid helpers: an editor type that holds one static scenario name, and a string
 * converter base class that presents its values as a fixed dropdown.
 */
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.SMSCommand;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// ScenarioName is static, so a single value is shared by every user of this type.
    /// </summary>
    public class PropertyDialog : UITypeEditor
    {
        /// <summary> Scenario Name </summary>
        public static string ScenarioName { get; set; }
    }

    public class StringListConverter : StringConverter
    {
        /// <summary>
        /// Returning true makes the property grid show a dropdown of the standard values.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true limits input to the listed values; free text is not accepted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
