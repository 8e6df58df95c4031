/*
 * Declares a contract pairing a settable message count with an SFDataItem input method.
 */
using SmartFrame.Basic;


namespace SmartFrame.Modules.View.CANDataGrid
{
    interface IdentCounter
    {
        int NrMessages { get; set; }

        void AddItem(SFDataItem srcData);
    }
}
