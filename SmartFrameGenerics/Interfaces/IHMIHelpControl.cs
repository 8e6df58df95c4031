/*
 * Lets a control report help text for mouse actions at a point, as string key-value pairs, while
 * MouseHelpActive says whether such help is on.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.Generic.Interfaces
{
    public interface IHMIHelpControl
    {
        bool MouseHelpActive { get; }
        IDictionary<string, string> HelpMouseDown(Point at);
        IDictionary<string, string> HelpMouseMove(Point at);
        IDictionary<string, string> HelpMouseWheel(Point at);
        IDictionary<string, string> HelpMouseClick(Point at);
        IDictionary<string, string> HelpMouseDoubleClick(Point at);
        IDictionary<string, string> HelpMouseHover(Point at);

    }
}
