using System;
using System.Windows.Forms;

namespace SmartFrame.Forms.Docking
{
    /// <summary>
    /// Where a dock content is shown: Document is a child window inside the main window, Float a
    /// window of its own that the main window owns, Unknown not shown yet.
    /// </summary>
    public enum DockState
    {
        Unknown,
        Float,
        Document,
        // Names the CSV export uses; the main window takes no auto-hide side.
        DockLeftAutoHide,
        DockRightAutoHide,
        // Names the target view uses: not placed yet, and dockable but not placed.
        Unloaded,
        Dockable,
    }

    /// <summary>
    /// The pane that holds a floating content.
    /// </summary>
    public class DockPane
    {
        public DockPane(Form floatWindow)
        {
            FloatWindow = floatWindow;
        }

        public Form FloatWindow { get; private set; }
    }

    /// <summary>
    /// Form that can be shown inside the main window or float beside it.
    /// </summary>
    public class DockContent : Form
    {
        private DockState dockState = DockState.Unknown;

        public DockPane FloatPane { get; private set; }

        public event EventHandler DockStateChanged;

        public DockState DockState
        {
            get { return dockState; }
            set
            {
                if (dockState == value)
                {
                    return;
                }
                dockState = value;
                FloatPane = null;
                if (value == DockState.Document)
                {
                    MdiParent = DockHost;
                }
                else if (value == DockState.Float)
                {
                    if (MdiParent != null)
                    {
                        MdiParent = null;
                    }
                    Owner = DockHost;
                    FloatPane = new DockPane(this);
                }
                OnDockStateChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The main window that docked contents live in.
        /// </summary>
        public static Form DockHost { get; set; }

        protected virtual void OnDockStateChanged(EventArgs e)
        {
            DockStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The main window shows no tabs: the menu of a content's tab is its own context menu.
        /// </summary>
        public ContextMenuStrip TabPageContextMenuStrip => ContextMenuStrip;

        /// <summary>
        /// A close by the user only hides the content.
        /// </summary>
        public bool HideOnClose { get; set; }

        /// <summary>
        /// Close button of the tab; the main window shows no tabs, so there is none to show.
        /// </summary>
        public bool CloseButton { get; set; } = true;

        public bool CloseButtonVisible { get; set; } = true;

        /// <summary>
        /// With no tabs, a content is the active one while it is on screen.
        /// </summary>
        public bool IsActivateTab => Visible;

        public bool IsHidden
        {
            get { return !Visible; }
            set { Visible = !value; }
        }

        /// <summary>
        /// Brings the content to the front, first showing it if show is set.
        /// </summary>
        public void Activate(bool show)
        {
            if (show)
            {
                Show();
            }
            BringToFront();
            Activate();
        }

        /// <summary>
        /// Under Mono the MDI client disposes a closed document when it hears Closed, and Close
        /// disposes it again; there a document is disposed once, by Close or with the main window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (MdiParent == null || Type.GetType("Mono.Runtime") == null)
            {
                base.OnClosed(e);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (HideOnClose && e.CloseReason == CloseReason.UserClosing && !e.Cancel)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
