/*
 * Narrows the inherited parameter-type list to its first two entries, with the second preselected.
 */
namespace SmartFrame.Modules.View.SequenceCommander.Controls
{
    public class FreeOnlyCommandEditor : SMSCommandEditor
    {
        public FreeOnlyCommandEditor()
        {
            ParType.SelectedIndex = 1;
            // Walks backward so removals never shift unvisited indices.
            for (int i = ParType.Items.Count - 1; i > 1; i--)
            {
                ParType.Items.RemoveAt(i);
            }
            UpdateParType();
        }
    }
}
