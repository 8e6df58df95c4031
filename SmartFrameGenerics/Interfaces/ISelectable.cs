using System;

namespace SmartFrame.Generic.Interfaces
{
    /// <summary>
    /// Kept only so older callers still compile; the whole selection contract is marked obsolete.
    /// </summary>
    [Obsolete]
    public delegate void SelectedEventHandler(object sender, System.EventArgs e);
    /// <summary>
    /// Indicates the object is selectable
    /// </summary>
    [Obsolete]
    public interface ISelectable
    {
        event SelectedEventHandler Selected;
        void OnSelected(System.EventArgs e);
    }
}
