/*
 * Builds the standard collection editor form through the base dictionary editor, then hides the
 * two buttons found at fixed positions inside the form's nested TableLayoutPanel controls, so that
 * entries can be edited but not added or removed.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace Evvaro.Design
{
    /// <summary>
    /// Generic dictionary editor which does not permit addition of items.
    /// </summary>
    public class GenericDictionaryEditorNoAdd<TKey, TValue> : GenericDictionaryEditor<TKey, TValue>
    {
        public GenericDictionaryEditorNoAdd(System.Type type) : base(type) { }

        protected override CollectionEditor.CollectionForm CreateCollectionForm()
        {
            CollectionEditor.CollectionForm collectionEditForm = base.CreateCollectionForm();
            Form frm = collectionEditForm;
            // Each step checks the control type first, so a form whose controls at these positions
            // are of other types is returned with its buttons left in place.
            if (frm.Controls[0] is TableLayoutPanel)
            {
                TableLayoutPanel tbl = frm.Controls[0] as TableLayoutPanel;
                if (tbl.Controls[1] is TableLayoutPanel)
                {
                    tbl = tbl.Controls[1] as TableLayoutPanel;
                    // disable add and remove
                    if (tbl.Controls[1] is Button) ((Button)tbl.Controls[1]).Visible = false;
                    if (tbl.Controls[0] is Button) ((Button)tbl.Controls[0]).Visible = false;
                }
            }
            return collectionEditForm;
        }
    }
}
