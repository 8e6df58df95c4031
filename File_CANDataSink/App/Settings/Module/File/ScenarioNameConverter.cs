using System;
using System.Collections.Generic;
using System.ComponentModel;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.File.CANDataSink.Properties;
using System.Drawing.Design;

namespace SmartFrame.App.Settings.Module.File
{
    /// <summary> Class to convert ScenarioNames to a dropdown list. </summary>
    public sealed class ScenarioNameConverter : StringListConverter
    {
        /// <inheritdoc />
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // This hands out the shared static list. The settings getters clear and refill it, so
            // the dropdown shows the scenarios of whichever settings object was read last.
            return new StandardValuesCollection(ScenarioNames);
        }
        /// <summary> Names of the available scenarios. </summary>
        public static List<string> ScenarioNames = new List<string>(){Resources.sendNoCommands};
    }

    /// <summary>
    /// Provides a mechanism for converting strings to and from a dropdown list.
    /// </summary>
    public class StringListConverter : StringConverter
    {
        /// <inheritdoc />
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <inheritdoc />
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive, so the grid accepts only values from the list and no free text.
            return true;
        }
    }

    /// <summary> Type editor holding a scenario name. </summary>
    public class PropertyDialog : UITypeEditor
    {
        /// <summary> The scenario name.</summary>
        public static string ScenarioName { get; set; }
    }
}
