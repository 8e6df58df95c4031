using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SmartFrame.Generic;
using SmartFrame.WPF;
using SmartFrame.WPF.Controls;
using Point = System.Drawing.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public class WPFHostControl : UserControl
    {
        /// <summary>
        /// Hides Control.Visible; this field holds the value last set, even while the base control
        /// is not shown.
        /// </summary>
        private bool visible; // The actual visibility of this object, used to hide/show the object when we are dealing with examples.
        private Point lastUserSetLocation;

        /// <summary>
        /// This one keeps track of where the mouse was last pressed down, to enable moving the control by using left mouse button.
        /// </summary>
        private Point locationMouseDown = new Point();
        /// <summary>
        /// The actual size we want to use.
        /// </summary>
        protected Size sizeToStore;

        /// <summary>
        /// Init a new instanace of this class.
        /// </summary>
        /// <param name="parent">Owner of this class.</param>
        public WPFHostControl(MDXTMEMControl parent, System.Windows.Controls.UserControl child)
        {
            InitializeComponent();
            Minimized = false;
            canMinimize = true;
            Visible = false;
            //for moving the control:
            MouseDown += Move_MouseDown;
            MouseMove += Move_MouseMove;

            // The child must be attached before layout, so that autosize measures the WPF content.
            Host.Child = child;
            PerformLayout();

            //for positioning in main form client area
            parent.owningForm.Controls.Add(this);
            // Index 0 puts this control at the top of the z-order and first in layout order.
            parent.owningForm.Controls.SetChildIndex(this, 0);//for child's layout when resized.

            // Starting at the bottom-right corner, SetLocation pulls the control back inside the
            // client area.
            lastUserSetLocation = new Point(ParentForm.ClientRectangle.Right, ParentForm.ClientRectangle.Bottom);
            ParentForm.Resize += parentResized_EventHandler;
            // Each subscription made here is removed in Dispose; keep both lists matching.
            if (child is ILayoutChanged)
                (child as ILayoutChanged).LayoutChanged += Child_SizeChanged;
            child.SizeChanged += parentResized_EventHandler;

            // Fire an event to let the subscriber or inherited class to send the corresponding data to process
            var iWpfControlForHost = child as IWPFControlForHost;
            if (iWpfControlForHost != null)
                iWpfControlForHost.OnAttached(this);

            SizeChanged += WPFHostControl_SizeChanged;
        }

        private void WPFHostControl_SizeChanged(object sender, EventArgs e)
        {
            btnMinimize.Location = new Point(Width - btnMinimize.Width, 1);
            // The button stays at the right edge; the width check in UpdateSize clears this anchor
            // so autosize can work.
            btnMinimize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Invalidate();
        }

        #region Visible, UpdateHelpLines

        public new bool Visible
        {
            get { return visible; }
            set { base.Visible = visible = value; }
        }

        public string Header
        {
            get { return lblHeader.Text; }
            set { lblHeader.Text = value; PerformLayout(); }
        }

        internal void UpdateHelpLines(bool show)
        {
            if (this.InvokeRequired == true)
            {
                // Re-invoked on the UI thread; BeginInvoke returns at once and does not wait.
                this.BeginInvoke(new UpdateHelpLinesInvoked(UpdateHelpLines), show);
                return;
            }

            base.Visible = show && visible;
        }

        #endregion

        #region UpdateStyle

        /// <summary>
        /// Update the style of this control.
        /// </summary>
        public virtual void UpdateStyle(Color backColor, Color foreColor, Font font, bool showGrid)
        {
            UpdateControl(this, backColor, foreColor, font);

            BorderStyle = BorderStyle.FixedSingle;
        }

        protected static void UpdateControl(Control control, Color backColor, Color foreColor, Font font)
        {
            control.BackColor = backColor;
            control.ForeColor = foreColor;
            control.Font = font;
        }
        #endregion

        #region setLocation
        /// <summary>
        /// Set the location of this control and adjust it to be inside the parent.
        /// </summary>
        /// <param name="locationTemp">The topleft point to use.</param>
        /// <param name="isUser">True if the user have moved this thing (That will also storet the position as a user-preferedd position.)</param>
        public void SetLocation(Point locationTemp, bool isUser = false)
        {
            // The parent must be set, or this line throws; RectCalc fits the rectangle into the
            // parent's client area.
            this.Location = RectCalc.getLocation(new Rectangle(locationTemp, this.ClientRectangle.Size), this.Parent.ClientRectangle, RectCalc.RectPos.Right);
            if (isUser)
                this.lastUserSetLocation = this.Location;
        }
        #endregion


        #region Mouse movements

        private void Move_MouseDown(object sender, MouseEventArgs e)
        {
            // Client coordinates, used as the grab point; the control moves so this point stays
            // under the cursor.
            locationMouseDown = e.Location;
        }

        private void Move_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int diffX = e.Location.X - locationMouseDown.X;
                int diffY = e.Location.Y - locationMouseDown.Y;
                //this haven't moved:
                if (diffX == 0 && diffY == 0)
                    return;
                SetLocation(new Point(this.Location.X + diffX, this.Location.Y + diffY), true);
            }
        }
        #endregion

        /// <summary>
        /// Handle a resize of our parent with this method.
        /// </summary>
        protected void parentResized_EventHandler(object sender, EventArgs e)
        {
            //if the parent is null, it has either been discarded, or it havent been created yet.
            if (Parent == null)
                return;
            // Shrink to a minimum; with AutoSize and GrowAndShrink the control then grows back to
            // fit its content.
            Size = new Size(80, 16);
            PerformLayout();
            //Set the location to fit the user-defined location.
            SetLocation(this.lastUserSetLocation, false);
            Invalidate();
        }

        public virtual void SetDefaultSize()
        {
            this.sizeToStore = this.Size;
        }

        public Size MinSize { get; set; }

        public void SetSize(Size size)
        {
            this.sizeToStore = size;
            this.Size = size;
        }

        public bool canMinimize { get; set; }
        bool minimized;
        public bool Minimized
        {
            get { return minimized; }
            set
            {
                minimized = value;
                // Hiding the host lets autosize shrink the control to the header row.
                Host.Visible = !minimized;
                PerformLayout();
                //button invalidate
                btnMinimize.Invalidate();
            }
        }

        private void Child_SizeChanged(object sender, EventArgs e)
        {
            // Same shrink-then-regrow step as a parent resize, so a changed child is measured
            // again.
            Size = new Size(80, 16);  
            PerformLayout();
            makeFront();
        }
        #region paint the box
        private void HostControl_Click(object sender, EventArgs e)
        {
            makeFront();
        }
        private void HostControl_Paint(object sender, PaintEventArgs e)
        {
            Rectangle tempRect = new Rectangle(1, 1, Width - 2, Height - 2);
            ControlPaint.DrawBorder(e.Graphics, tempRect, ForeColor, ButtonBorderStyle.Solid);
        }

        private void HostControl_Move(object sender, EventArgs e)
        {
            makeFront();
            Invalidate();
        }

        private void makeFront()
        {
            // ParentForm must not be null here; the call throws if the control is not on a form.
            foreach (Control control in ParentForm.Controls)
                if (control is MDXTMEMControl)
                    (control as MDXTMEMControl).UpdateControlsZOrder();
        }
        #endregion

        /// <summary>
        /// Click on the button will minimize or show our inner content.
        /// </summary>
        private void btnMinimize_Click(object sender, EventArgs e)
        {
            if (canMinimize)
            {
                // Frames that cannot minimize use this button to close instead.
                Minimized = !Minimized;
            }
            else
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Drawing the + or - in our minimizes-? button.
        /// </summary>
        private void btnMinimize_Paint(object sender, PaintEventArgs e)
        {
            // The pen is created on every paint.
            Pen pen = new Pen(ForeColor, 1f);
            if (canMinimize)
            {
                if (minimized)
                    e.Graphics.DrawRectangle(pen, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 3, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 3);
                else
                    e.Graphics.DrawLine(pen, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 2, 2 * btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 2);
            }
            else
            {
                // Draws an X 4px inside each edge, for close-only frames.
                e.Graphics.DrawLine(pen, 4, 4, btnMinimize.Size.Width - 4, btnMinimize.Size.Height - 4);
                e.Graphics.DrawLine(pen, 4, btnMinimize.Size.Height - 4, btnMinimize.Size.Width - 4, 4);
            }
        }

        internal void UpdateSize()
        {
            btnMinimize.Anchor = AnchorStyles.None;  //hack to let the control be able to autosize
            Invalidate();
        }

        #region Disposing

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MouseDown -= Move_MouseDown;
                MouseMove -= Move_MouseMove;
                SizeChanged -= WPFHostControl_SizeChanged;

                if (ParentForm != null)
                    ParentForm.Resize -= parentResized_EventHandler;

                // Fire an event to let the subscriber or inherited class know that the control will be detached
                if (Host != null)
                {
                    if (Host.Child is ILayoutChanged)
                        (Host.Child as ILayoutChanged).LayoutChanged -= Child_SizeChanged;

                    var uc = Host.Child as System.Windows.Controls.UserControl;
                    if (uc != null)
                        uc.SizeChanged -= parentResized_EventHandler;

                    var iWpfControlForHost = Host.Child as IWPFControlForHost;
                    if (iWpfControlForHost != null)
                        iWpfControlForHost.OnDetached(this);

                    // Detach the child before disposing the host; OnDetached gets the call while
                    // it is still attached.
                    Host.Child = null;
                    Host.Dispose();
                    Host = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        //The following code deals with the design of it all, and is not meant to be manipulated by the user.
        #region Variables

        private delegate void UpdateHelpLinesInvoked(bool show);
        private IContainer components;
        public ElementHost Host;
        protected System.Windows.Forms.Button btnMinimize;
        public Label lblHeader;

        #endregion

        private void InitializeComponent()
        {
            this.Host = new ElementHost();
            this.lblHeader = new Label();
            this.btnMinimize = new Button();
            this.SuspendLayout();
            // 
            // Host
            // 
            this.Host.AutoSize = true;
            this.Host.Location = new System.Drawing.Point(3, 21);
            this.Host.Name = "Host";
            this.Host.Size = new System.Drawing.Size(1, 1);
            this.Host.TabIndex = 5;
            this.Host.Text = "Host";
            this.Host.Child = null;
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(10, 3);
            this.lblHeader.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(59, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "Information";
            this.lblHeader.MouseMove += this.Move_MouseMove;
            this.lblHeader.MouseDown += this.Move_MouseDown;
            // 
            // btnMinimize
            // 
            this.btnMinimize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMinimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMinimize.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnMinimize.Location = new System.Drawing.Point(76, 1);
            this.btnMinimize.Margin = new System.Windows.Forms.Padding(0);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Size = new System.Drawing.Size(15, 15);
            this.btnMinimize.TabIndex = 4;
            this.btnMinimize.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnMinimize.UseVisualStyleBackColor = true;
            this.btnMinimize.Paint += this.btnMinimize_Paint;
            this.btnMinimize.Click += this.btnMinimize_Click;
            // 
            // WPFHostControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.Host);
            this.Name = "WPFHostControl";
            this.Size = new System.Drawing.Size(92, 25);
            this.Paint += this.HostControl_Paint;
            this.Click += this.HostControl_Click;
            this.Move += this.HostControl_Move;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

}
