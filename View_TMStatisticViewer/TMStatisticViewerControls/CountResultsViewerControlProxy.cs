/*
 * Closes the generic statistics grid control over the count-results column enumeration and adds no
 * members of its own beyond an empty constructor.
 */
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    public class CountResultsViewerControlProxy : TMStatViewGridControl<CountResultsGridColumns>
    {
        public CountResultsViewerControlProxy()
        {
        }
    }
}
