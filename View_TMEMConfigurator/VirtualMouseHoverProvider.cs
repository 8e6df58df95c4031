using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.Generic;
using System.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// This control simulates a MouseHover event for a task that would miss regular mouse move/up events.
    /// </summary>
    class VirtualMouseHoverProvider
    {
        /// <summary>
        /// Starts off-screen so the first move inside the view is always farther than 5 pixels and
        /// arms the tracking.
        /// </summary>
        private Point HoverPoint = new System.Drawing.Point(-10, -10);
        public event EventHandler MouseHover;
        public VirtualMouseHoverProvider(System.Windows.Forms.Control Master)
        {
            _master = Master;
            events = new Queue<MouseEvent>();
            activeMouse = false;

            _clock = new System.Windows.Forms.Timer();
            _clock.Tick += new EventHandler(clock_Tick);
            // 700 ms matches the rest time needed in checkMouse, so a resting mouse is still
            // sampled when no move events arrive.
            _clock.Interval = 700;

            _master.MouseMove += new MouseEventHandler(Master_MouseMove);
            _master.MouseLeave += new EventHandler(Master_MouseLeave);
            // Losing capture ends the hover the same way leaving the view does.
            _master.MouseCaptureChanged += new EventHandler(Master_MouseLeave);

            _clock.Start();
        }
        public void Dispose()
        {
            if (_clock != null)
            {
                _clock.Stop();
                // Handlers are removed with new delegates; this works because delegate equality
                // compares target and method.
                _clock.Tick -= new EventHandler(clock_Tick);
                _clock.Dispose();
                _clock = null;
            }
            if (_master != null)
            {
                _master.MouseMove -= new MouseEventHandler(Master_MouseMove);
                _master.MouseLeave -= new EventHandler(Master_MouseLeave);
                _master.MouseCaptureChanged -= new EventHandler(Master_MouseLeave);
            }
            leaveHover();
            _master = null;
        }
        //self explaining
        private void clock_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer feeds the current cursor position so a hover is found even when the
                // mouse is still and raises no events.
                if (activeMouse)
                    checkMouse(_master.PointToClient(System.Windows.Forms.Control.MousePosition));
            }
            catch { }
        }
        //the real hand stop moving our mouse, so stop also the virtual mouse
        private void Master_MouseLeave(object sender, EventArgs e)
        {
            leaveHover();
        }
        //ends the virtual mouse
        private void leaveHover()
        {
            activeMouse = false;
            events.Clear();
            // Resetting the hover point means the next move of more than 5 pixels starts a new
            // tracking run.
            HoverPoint = new System.Drawing.Point(-10, -10);
        }
        //standard move event
        private void Master_MouseMove(object sender, MouseEventArgs e)
        {
            checkMouse(new System.Drawing.Point(e.X, e.Y));
        }
        //raise the MouseHover event
        private void OnHover()
        {
            if (MouseHover != null)
                MouseHover(_master, new EventArgs());
        }
        /// <summary>
        /// A MouseEvent to be observed
        /// </summary>
        class MouseEvent
        {
            public int at { get; private set; }
            public Point p { get; private set; }

            public MouseEvent(int tick, Point pos)
            {
                at = tick;
                p = pos;
            }
        }
        /// <summary>
        /// main routine. checks whether the mouse has rested during the last 700ms and raises the MouseHover event then.
        /// </summary>
        /// <param name="p">the mouse position in client coordinates</param>
        private void checkMouse(Point p)
        {
            //not in the view
            if (p.X < 0 || p.Y < 0 || p.X > _master.Width || p.Y > _master.Height)
            {
                if (activeMouse)
                    Master_MouseLeave(null, null);
                return;
            }

            // Environment.TickCount wraps about every 24.9 days; the subtraction below still gives
            // the right elapsed time across one wrap.
            int now = Environment.TickCount;
            if (activeMouse)
            {
                // Records at or before the last position more than 5 pixels away are dropped, so
                // the queue head is the start of the current rest.
                int alt = int.MinValue;
                //search the most recent moment with a different mouse position
                foreach (MouseEvent mEvent in events)
                {
                    if (Math.Abs(p.X - mEvent.p.X) > 5 ||
                        Math.Abs(p.Y - mEvent.p.Y) > 5)
                        alt = mEvent.at;
                }
                //delete all records that are before that position
                while (events.Count > 0 && events.Peek().at <= alt)
                    events.Dequeue();

                //if there are now records left or the most recene record is to young
                //add the new element to the queue
                if (events.Count == 0 || now - events.Peek().at < 700)
                    events.Enqueue(new MouseEvent(now, p));
                else
                {
                    // Tracking is cleared before the event is raised, and HoverPoint is set after,
                    // so the same rest spot does not re-arm until the mouse moves more than 5
                    // pixels.
                    leaveHover();
                    OnHover();
                    HoverPoint = p;
                }
            }
            else
            {
                //if the mouse has been copied an away from the last postion
                //a new record is inserted and the holding of the mouse starts
                if (Math.Abs(p.X - HoverPoint.X) > 5 ||
                    Math.Abs(p.Y - HoverPoint.Y) > 5)
                {
                    events.Enqueue(new MouseEvent(now, p));
                    activeMouse = true;
                }
            }
        }

        private System.Collections.Generic.Queue<MouseEvent> events;
        private bool activeMouse;
        private Control _master;
        private System.Windows.Forms.Timer _clock;
    }
}
