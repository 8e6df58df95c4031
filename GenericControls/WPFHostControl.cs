using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SmartFrame.Generic;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Als Basisklasse für den Host dient eine Windows-Standard-Forms UserControl Klasse
    /// </summary>
    public class WPFHostControl : System.Windows.Forms.UserControl, IDisposable
    {
        #region private variables

        /// <summary>
        /// Ist das Control sichtbar?
        /// </summary>
        private bool visible;

        /// <summary>
        /// Speichert die X und Y Koordinaten des letzten Ortes, auf den der User
        /// das Control verschoben hat
        /// </summary>
        private System.Drawing.Point lastUserSetLocation;

        /// <summary>
        /// Speichert die X und Y Koordinaten des Ortes, an dem der User die linke Maustaste
        /// gedrückt hat
        /// </summary>
        private System.Drawing.Point locationMouseDown;

        /// <summary>
        /// sizeToStore
        /// </summary>
        protected System.Drawing.Size sizeToStore;

        /// <summary>
        ///  minimized
        /// </summary>
        private bool minimized;

        /// <summary>
        /// container
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #region delegate

        /// <summary>
        /// Ein Delegate der Methode UpdateHelpLines().
        /// </summary>
        /// <param name="show"></param>
        private delegate void UpdateHelpLinesInvoked(bool show);

        #endregion

        #region UserControls

        /// <summary>
        /// Bindung der WPF-Form um in der rechenroutinen für die Steuerelemente angesprochen zu werden.
        /// </summary>
        public ElementHost Host;

        /// <summary>
        /// Minimieren oder Maximieren_Button
        /// </summary>
        protected Button btnMinimize;

        /// <summary>
        /// lblHeader
        /// </summary>
        public Label lblHeader;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor. Erstellt das Host-Control und bindet das WPF-Control ein.
        /// </summary>
        /// <param name="owningForm"></param>
        /// <param name="child"></param>
        public WPFHostControl(Form owningForm, System.Windows.Controls.UserControl child)
        {
            // Designer setup must run first: every member used below, including Host, lblHeader
            // and btnMinimize, is created there.
            this.InitializeComponent();
            // Square button two pixels taller than the header label; with the designer label
            // height of 13 this gives 15 x 15.
            this.btnMinimize.Size = 
            new System.Drawing.Size(lblHeader.Size.Height + 2, lblHeader.Size.Height + 2);
            this.Minimized = false;
            this.canMinimize = true;
            // Writes both the backing field and base.Visible, so the panel starts hidden until a
            // caller shows it.
            this.Visible = false;
            this.MouseDown += this.Move_MouseDown;
            this.MouseMove += this.Move_MouseMove;
            this.Host.Child = child;
            this.PerformLayout();
            // The panel must be in the form's Controls before ParentForm is read below; without
            // this, ParentForm is null and the constructor throws.
            owningForm.Controls.Add(this);
            // Index 0 puts the panel on top of the form's other controls in the z-order.
            owningForm.Controls.SetChildIndex(this, 0);
            // Start position is the form's bottom-right client corner; SetLocation later clamps it
            // with the unten_mitte rule.
            this.lastUserSetLocation = new System.Drawing.Point(
                this.ParentForm.ClientRectangle.Right,
                this.ParentForm.ClientRectangle.Bottom);
            this.ParentForm.Resize += this.parentResized_EventHandler;
            if (child is ILayoutChanged)
            {
                (child as ILayoutChanged).LayoutChanged += this.Child_SizeChanged;
            }

            // A size change of the WPF child runs the same re-layout as a resize of the form.
            child.SizeChanged += this.parentResized_EventHandler;
            if (child is IWPFControlForHost)
            {
                (child as IWPFControlForHost).OnAttached(this);
            }

            // Subscribed last, so the layout passes above do not move the button before the
            // handlers are in place.
            this.SizeChanged += WPFHostControl_SizeChanged;
        }

        /// <summary>
        /// Sorgt dafür, dass der Minimieren"Button immer am Header-Rahmen ist.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WPFHostControl_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the button flush with the right edge, one pixel below the top; for a width of
            // 92 and a button 15 wide, X becomes 77.
            this.btnMinimize.Location = new Point(this.Width - this.btnMinimize.Width, 1);
            this.btnMinimize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.Invalidate();
        }

        #endregion

        #region properties

        /// <summary>
        /// Ist das Control sichtbar?
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }
            // The field shadows Control.Visible, so code holding the panel as a Control reads
            // base.Visible and never sees this field.
            set { base.Visible = this.visible = value; }
        }

        /// <summary>
        /// header
        /// </summary>
        public string Header
        {
            get { return this.lblHeader.Text; }
            set {
                this.lblHeader.Text = value;
                // The panel uses GrowAndShrink auto-sizing, so a longer caption can widen it right
                // away.
                this.PerformLayout();
            }
        }

        /// <summary>
        /// zeige die Hilfslinien an
        /// </summary>
        /// <param name="show"></param>
        internal void UpdateHelpLines(bool show)
        {
            if (this.InvokeRequired)
            {
                // Controls may only be changed on the UI thread, so calls from other threads are
                // queued with BeginInvoke and then return.
                this.BeginInvoke(new UpdateHelpLinesInvoked(this.UpdateHelpLines), new object[] { show });
                return;
            }

            base.Visible = show && this.visible;
        }
        #endregion

        #region methods

        /// <summary>
        /// Anpassung des Designs
        /// </summary>
        /// <param name="backColor"></param>
        /// <param name="foreColor"></param>
        /// <param name="font"></param>
        /// <param name="showGrid"></param>
        public virtual void UpdateStyle(Color backColor, Color foreColor, Font font, bool showGrid)
        {
            UpdateControl(this, backColor, foreColor, font);
            // The border style is set on every style update, not only at construction.
            this.BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// zeichnet den Hintergrund und den Rahmen des aktuellen Fensters
        /// </summary>
        /// <param name="control"></param>
        /// <param name="backColor"></param>
        /// <param name="foreColor"></param>
        /// <param name="font"></param>
        protected static void UpdateControl(Control control, Color backColor, Color foreColor, Font font)
        {
            control.BackColor = backColor;
            control.ForeColor = foreColor;
            control.Font = font;
        }

        /// <summary>
        /// Positioniert das aktuelle Fenster um.
        /// </summary>
        /// <param name="locationTemp"></param>
        /// <param name="isUser"></param>
        public void SetLocation(Point locationTemp, bool isUser = false)
        {
            // RectCalc.getLocation is given the requested rectangle, the parent client area and
            // the unten_mitte position; Parent must not be null here.
            this.Location = SmartFrame.Generic.RectCalc.getLocation(
                new Rectangle(locationTemp, this.ClientRectangle.Size),
                this.Parent.ClientRectangle,
                SmartFrame.Generic.RectCalc.RectPos.Bottom);
            // Only user moves are stored, so resize handlers return to the last spot the user
            // chose and never to a computed one.
            if (isUser == true)
            {
                this.lastUserSetLocation = this.Location;
            }
        }

        /// <summary>
        /// MouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Move_MouseDown(object sender, MouseEventArgs e)
        {
            this.locationMouseDown = e.Location;
        }

        /// <summary>
        /// MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Move_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The mouse-down point is control-relative and the panel moves with the cursor, so
                // the offset stays about the same. This delta is the drag step.
                int deltaX = e.Location.X - this.locationMouseDown.X;
                int deltaY = e.Location.Y - this.locationMouseDown.Y;

                // An unchanged pointer position causes no move and no Move event.
                if (deltaX == 0 && deltaY == 0)
                {
                    return;
                }

                this.SetLocation(new Point(this.Location.X + deltaX, this.Location.Y + deltaY), true);
            }
        }

        /// <summary>
        /// Änderung der Fenstergröße
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void parentResized_EventHandler(object sender, EventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }

            // Dropping to 80 x 16 lets GrowAndShrink auto-size fit the content again on
            // PerformLayout, which can also make the panel smaller.
            this.Size = new Size(80, 16);
            this.PerformLayout();
            // isUser is false, so the stored user location is kept even when it gets clamped.
            this.SetLocation(this.lastUserSetLocation);
            this.Invalidate();
        }

        /// <summary>
        /// defaultSize wird gesetzt
        /// </summary>
        public virtual void SetDefaultSize()
        {
            this.sizeToStore = this.Size;
        }

        /// <summary>
        /// MinSize
        /// </summary>
        public Size MinSize { get; set; }

        /// <summary>
        /// old Size
        /// </summary>
        /// <param name="size"></param>
        public void SetSize(Size size)
        {
            this.sizeToStore = size;
            this.Size = size;
        }

        /// <summary>
        /// kann das gesamte Steuerelement minimiert werden?
        /// </summary>
        public bool canMinimize { get; set; }

        /// <summary>
        /// ist das Control minimiert?
        /// </summary>
        public bool Minimized
        {
            get { return this.minimized; }
            set 
            {
                this.minimized = value;
                // Hiding the host leaves only the header, and auto-size shrinks the panel to it.
                this.Host.Visible = !this.minimized;
                this.PerformLayout();
                // The button glyph depends on the minimized state, so it has to be redrawn.
                this.btnMinimize.Invalidate();
            }
        }
        /// <summary>
        /// Änderung der Fenstergröße
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_SizeChanged(object sender, EventArgs e)
        {
            // Same shrink-then-fit step as on a parent resize, followed by a z-order refresh for
            // all panels on the form.
            this.Size = new Size(80, 16);
            this.PerformLayout();
            this.makeFront();
        }

        #endregion

        #region Events für das Steuerement


        /// <summary>
        /// für die Sicherstellung das das aktuelle Steurerelement immer im Vordergrund ist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostControl_Click(object sender, EventArgs e)
        {
            this.makeFront();
        }

        /// <summary>
        /// Zeichnen des Rahmens um das Steuerelement
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostControl_Paint(object sender, PaintEventArgs e)
        {
            // The border is inset by one pixel on each side, so it sits one pixel inside the
            // control's edge.
            Rectangle rect = new Rectangle(1, 1, this.Width-2, this.Height-2);
            System.Windows.Forms.ControlPaint.DrawBorder(e.Graphics, rect,
                this.ForeColor, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// für die Sicherstellung das das aktuelle Steurerelement immer im Vordergrund ist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostControl_Move(object sender, EventArgs e)
        {
            this.makeFront();
            this.Invalidate();
        }

        /// <summary>
        /// Sicherstellung das das aktuelle Steurerelement immer im Vordergrund ist
        /// </summary>
        private void makeFront()
        {
            // Each control on the form that implements IControlUpdateZOrder reorders itself; any
            // other control is skipped.
            foreach (object obj in this.ParentForm.Controls)
            {
                (obj as IControlUpdateZOrder)?.UpdateControlsZOrder(); //überprüfe ob obj vom typ her zu IControlUpdateZOrder gehört
            }
        }

        /// <summary>
        /// für die Schaltfläche Minimieren_Button um das ganze Steuerelement zu minimieren
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMinimize_Click(object sender, EventArgs e)
        {
            // A panel that cannot minimize uses the button to close: it is hidden, not disposed.
            if (this.canMinimize)
            {
                this.Minimized = !this.Minimized;
            }
            else
            {
                this.Visible = false;
            }
        }

        /// <summary>
        /// Zeichnen des Inhalts des Minimieren_Buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMinimize_Paint(object sender, PaintEventArgs e)
        {
            // Minimized shows a square in the middle third; expanded shows a horizontal bar;
            // without minimizing an X is drawn with a 4 px inset.
            Pen p = new Pen(this.ForeColor, 1f);
            if (this.canMinimize)
            {
                if (this.minimized)
                {
                    e.Graphics.DrawRectangle(
                        p,
                        this.btnMinimize.Size.Width / 3,
                        this.btnMinimize.Size.Height / 3,
                        this.btnMinimize.Size.Width / 3,
                        this.btnMinimize.Size.Height / 3);
                }
                else
                {
                    e.Graphics.DrawLine(
                        p,
                        this.btnMinimize.Size.Width / 3,
                        this.btnMinimize.Size.Height / 2,
                        this.btnMinimize.Size.Width * 2 / 3,
                        this.btnMinimize.Size.Height / 2);
                }
            }
            else
            {
                e.Graphics.DrawLine(p, 4, 4, this.btnMinimize.Size.Width - 4, this.btnMinimize.Size.Height - 4);
                e.Graphics.DrawLine(p, 4, this.btnMinimize.Size.Height - 4, this.btnMinimize.Size.Width - 4, 4);
            }
        }

        /// <summary>
        /// für Schaltfläche Minimieren_Button
        /// </summary>
        public void UpdateSize()
        {
            this.btnMinimize.Anchor = AnchorStyles.None;
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed before the host is released, so no event reaches a disposed
                // control.
                this.MouseDown -= this.Move_MouseDown;
                this.MouseMove -= this.Move_MouseMove;
                this.SizeChanged -= WPFHostControl_SizeChanged;
                // ParentForm is null once the panel has been taken off its form; in that case
                // there is no Resize handler to remove.
                if (this.ParentForm != null)
                {
                    this.ParentForm.Resize -= this.parentResized_EventHandler;
                }

                if(this.Host != null)
                {
                    if (this.Host.Child is ILayoutChanged)
                    {
                        (this.Host.Child as ILayoutChanged).LayoutChanged -= this.Child_SizeChanged;
                    }
                    if (this.Host.Child is System.Windows.Controls.UserControl)
                    {
                        (this.Host.Child as System.Windows.Controls.UserControl).SizeChanged -= this.parentResized_EventHandler;
                    }

                    // The child is told about detaching while it is still attached to Host.
                    if (this.Host.Child is IWPFControlForHost)
                    {
                        (this.Host.Child as IWPFControlForHost).OnDetached(this);
                    }

                    // Host.Child is cleared before Host is disposed; Host is then set to null, so
                    // a second Dispose skips this block.
                    this.Host.Child = null;
                    this.Host.Dispose();
                    this.Host = null;
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Die grafische Oberfläche des Controls wird hier angelegt
        /// Diese Methode wird automatisch erstellt.
        /// </summary>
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
            this.lblHeader.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(10, 3);
            this.lblHeader.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(59, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "Information";
            this.lblHeader.MouseDown += this.Move_MouseDown;
            this.lblHeader.MouseMove += this.Move_MouseMove;
            // 
            // btnMinimize
            // 
            this.btnMinimize.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnMinimize.FlatStyle = FlatStyle.Flat;
            this.btnMinimize.ImageAlign = ContentAlignment.TopLeft;
            this.btnMinimize.Location = new Point(76, 1);
            this.btnMinimize.Margin = new Padding(0);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Size = new Size(15, 15);
            this.btnMinimize.TabIndex = 4;
            this.btnMinimize.TextAlign = ContentAlignment.TopCenter;
            this.btnMinimize.UseVisualStyleBackColor = true;
            this.btnMinimize.Click += this.btnMinimize_Click;
            this.btnMinimize.Paint += this.btnMinimize_Paint;
            // 
            // WPFHostControl
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.Host);
            this.Name = "WPFHostControl";
            this.Size = new System.Drawing.Size(92, 25);
            this.Click += this.HostControl_Click;
            this.Paint += this.HostControl_Paint;
            this.Move += this.HostControl_Move;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
