/*
 * Carries a hover notification's source matrix, cell and kind of action; all three are set once in
 * the constructor, because the setters are private.
 */
using System;

namespace SmartFrame.WPF.Controls
{
    public class HoverParameter
    {
        public RelayMatrix SourceMatrix { get; private set; }
        public RelayMatrixCell SourceCell { get; private set; }
        public enum HoverAction { Started, Ended, Cell };
        public HoverAction Action { get; private set; }

        public HoverParameter(RelayMatrix matrix, RelayMatrixCell cell, HoverAction action)
        {
            this.SourceMatrix = matrix;
            this.SourceCell = cell;
            this.Action = action;
        }
    }
}
