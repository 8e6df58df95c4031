/*
 * Group box that shrinks to its caption height and grows back. It draws its own plus or minus box
 * in the top right corner and toggles when the mouse is released inside that box. The full height
 * is saved on collapsing and restored on expanding.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Controls
{
    /// <summary>
    /// Group box that folds to its caption; the box at its top right folds and unfolds it.
    /// </summary>
    public class CollapsibleGroupBox : GroupBox
    {
        public delegate void CollapseBoxClickedEventHandler(object sender);

        public event CollapseBoxClickedEventHandler CollapseBoxClickedEvent;

        private const int BoxSize = 11;
        /// <summary>
        /// Height before the last collapse; it stays 0 until the first collapse.
        /// </summary>
        private int fullHeight;
        private bool isCollapsed;

        public bool IsCollapseButtonVisible { get; set; }

        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (isCollapsed == value)
                {
                    return;
                }
                isCollapsed = value;
                if (isCollapsed)
                {
                    fullHeight = Height;
                    // Collapsed height is the caption font height plus 4, so a font height of 13
                    // gives 17 pixels; Height was saved just above so that expanding can restore
                    // it.
                    Height = Font.Height + 4;
                }
                else
                {
                    Height = fullHeight;
                }
                Invalidate();
            }
        }

        private Rectangle CollapseBox
        {
            // An 11-pixel square placed 4 pixels in from the right edge and 1 pixel down; at Width
            // 200 it spans x 185 to 196.
            get { return new Rectangle(Width - BoxSize - 4, 1, BoxSize, BoxSize); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!IsCollapseButtonVisible)
            {
                return;
            }
            Rectangle box = CollapseBox;
            e.Graphics.FillRectangle(SystemBrushes.Control, box);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, box);
            int middle = box.Top + BoxSize / 2;
            e.Graphics.DrawLine(SystemPens.ControlText, box.Left + 2, middle, box.Right - 2, middle);
            // A vertical stroke turns the minus into a plus while the box is collapsed.
            if (isCollapsed)
            {
                int center = box.Left + BoxSize / 2;
                e.Graphics.DrawLine(SystemPens.ControlText, center, box.Top + 2, center, box.Bottom - 2);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsCollapseButtonVisible && CollapseBox.Contains(e.Location))
            {
                IsCollapsed = !IsCollapsed;
                // Raised after the state flips, so handlers read the new IsCollapsed.
                CollapseBoxClickedEvent?.Invoke(this);
            }
        }
    }
}
