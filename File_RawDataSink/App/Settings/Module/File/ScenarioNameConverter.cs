/*
 * Provides the fixed dropdown choices for SendRecordCommands from a static list of scenario names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.App.Forms;
using SmartFrame.Generics.Manager;

namespace SmartFrame.App.Settings.Module.File
{
    public sealed class ScenarioNameConverter : StringListConverter
    {
        /// <summary>
        /// The list is static and shared by all instances. It starts with the sendNoCommands entry
        /// and is rebuilt each time ScenariosToSendByRecord is read.
        /// </summary>
        public static List<string> ScenarioNames = new List<string> { SmartFrame.Modules.File.RawDataSink.Properties.Resources.sendNoCommands };
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Wraps the current list, so the choices shown are the ones from the latest rebuild.
            return new StandardValuesCollection(ScenarioNames);
        }
    }
}
