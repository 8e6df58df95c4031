/*
 * Event data carrying a MappingWrapper together with a RelayMatrixFunc that handlers may replace.
 */
using System;

namespace SmartFrame.WPF.Controls
{
    public class MappingEventArgs : EventArgs
    {
        public MappingWrapper Wrapper { get; set; }
        
        // cmd to relay
        public RelayMatrixFunc Action { get; set; }

        public MappingEventArgs(MappingWrapper wrapper)
        {
            this.Wrapper = wrapper;
            // Starts as Idle until a handler assigns another value.
            this.Action = RelayMatrixFunc.Idle;
        }
    }

}
