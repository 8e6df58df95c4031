/*
 * Static helpers that test whether the cursor is over a visual. They read the cursor position
 * through SystemInterops instead of WPF mouse events, then convert it into the target's
 * coordinates. Any exception during a test makes it report false, for example PointFromScreen on a
 * visual without a presentation source.
 */
using SmartFrame.Basic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    public abstract class MouseUtils
    {
        public static Point GetMousePosition(Visual relativeTo = null)
        {
            SystemInterops.Win32Point w32Mouse = new SystemInterops.Win32Point();
            SystemInterops.GetCursorPos(ref w32Mouse);
            Point mousePos = new Point(w32Mouse.X, w32Mouse.Y);
            // With no relativeTo, the screen point comes back unconverted.
            return relativeTo?.PointFromScreen(mousePos) ?? mousePos;
        }

        public static bool IsMouseOver(UIElement target)
        {
            if (target == null) return false;
            try
            {
                // Bounds are the element's own rendered size at the origin, whereas the Visual
                // overload uses the bounds of all descendants, which can reach past the element.
                var bounds = new Rect(target.RenderSize);
                Point mousePos = GetMousePosition(target);
                return bounds.Contains(mousePos);
            }
            catch
            {
            }
            return false;
        }

        public static bool IsMouseOver(Visual target)
        {
            if (target == null) return false;
            try
            {
                var bounds = VisualTreeHelper.GetDescendantBounds(target);
                Point mousePos = GetMousePosition(target);
                return bounds.Contains(mousePos);
            }
            catch
            {
            }
            return false;
        }

        public static bool IsMouseOverScrollbar(Visual target)
        {
            try
            {
                Point mousePos = GetMousePosition(target);
                var result = VisualTreeHelper.HitTest(target, mousePos);
                if (result == null) return false;
                // Climbs from the hit element toward the root. Visual and Visual3D nodes go
                // through the visual tree, other nodes through the logical tree, because
                // VisualTreeHelper.GetParent accepts only visuals.
                DependencyObject visual = (DependencyObject)result.VisualHit;
                while (visual != null)
                {
                    if (visual is ScrollBar) return true;
                    visual = (visual is Visual || visual is System.Windows.Media.Media3D.Visual3D)
                        ? VisualTreeHelper.GetParent(visual)
                        : LogicalTreeHelper.GetParent(visual);
                }
            }
            catch
            {
            }
            return false;
        }

    }
}
