/*
 * Keeps a child WPF window stuck to the edges of a parent that is either a WPF Window or a
 * WinForms Form. The constructor subscribes to both windows' size and location events and computes
 * the first docking flags from their screen rectangles. When the child moves or resizes, the flags
 * are worked out again; when the parent moves or resizes, the child is shifted so its docked edges
 * stay aligned. LastParentPos holds the parent rectangle from the previous event so that parent
 * displacement can be measured. Closing a WPF child calls Deinit, which unhooks everything, and
 * DockingChanged reports each change of the flags.
 */
using System;

namespace SmartFrame.Generic
{
    public class WindowDocker
    {
        /// <summary>
        /// UpdateDocking sets Left and Right exclusively, and likewise Top and Bottom, so at most
        /// one horizontal and one vertical flag are set at once.
        /// </summary>
        [Flags]
        private enum Flags
        {
            None = 0,
            Top = 1,
            Left = 2,
            Right = 4,
            Bottom = 8,
        }
        private object parent;
        private object child;

        /// <summary>
        /// The parent rectangle seen at the previous handled event; AdjustParentMovement subtracts
        /// it from the current one to get the parent's displacement.
        /// </summary>
        private System.Drawing.Rectangle LastParentPos;
        private string _module;
        /// <summary>
        /// Reentrancy guard: MoveChild inside OnLocationChanged raises the child's LocationChanged
        /// again while the handlers are still attached.
        /// </summary>
        private bool InsideOnLocationChanged;
        private Flags _docking = Flags.None;

        /// <summary>
        /// Returns null when the child is not a WPF Window, and also after Deinit has cleared it.
        /// </summary>
        public System.Windows.Window DebugChild
        {
            get
            {
                if (!(child is System.Windows.Window))
                {
                    return null;
                }
                return (System.Windows.Window)child;
            }
        }
        /// <summary>
        /// Lazily set to the runtime type name, so a subclass gets its own name; used as the key
        /// for DebugHelper.IsEnabled.
        /// </summary>
        protected string module
        {
            get
            {
                if (_module == null)
                {
                    _module = this.GetType().Name;
                }
                return _module;
            }
        }
        
        /// <summary>
        /// Edges whose screen coordinates differ by strictly less than this count as aligned; for
        /// example, a child left of 115 against a parent left of 100 differs by 15, which is under
        /// 20, so they count as near.
        /// </summary>
        private double _dockRange = 20;

        /// <summary>
        /// Only Window and Form parents get event hooks; for any other type getParentScreenPos
        /// returns an empty rectangle.
        /// </summary>
        public WindowDocker(object p, System.Windows.Window c)
        {
            parent = p;
            child = c;
            HookParentEvents();
            HookChildEvents();

            var childPos = getChildScreenPos();
            var parentPos = getParentScreenPos();
            Docking = UpdateDocking(childPos, parentPos);
            LastParentPos = parentPos;
        }

        /// <summary>
        /// Unhooking has to come before each field is cleared, because the unhook methods test the
        /// field's type. A second call does nothing, since both fields are then null.
        /// </summary>
        public void Deinit()
        {
            UnhookParentEvents();
            parent = null;
            UnhookChildEvents();
            child = null;
        }

        public double DockRange
        {
            get
            {
                return _dockRange;
            }
            set
            {
                _dockRange = value;
            }
        }

        public event WindowDockerChangedEventHandler DockingChanged;

        /// <summary>
        /// The event arguments carry the four edge flags read from the current Docking value.
        /// </summary>
        private void NotifyDockingChanged()
        {
            if (DockingChanged != null)
                DockingChanged(this, new WindowDockerChangedEventArgs(IsTop, IsLeft, IsBottom, IsRight));
        }

        private void HookParentEvents()
        {
            if (parent is System.Windows.Window)
            {
                ((System.Windows.Window) parent).SizeChanged += OnParentSizeChanged;
                ((System.Windows.Window) parent).LocationChanged += OnParentLocationChanged;
                return;
            }
            // A Form's Resize is a plain EventHandler, so it goes through a wrapper, while Move
            // can share the parent location handler directly.
            if (parent is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form) parent).Resize += OnParentResizeChanged;
                ((System.Windows.Forms.Form) parent).Move += OnParentLocationChanged;
            }
        }

        private void UnhookParentEvents()
        {
            if (parent is System.Windows.Window)
            {
                ((System.Windows.Window) parent).SizeChanged -= OnParentSizeChanged;
                ((System.Windows.Window) parent).LocationChanged -= OnParentLocationChanged;
                return;
            }
            if (parent is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form) parent).Resize -= OnParentResizeChanged;
                ((System.Windows.Forms.Form) parent).Move -= OnParentLocationChanged;
            }
        }

        private void HookChildEvents()
        {
            if (child is System.Windows.Window)
            {
                var window = (System.Windows.Window)child;
                window.SizeChanged += OnSizeChanged;
                window.LocationChanged += OnLocationChanged;
                // Only a WPF child is watched for closing; a Form child keeps its hooks until
                // Deinit is called.
                window.Closing += OnChildClosing;
                return;
            }
            if (child is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form) child).Resize += OnResizeChanged;
                ((System.Windows.Forms.Form) child).Move += OnLocationChanged;
            }
        }

        private void UnhookChildEvents()
        {
            if (child is System.Windows.Window)
            {
                var window = (System.Windows.Window)child;
                window.SizeChanged -= OnSizeChanged;
                window.LocationChanged -= OnLocationChanged;
                window.Closing -= OnChildClosing;
                return;
            }
            if (child is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form)child).Resize -= OnResizeChanged;
                ((System.Windows.Forms.Form)child).Move -= OnLocationChanged;
            }
        }

        private void OnChildClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Deinit();
        }

        private void OnParentResizeChanged(object sender, EventArgs e)
        {
            // Null is passed as the event arguments because the size handler never reads them.
            OnParentSizeChanged(sender, null);
        }

        private void OnParentSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var parentPos = getParentScreenPos();
            var childPos = getChildScreenPos();

            Dump("Parent size changed", parentPos, childPos);

            // When the parent is minimized the child is not moved and LastParentPos is not
            // updated, so after a restore the displacement is measured from the last position the
            // parent had before it was minimized.
            if (IsMinimized(parent))
            {
                return;
            }

            int leftToMove = 0;
            int topToMove = 0;
            // GetMovement first aligns the docked edges; only if they are already aligned does the
            // parent's displacement decide the move. For example, a parent widened from right 500
            // to 600 with the child docked right gives leftToMove 100.
            GetMovement(parentPos, childPos, ref leftToMove, ref topToMove);

            if (leftToMove == 0 && topToMove == 0)
            {
                AdjustParentMovement(parentPos, LastParentPos, childPos,
                                     ref leftToMove, ref topToMove);
            }
            if (leftToMove != 0 || topToMove != 0)
            {
                // The child's handlers are detached during this programmatic move so that it does
                // not recompute the docking flags as if the user had dragged the window.
                UnhookChildEvents();
                MoveChild(leftToMove, topToMove);
                HookChildEvents();
            }

            LastParentPos = parentPos;
        }

        private void OnParentLocationChanged(object sender, EventArgs e)
        {
            var parentPos = getParentScreenPos();
            // The child rectangle is read only for the debug dump, and only when the module is
            // enabled.
            if (DebugHelper.IsEnabled(module))
            {
                var childPos = getChildScreenPos();
                Dump("Parent location changed", parentPos, childPos);
            }
            if (IsMinimized(parent))
            {
                return;
            }
            // Only a docked child follows the parent's moves; an undocked child stays where it is.
            if (Docking != Flags.None)
            {
                parentPos = getParentScreenPos();
                var childPos = getChildScreenPos();

                int leftToMove = 0;
                int topToMove = 0;
                GetMovement(parentPos, childPos, ref leftToMove, ref topToMove);
                // The result here can overwrite GetMovement's value on each axis. For example, a
                // parent moving from X 100 to 130 with the child left-docked at 100 gives 30
                // either way.
                AdjustParentMovement(parentPos, LastParentPos, childPos,
                                     ref leftToMove, ref topToMove);
                if (leftToMove != 0 || topToMove != 0)
                {
                    UnhookChildEvents();
                    MoveChild(leftToMove, topToMove);
                    HookChildEvents();
                }
            }
            LastParentPos = parentPos;
        }

        private void OnResizeChanged(object sender, EventArgs e)
        {
            OnSizeChanged(sender, null);
        }

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var childPos = getChildScreenPos();
            var parentPos = getParentScreenPos();

            Dump("Child size changed", parentPos, childPos);

            Docking = UpdateDocking(childPos, parentPos);
            LastParentPos = parentPos;
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            var childPos = getChildScreenPos();
            var parentPos = getParentScreenPos();

            Dump("Child location changed", parentPos, childPos);

            if (InsideOnLocationChanged)
                return;

            InsideOnLocationChanged = true;
            
            var oldDocking = Docking;
            Docking = UpdateDocking(childPos, parentPos);

            // Only a child that was undocked before this move snaps into place. For example, with
            // a child left of 112, a parent left of 100 and a range of 20, the child becomes
            // Left-docked and moves by -12.
            if (oldDocking == Flags.None)
            {
                int leftToMove = 0;
                int topToMove = 0;
                GetMovement(parentPos, childPos, ref leftToMove, ref topToMove);
                if (leftToMove != 0 || topToMove != 0)
                {
                    // No unhooking is done here; the nested LocationChanged this move raises
                    // returns early at the InsideOnLocationChanged guard.
                    MoveChild(leftToMove, topToMove);
                }
            }

            LastParentPos = parentPos;

            InsideOnLocationChanged = false;
        }

        /// <summary>
        /// Because opposite flags are exclusive, each axis adds at most one edge difference, and
        /// that difference is what aligns the child's docked edge with the parent's.
        /// </summary>
        private void GetMovement(System.Drawing.Rectangle parentPos, System.Drawing.Rectangle childPos,
                                 ref int leftToMove, ref int topToMove)
        {
            if (IsLeft && parentPos.Left != childPos.Left)
            {
                leftToMove += parentPos.Left - childPos.Left;
            }
            if (IsRight && parentPos.Right != childPos.Right)
            {
                leftToMove += parentPos.Right - childPos.Right;
            }
            if (IsTop && parentPos.Top != childPos.Top)
            {
                topToMove += parentPos.Top - childPos.Top;
            }
            if (IsBottom && parentPos.Bottom != childPos.Bottom)
            {
                topToMove += parentPos.Bottom - childPos.Bottom;
            }
        }

        /// <summary>
        /// x1 and x2 are the child's offsets from the old and new parent origins, so their
        /// difference is the parent's displacement. If the child then lies wholly past the parent's
        /// right or bottom edge, that axis is overwritten to pull the child back onto that edge.
        /// </summary>
        private void AdjustParentMovement(System.Drawing.Rectangle parentPos, System.Drawing.Rectangle parentPosLast, System.Drawing.Rectangle childPos, ref int leftToMove, ref int topToMove)
        {
            var x1 = childPos.X - parentPosLast.X;
            var x2 = childPos.X - parentPos.X;
            if (x1 != x2)
            {
                leftToMove = x1 - x2;
            }

            var y1 = childPos.Y - parentPosLast.Y;
            var y2 = childPos.Y - parentPos.Y;
            if (y1 != y2)
            {
                topToMove = y1 - y2;
            }

            // For example, a parent right of 400 and a child left of 450 give leftToMove -50.
            if (parentPos.Right < childPos.Left)
            {
                leftToMove = parentPos.Right - childPos.Left;
            }
            if (parentPos.Bottom < childPos.Top)
            {
                topToMove = parentPos.Bottom - childPos.Top;
            }
        }

        /// <summary>
        /// c is the child rectangle and p the parent. Left is tested before Right and Top before
        /// Bottom, so when both edges are near, only Left or Top is set.
        /// </summary>
        private Flags UpdateDocking(System.Drawing.Rectangle c, System.Drawing.Rectangle p)
        {
            Flags result = Flags.None;
            if (DockLeft(c, p))
            {
                result |= Flags.Left;
            }
            else
            if (DockRight(c, p))
            {
                result |= Flags.Right;
            }

            if (DockTop(c, p))
            {
                result |= Flags.Top;
            }
            else
            if (DockBottom(c, p))
            {
                result |= Flags.Bottom;
            }

            return result;
        }

        private bool DockLeft(System.Drawing.Rectangle c, System.Drawing.Rectangle p)
        {
            // An edge docks when the matching edges are within DockRange and the child's
            // perpendicular span has an endpoint inside the parent's span.
            return IsNear(c.Left, p.Left) && IsOverlap(c.Top, c.Bottom, p.Top, p.Bottom);
        }
        private bool DockRight(System.Drawing.Rectangle c, System.Drawing.Rectangle p)
        {
            return IsNear(c.Right, p.Right) && IsOverlap(c.Top, c.Bottom, p.Top, p.Bottom);
        }

        private bool DockTop(System.Drawing.Rectangle c, System.Drawing.Rectangle p)
        {
            return IsNear(c.Top, p.Top) && IsOverlap(c.Left, c.Right, p.Left, p.Right);
        }
        private bool DockBottom(System.Drawing.Rectangle c, System.Drawing.Rectangle p)
        {
            return IsNear(c.Bottom, p.Bottom) && IsOverlap(c.Left, c.Right, p.Left, p.Right);
        }

        private bool IsNear(int a, int b)
        {
            return Math.Abs(a - b) < DockRange;
        }
        private bool IsBetween(int a, int b1, int b2)
        {
            return a >= b1 && a <= b2;
        }
        private bool IsOverlap(int a1, int a2, int b1, int b2)
        {
            // The range b1 to b2 is put in ascending order first, so IsBetween can test it with
            // two comparisons.
            if (b1 > b2)
            {
                var tmp = b1; b1 = b2; b2 = tmp;
            }
            return IsBetween(a1, b1, b2) || IsBetween(a2, b1, b2);
        }

        private bool IsMinimized(object obj)
        {
            if (obj is System.Windows.Window)
                return ((System.Windows.Window)obj).WindowState == System.Windows.WindowState.Minimized;

            if (obj is System.Windows.Forms.Form)
                return ((System.Windows.Forms.Form)obj).WindowState == System.Windows.Forms.FormWindowState.Minimized;

            return false;
        }

        private void MoveChild(double diffLeft, double diffTop)
        {
            WindowUtil.MoveWindowOrForm(child, diffLeft, diffTop);
        }

        /// <summary>
        /// The setter raises DockingChanged only when the value actually changes.
        /// </summary>
        private Flags Docking
        {
            get { return _docking; }
            set
            {
                if (_docking != value)
                {
                    _docking = value;
                    NotifyDockingChanged();
                }
            }
        }

        private bool IsTop { get { return IsSet(Flags.Top, Docking); } }
        private bool IsLeft { get { return IsSet(Flags.Left, Docking); } }
        private bool IsBottom { get { return IsSet(Flags.Bottom, Docking); } }
        private bool IsRight { get { return IsSet(Flags.Right, Docking); } }

        private bool IsSet(Flags val, Flags flags)
        {
            // This is true only when every bit of val is present in flags.
            return val == (val & flags);
        }

        private System.Drawing.Rectangle getChildScreenPos()
        {
            return WindowUtil.GetScreenRect(child);
        }
        
        /// <summary>
        /// For WPF, both corners of the client area come from PointToScreen, so origin and size
        /// are in the same screen units. For Forms, only the client area is measured.
        /// </summary>
        private System.Drawing.Rectangle getParentScreenPos()
        {
            if (parent is System.Windows.Window)
            {
                var window = (System.Windows.Window)parent;
                var p = window.PointToScreen(new System.Windows.Point(0, 0));
                // The client size comes from the window's first visual child, falling back to
                // ActualWidth and ActualHeight when the window has no visual child yet.
                var root = System.Windows.Media.VisualTreeHelper.GetChildrenCount(window) > 0
                    ? System.Windows.Media.VisualTreeHelper.GetChild(window, 0) as System.Windows.UIElement
                    : null;
                var clientSize = root != null
                    ? root.RenderSize
                    : new System.Windows.Size(window.ActualWidth, window.ActualHeight);
                var pEnd = window.PointToScreen(new System.Windows.Point(clientSize.Width, clientSize.Height));
                // The screen coordinates are doubles, so they are rounded to the nearest integer
                // pixel.
                return new System.Drawing.Rectangle(
                    (int)Math.Round(p.X),
                    (int)Math.Round(p.Y),
                    (int)Math.Round(pEnd.X - p.X),
                    (int)Math.Round(pEnd.Y - p.Y));
            }
            if (parent is System.Windows.Forms.Form)
            {
                var form = (System.Windows.Forms.Form)parent;
                var p1 = form.PointToScreen(new System.Drawing.Point(0, 0));
                var clientSize = form.ClientSize;
                var p2 = form.PointToScreen(new System.Drawing.Point(clientSize.Width, clientSize.Height));
                return new System.Drawing.Rectangle(
                    p1.X,
                    p1.Y,
                    p2.X - p1.X,
                    p2.Y - p1.Y);
            }
            // Any other parent type, including null, yields an empty rectangle.
            return default(System.Drawing.Rectangle);
        }

        private void Dump(string msg, System.Drawing.Rectangle p, System.Drawing.Rectangle c)
        {
        }
    }
}
