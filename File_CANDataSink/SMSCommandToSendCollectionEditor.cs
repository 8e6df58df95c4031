using System.ComponentModel.Design;
using System.Drawing;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.File.CANDataSink
{

    /// <summary> UI converter to show elements of a List properly as propertyGrid. </summary>
    public class SMSCommandToSendCollectionEditor : CustomCollectionEditor
    {
        /// <summary> Initializes a new instance of the <see cref="SMSCommandToSendCollectionEditor"/> class. </summary>
        /// <param name="type"></param>
        public SMSCommandToSendCollectionEditor(System.Type type) : base(type)
        {
        }
        /// <inheritdoc />
        protected override string GetDisplayText(object value)
        {
            // Lists each entry by its command name; the cast throws if an item is not an
            // SMSCommand.
            return ((SMSCommand)value).CommandName;
        }
        /// <inheritdoc />
        protected override CollectionForm CreateCollectionForm()
        {
            var collectionForm = base.CreateCollectionForm();
            // Fixed dialog size in pixels, set after the base has built the form.
            collectionForm.Size = new Size(550, 450);
            return collectionForm;
        }

    }
}
