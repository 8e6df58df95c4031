/*
 * Wraps a WPF UserControl in a WinForms ElementHost and puts the wrapper at the front of an owning
 * form. Form resizes and child size changes call UpdateLocation, which aligns the control inside
 * its parent's client area by its two alignment fields. Dispose removes these subscriptions, calls
 * OnDetached on an IHostAttachment child and releases the host. The control starts hidden.
 */
namespace SmartFrame.WPF.Controls {
    using SmartFrame.Basic;
    using SmartFrame.Generic;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using HorizontalAlignment = System.Windows.HorizontalAlignment;
    using VerticalAlignment = System.Windows.VerticalAlignment;

    /// <summary>
    /// Control being used as a host for WPF UserControl.
    /// </summary>
    public class HostControl : System.Windows.Forms.UserControl {

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="owningForm">Owning form.</param>
        /// <param name="child">WPF UserControl as a child of Host.</param>
        public HostControl(Form owningForm, System.Windows.Controls.UserControl child) {
            // InitializeComponent must run first because it creates Host. Adding the control to
            // the form must precede the Resize subscription, because ParentForm stays null until
            // the control has a parent.
            InitializeComponent();
            this.Visible = false;
            Host.Child = child;
            PerformLayout();
            owningForm.Controls.Add(this);
            // Index 0 puts the control at the front of the form's z-order.
            owningForm.Controls.SetChildIndex(this, 0);

            this.ParentForm.Resize += new System.EventHandler(this.parentResized_EventHandler);

            if (child is ILayoutChanged)
                (child as ILayoutChanged).LayoutChanged += Child_SizeChanged;
            child.SizeChanged += this.parentResized_EventHandler;
            if(child is IHostAttachment) {
                (child as IHostAttachment).OnAttached(this);
            }
            UpdateLocation();
        }

        /// <summary>
        /// Read only by UpdateLocation, so a change takes effect on its next call;
        /// VerticalAlignment defaults to Top, the enum's zero value.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment;
        bool visible;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// The getter returns the last value set here, not the base getter, which reports false
        /// while a parent is hidden.
        /// </summary>
        public new bool Visible { 
            get { return visible; }
            set { base.Visible = visible = value; } 
        }

        /// <summary>
        /// Default styling function.
        /// </summary>
        /// <param name="backColor">Background color.</param>
        /// <param name="foreColor">Text color.</param>
        /// <param name="font">Font.</param>
        /// <param name="showGrid">Ignored.</param>
        public virtual void UpdateStyle(System.Drawing.Color backColor, System.Drawing.Color foreColor, System.Drawing.Font font, bool showGrid) {
            UpdateControl(this, backColor, foreColor, font);
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Sets the colors and font.
        /// </summary>
        /// <param name="control">Modified control.</param>
        /// <param name="backColor">Background color.</param>
        /// <param name="foreColor">Text color.</param>
        /// <param name="font">Font.</param>
        protected static void UpdateControl(System.Windows.Forms.Control control, Color backColor, Color foreColor, Font font) {
            control.BackColor = backColor;
            control.ForeColor = foreColor;
            control.Font = font;
        }
        /// <summary>
        /// Only position defined by rectAlignment is used to set location.
        /// </summary>
        public void SetLocation(Point locationTemp) {
            Rectangle rectTemp = new Rectangle(locationTemp, this.ClientRectangle.Size);
            // Needs a non-null Parent; UpdateLocation checks this before calling.
            this.Location = RectCalc.getLocation(rectTemp, this.Parent.ClientRectangle,
                RectCalc.RectPos.Top|RectCalc.RectPos.Bottom);
        }

        void parentResized_EventHandler(object sender, EventArgs e) {
            UpdateLocation(); 
        }
        /// <summary>
        /// Center takes half the free space, Right or Bottom all of it, and Left, Top or Stretch
        /// zero. For example, 90 pixels wide in a 400-pixel parent with Center gives left = (400 -
        /// 90) / 2 = 155. A control wider than its parent gets a negative offset.
        /// </summary>
        public void UpdateLocation() {
            if(this.Parent == null)
                return;
            int left = 0, parentWidth = this.Parent.ClientRectangle.Width;
            int top = 0, parentHeight = this.Parent.ClientRectangle.Height;
            switch (HorizontalAlignment) {
                case HorizontalAlignment.Center:
                    left = (parentWidth - this.ClientRectangle.Width) / 2;
                    break;
                case HorizontalAlignment.Right:
                    left = parentWidth - this.ClientRectangle.Width;
                    break;
                case HorizontalAlignment.Left:
                case HorizontalAlignment.Stretch:
                    break;
            }
            switch (VerticalAlignment) {
                case VerticalAlignment.Center:
                    top = (parentHeight - this.ClientRectangle.Height) / 2;
                    break;
                case VerticalAlignment.Bottom:
                    top = parentHeight - this.ClientRectangle.Height;
                    break;
                case VerticalAlignment.Top:
                case VerticalAlignment.Stretch:
                    break;
            }
            SetLocation(new Point(left, top));
            this.Invalidate();
        }

        /// <summary>
        /// SetDefaultSize records the current Size without changing it; SetSize records and applies
        /// the new one.
        /// </summary>
        protected Size sizeToStore;
        /// <summary>
        /// Enforces the default size of Host.
        /// </summary>
        public virtual void SetDefaultSize() {
            sizeToStore = this.Size;
        }

        public Size MinSize { get; set; }
        /// <summary>
        /// Enforces the set size of the Host.
        /// </summary>
        /// <param name="size">New size to be enforced.</param>
        public void SetSize(Size size) {
            sizeToStore = size;
            this.Size = size;
        }

        private void Child_SizeChanged(object sender, EventArgs e) {
            // Shrinks to a small fixed size, then PerformLayout lets AutoSize with GrowAndShrink
            // refit the control to the child.
            this.Size = new Size(80, 16);
            PerformLayout();
        }

        private void HostControl_Paint(object sender, PaintEventArgs e) {
            // Inset by one pixel so the painted frame sits inside the control's edge.
            Rectangle rec = new Rectangle(1, 1, this.Width - 2, this.Height - 2);
            ControlPaint.DrawBorder(e.Graphics, rec, this.ForeColor, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Host is set to null after disposal, so a second call skips the detaching block.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Detach events
                if (this.ParentForm != null) {
                    this.ParentForm.Resize -= new System.EventHandler(this.parentResized_EventHandler);
                }
                if (Host != null) {
                    if (Host.Child is ILayoutChanged)
                        (Host.Child as ILayoutChanged).LayoutChanged -= Child_SizeChanged;
                    if ((Host.Child as System.Windows.Controls.UserControl) != null)
                        (Host.Child as System.Windows.Controls.UserControl).SizeChanged -= this.parentResized_EventHandler;
                    if (Host.Child is IHostAttachment) {
                        (Host.Child as IHostAttachment).OnDetached(this);
                    }
                    Host.Child = null;
                    Host.Dispose();
                    Host = null;
                }

                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Element host for WPF UserControl
        /// </summary>
        public ElementHost Host;

        /// <summary>
        /// Makes Host an auto-sizing ElementHost and this control size itself to its content,
        /// growing and shrinking, with no automatic scaling.
        /// </summary>
        private void InitializeComponent() {
            this.Host = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // Host
            this.Host.AutoSize = true;
            this.Host.Location = new System.Drawing.Point(3, 3);
            this.Host.Name = "Host";
            this.Host.Size = new System.Drawing.Size(1, 1);
            this.Host.TabIndex = 5;
            this.Host.Text = "Host";
            this.Host.Child = null;
            // WPFHostControl
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.Host);
            this.Name = "WPFHostControl";
            this.Size = new System.Drawing.Size(90, 13);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HostControl_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
