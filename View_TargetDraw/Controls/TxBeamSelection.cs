/*
 * Selects Tx beams: negative values combine all Tx by AND or OR, and non-negative values pick one.
 */
#region Legacy Code wrt. physical sensor

namespace SmartFrame.Modules.View.TargetDraw.Controls
{
    public enum TxBeamSelection
    {
        AllTxAND = -2,
        AllTxOR = -1,
        Tx0Only = 0,
        Tx1Only = 1
    }
}

#endregion
