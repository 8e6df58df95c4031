/*
 * Customizes a collection editor for SMSCommand items: each entry is listed by its CommandName,
 * and the editor dialog opens at a fixed 550 by 450 size instead of the base size.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using SmartFrame.App.Settings.Editor;

using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.File.RawDataSink
{

	public class SMSCommandToSendCollectionEditor : CustomCollectionEditor
	{
        public SMSCommandToSendCollectionEditor(System.Type type)
            : base(type)
        {
        }

        protected override string GetDisplayText(object value)
        {
            // Any item that is not an SMSCommand makes this cast throw.
            return ((SMSCommand) value).CommandName;
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collectionForm = base.CreateCollectionForm();
            collectionForm.Size = new Size(550, 450);
            return collectionForm;
        }
    }
}
