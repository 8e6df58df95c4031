/*
 * Customizes a collection editor for SMSScenarios: each item is listed by its ScenariosName, and
 * the dialog opens at a fixed 550 by 450 size.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.File.RawDataSink
{
    public class ScenariosCollectionEditor : CustomCollectionEditor
    {
        public ScenariosCollectionEditor(System.Type type)
            : base(type)
        {
        }

        protected override string GetDisplayText(object value)
        {
            // Listing an item also records its name in the static
            // ScenarioNameConverter.ScenarioNames, skipping names already present; this method
            // only adds, so a renamed scenario leaves its old name in the list.
            if(!ScenarioNameConverter.ScenarioNames.Contains(((SMSScenarios) value).ScenariosName) )
            {
                ScenarioNameConverter.ScenarioNames.Add( ((SMSScenarios) value).ScenariosName );
            }

            return ((SMSScenarios) value).ScenariosName;
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collectionForm = base.CreateCollectionForm();
            collectionForm.Size = new Size(550, 450);
            return collectionForm;
        }
    }
}
