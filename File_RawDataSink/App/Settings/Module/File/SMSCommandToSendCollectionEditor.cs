/*
 * Collection editor for lists of commands to send. It labels each item by its command name and
 * opens a larger dialog than the base class does.
 */
using System;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.SMSCommand;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace SmartFrame.App.Settings.Module.File
{
    public class SMSCommandToSendCollectionEditor : CustomCollectionEditor
    {
        public SMSCommandToSendCollectionEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// This assumes every item is an SMSCommand; the item's label in the editor list is its
        /// CommandName.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            return ((SMSCommand)value).CommandName;
        }

        protected override CollectionForm CreateCollectionForm()
        {
            var form = base.CreateCollectionForm();
            // Enlarges the dialog to 550 by 450 pixels, so longer command names fit.
            form.Size = new System.Drawing.Size(550, 450);
            return form;
        }
    }
}
