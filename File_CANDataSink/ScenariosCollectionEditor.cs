using System.ComponentModel.Design;
using System.Drawing;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.File.CANDataSink
{

    /// <summary> UI converter to show elements of a List properly as propertyGrid. </summary>
    public class ScenariosCollectionEditor : CustomCollectionEditor
    {
        /// <summary> Initializes a new instance of the <see cref="ScenariosCollectionEditor"/> class. </summary>
        /// <param name="type"></param>
        public ScenariosCollectionEditor(System.Type type) : base(type)
        {
        }
        /// <inheritdoc />
        protected override string GetDisplayText(object value)
        {
            // Drawing an entry also adds its name once to the shared dropdown list, so a scenario
            // named in this dialog can be picked before the settings getters rebuild the list.
            // Renamed scenarios leave their old name here until that rebuild.
            var scenarioName = ((SMSScenarios)value).ScenariosName;
            if (!ScenarioNameConverter.ScenarioNames.Contains(scenarioName)) 
                ScenarioNameConverter.ScenarioNames.Add(scenarioName);
            return scenarioName;

        }
        /// <inheritdoc />
        protected override CollectionForm CreateCollectionForm()
        {
            var collectionForm = base.CreateCollectionForm();
            // Same fixed dialog size as the command editor.
            collectionForm.Size = new Size(550, 450);
            return collectionForm;
        }
        /// <inheritdoc />
        protected override object SetItems(object editValue, object[] value)
        {
            return base.SetItems(editValue, value);
        }
    }
}
