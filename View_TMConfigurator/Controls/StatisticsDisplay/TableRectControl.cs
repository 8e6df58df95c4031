/*
 * Implements a floating panel inside a parent control. The user can drag it by lblMove, resize it
 * by lblResize, collapse it to its header with btnMinimize and hide it with btnClose. sizeToStore
 * keeps the full size, so collapsing and restoring never loses it. lastUserSetLocation keeps the
 * position the user chose. When the parent resizes, that position is clamped into the new client
 * area. The static attachments map records which parent's Resize event each panel is hooked to, so
 * it can be unhooked on a parent change or on Dispose. Location, size, visibility and collapse
 * state round-trip through ISerializable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using SmartFrame.App.Properties;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    [Serializable]
    public class TableRectControl : UserControl, ISerializable
    {
        /// <summary>
        /// While resizing by drag, both width and height must stay above this many pixels.
        /// </summary>
        private const int minResizeSize = 20;
        /// <summary>
        /// Mouse position at the start of a move or resize drag, in the coordinates of the label
        /// that was pressed.
        /// </summary>
        private System.Drawing.Point locationMouseDown;
        private Boolean show;
        /// <summary>
        /// The full, uncollapsed size. Minimized restores to it, and serialization stores it
        /// instead of the current Size.
        /// </summary>
        protected System.Drawing.Size sizeToStore;
        private static Dictionary<TableRectControl, Control> attachments = new Dictionary<TableRectControl, Control>();
        private Boolean minimized;
        /// <summary>
        /// Last position set by a drag or at construction. Clamping on parent resize starts from
        /// here rather than from Location, so a panel pushed in by a shrinking parent moves back
        /// when the parent grows again.
        /// </summary>
        private System.Drawing.Point lastUserSetLocation;

        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Label lblMove;
        protected System.Windows.Forms.Label lblResize;
        protected System.Windows.Forms.Button btnMinimize;
        protected System.Windows.Forms.Button btnClose;
        protected System.Windows.Forms.Label lblHeader;

        #region Konstruktor / KonstruktorHilfsmethoden

        /// <summary>
        /// Configures a new TableRectControl Instance.
        /// </summary>
        public TableRectControl()
        {
            InitializeComponent();
            // With the designer's 13-pixel header this gives 15x15.
            btnMinimize.Size = btnClose.Size = new Size(lblHeader.Size.Height + 2, lblHeader.Size.Height + 2); // Buttons as square
            this.Location = new Point(50, 50); // default position for most of the forms
            lastUserSetLocation = this.Location;
            sizeToStore = this.Size;
            Minimized = false;
        }

        public virtual void SetDefaultSize() {
            sizeToStore = this.Size; 
        }

        #endregion

        #region Change size and position
        /// <summary>
        /// Stores the size as the full size, then repositions the controls. The grip goes to the
        /// bottom-right corner. The close button sits 8 pixels from the right edge, and the
        /// minimize button 2 pixels left of it. For example, at width 332 with 15-pixel buttons,
        /// close is at X 309 and minimize at X 292.
        /// </summary>
        public void SetSize(Size size)
        {
            sizeToStore = size;
            this.Size = size;
            lblResize.Location = new Point(this.Width - lblResize.Width, this.Height - lblResize.Height);

            btnClose.Location = new Point(this.Width - btnClose.Width - 8, 3);
            btnMinimize.Location = new Point(this.Width - btnClose.Width - 10 - btnMinimize.Width, 3);
        }

        /// <summary>
        /// Same repositioning as SetSize, without changing the size.
        /// </summary>
        public void SetUICtrls()
        {
            lblResize.Location = new Point(this.Width - lblResize.Width, this.Height - lblResize.Height);
            btnClose.Location = new Point(this.Width - btnClose.Width - 8, 3);
            btnMinimize.Location = new Point(this.Width - btnClose.Width - 10 - btnMinimize.Width, 3);
        }

        #region lblMove
        private void lblMove_MouseEnter(object sender, System.EventArgs e)
        {
            var cursorConverter = new System.Windows.Forms.CursorConverter();
            this.Cursor = (Cursor)cursorConverter.ConvertFrom(Resources.hns);
        }

        private void lblMove_MouseDown(object sender, MouseEventArgs e)
        {
            locationMouseDown = e.Location;
        }

        /// <summary>
        /// Moves the panel by the mouse offset from the press point. The label moves with the
        /// panel, so the press point stays valid and is not updated. Each axis is clamped into the
        /// parent's client area. The upper limit is checked last, so it wins when the panel is
        /// larger than the parent.
        /// </summary>
        private void lblMove_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int diffX, diffY;
                Point locationTmp;
                diffX = e.Location.X - locationMouseDown.X;
                diffY = e.Location.Y - locationMouseDown.Y;
                locationTmp = new Point();
                locationTmp.X = this.Location.X + diffX;
                locationTmp.Y = this.Location.Y + diffY;
                if (locationTmp.X < this.Parent.ClientRectangle.X)
                    locationTmp.X = this.Parent.ClientRectangle.X;
                if (locationTmp.X > this.Parent.ClientRectangle.Size.Width - this.ClientRectangle.Size.Width)
                    locationTmp.X = this.Parent.ClientRectangle.Size.Width - this.ClientRectangle.Size.Width;
                if (locationTmp.Y < this.Parent.ClientRectangle.Y)
                    locationTmp.Y = this.Parent.ClientRectangle.Y;
                if (locationTmp.Y > this.Parent.ClientRectangle.Size.Height - this.ClientRectangle.Size.Height)
                    locationTmp.Y = this.Parent.ClientRectangle.Size.Height - this.ClientRectangle.Size.Height;

                // A press without motion leaves the remembered position unchanged.
                if (diffX != 0 || diffY != 0)
                {
                    this.Location = locationTmp;
                    lastUserSetLocation = locationTmp;
                }
            }
        }

        private void lblMove_MouseUp(object sender, MouseEventArgs e)
        {
            
        }

        private void lblMove_MouseLeave(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }
        #endregion
        #region lblResize
        private void lblResize_MouseDown(object sender, MouseEventArgs e)
        {
            locationMouseDown = e.Location;
        }

        private void lblResize_MouseEnter(object sender, System.EventArgs e)
        {
            var cursorConverter = new System.Windows.Forms.CursorConverter();
            this.Cursor = (Cursor)cursorConverter.ConvertFrom(Resources.size2_rl);
        }

        private void lblResize_MouseLeave(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Changes the size by the mouse offset since the last event. The grip is not moved until
        /// MouseUp, so the press point is reset after each event to measure increments. For
        /// example, going from (5,5) to (8,4) adds 3 to the width and takes 1 from the height.
        /// </summary>
        private void lblResize_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int diffX, diffY;
                Size sizeTmp;
                diffX = e.Location.X - locationMouseDown.X;
                diffY = e.Location.Y - locationMouseDown.Y;
                sizeTmp = new Size();
                sizeTmp.Width = this.Size.Width + diffX;
                sizeTmp.Height = this.Size.Height + diffY;
                if (diffX != 0 || diffY != 0)
                {
                    // A size of 20 or less on either axis is ignored, not clamped.
                    if (sizeTmp.Width > minResizeSize && sizeTmp.Height > minResizeSize)
                    {
                        this.Size = sizeTmp;
                        sizeToStore = sizeTmp;
                    }

                }
                locationMouseDown = e.Location;
            }
        }

        /// <summary>
        /// Puts the grip back in the new bottom-right corner once the drag ends.
        /// </summary>
        private void lblResize_MouseUp(object sender, MouseEventArgs e)
        {
            lblResize.Location = new System.Drawing.Point(this.Width - lblResize.Width, this.Height - lblResize.Height);
        }
        #endregion
        #region Properties
        public bool Show
        {
            get
            {
                return show;
            }
            set
            {
                show = value;
                this.Visible = show;
            }
        }

        public bool Minimized
        {
            get
            {
                return minimized;
            }
            // The collapsed height is the header's bottom plus 3; with the header at Y 5 and 13
            // pixels high, that gives 21. The width always comes from sizeToStore. Invalidating
            // the button redraws its symbol.
            set
            {
                minimized = value;
                if (minimized)
                    this.Size = new Size(sizeToStore.Width, lblHeader.Location.Y + lblHeader.Height + 3);
                else
                    this.Size = new Size(sizeToStore.Width, sizeToStore.Height);
                btnMinimize.Invalidate();
            }
        }


        #endregion


        #endregion

        #region Serialization
        /// <summary>
        /// Restores the state written by GetObjectData. Minimized is set after sizeToStore, so
        /// either height is built from the stored width. Only this constructor subscribes to
        /// ParentChanged, so only deserialized panels follow parent resizes. An exception while
        /// reading stops the restore at that point without propagating.
        /// </summary>
        public TableRectControl(SerializationInfo info, StreamingContext context)
        {
            try
            {
                InitializeComponent();
                this.Location = (Point)info.GetValue("Location", typeof(Point));
                lastUserSetLocation = this.Location;
                sizeToStore = (System.Drawing.Size)info.GetValue("Size", typeof(Size));
                show = info.GetBoolean("Show");
                Minimized = info.GetBoolean("Minimized");
                this.ParentChanged += new EventHandler(parentChanged_EventHandler);
            }
            catch (Exception)
            {
                ;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Resets Location to the user's position first, so a position forced by a smaller
            // parent is not what gets stored.
            this.Location = lastUserSetLocation;
            info.AddValue("Location", this.Location, this.Location.GetType());
            info.AddValue("Size", this.sizeToStore, this.sizeToStore.GetType());
            info.AddValue("Show", show);
            info.AddValue("Minimized", Minimized);
        }
        #endregion

        #region DesignUpdate
        public virtual void UpdateStyle(Color backColor, Color foreColor, Font font, Boolean showGrid)
        {
            UpdateControl(this, backColor, foreColor, font);
            lblResize.Location = new Point(this.Width - lblResize.Width, this.Height - lblResize.Height);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        /// <summary>
        /// Also resizes both buttons, because lblHeader is AutoSize and a new font can change its
        /// height.
        /// </summary>
        protected void UpdateControl(Control control, Color backColor, Color foreColor, Font font)
        {
            control.BackColor = backColor;
            control.ForeColor = foreColor;
            control.Font = font;
            btnMinimize.Size = btnClose.Size = new Size(lblHeader.Size.Height + 2, lblHeader.Size.Height + 2); // Buttons as square
        }
        #endregion


        private void StatisticsDisplayRectControl_Load(object sender, EventArgs e)
        {
            lblResize.Location = new Point(this.Width - lblResize.Width, this.Height - lblResize.Height);

        }

        /// <summary>
        /// Draws a one-pixel border in the text colour.
        /// </summary>
        private void StatisticsDisplayRectControl_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rect = new Rectangle(0, 0, this.Width-2, this.Height-2);
            ControlPaint.DrawBorder(e.Graphics, rect, this.ForeColor, ButtonBorderStyle.Solid);

        }

        /// <summary>
        /// Resizing or moving brings the panel above its siblings and repaints the border.
        /// </summary>
        private void StatisticsDisplayRectControl_Resize(object sender, EventArgs e)
        {
            this.BringToFront();
            this.Invalidate();
        }

        private void StatisticsDisplayRectControl_Move(object sender, EventArgs e)
        {
            this.BringToFront();
            this.Invalidate();
        }

        private delegate void UpdateHelpLinesInvoked(Boolean show);
        /// <summary>
        /// BeginInvoke posts the call to the UI thread without waiting for it.
        /// </summary>
        public void UpdateHelpLines(Boolean show)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(new UpdateHelpLinesInvoked(UpdateHelpLines), show);
            else
            {
                show = true;
                lblMove.Visible = show;
                lblResize.Visible = show;
            }
        }

        public void HideMoveAndResizeLabel()
        {
            lblMove.Visible = false;
            lblResize.Visible = false;
        }

        private void btnMinimize_Click(object sender, EventArgs e)
        {
            Minimized = !minimized;
        }

        /// <summary>
        /// Draws in the middle third of the button: a square while collapsed, otherwise a
        /// horizontal bar. At 15x15 this is a 5x5 square at (5,5), or a line from (5,7) to (10,7).
        /// </summary>
        private void btnMinimize_Paint(object sender, PaintEventArgs e)
        {
            Pen p = new Pen(this.ForeColor);
            if (minimized)
                e.Graphics.DrawRectangle(p, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 3, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 3);
            else
                e.Graphics.DrawLine(p, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 2, btnMinimize.Size.Width * 2 / 3, btnMinimize.Size.Height / 2);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Show = false;
        }

        /// <summary>
        /// Draws an X using btnMinimize's size, which every shown assignment sets equal to
        /// btnClose's.
        /// </summary>
        private void btnClose_Paint(object sender, PaintEventArgs e)
        {
            Pen p = new Pen(this.ForeColor);
            e.Graphics.DrawLine(p, btnMinimize.Size.Width / 3, btnMinimize.Size.Height / 3, btnMinimize.Size.Width * 2 / 3, btnMinimize.Size.Height * 2 / 3);
            e.Graphics.DrawLine(p, btnMinimize.Size.Width / 3, btnMinimize.Size.Height * 2 / 3, btnMinimize.Size.Width * 2 / 3, btnMinimize.Size.Height / 3);
        }

        private void TableRectControl_Click(object sender, EventArgs e)
        {
            this.BringToFront();
        }

        /// <summary>
        /// Clamps the remembered position into the resized parent, in the same order as the drag
        /// clamp.
        /// </summary>
        protected void parentResized_EventHandler(object sender, EventArgs e)
        {
            if (this.Parent == null)
                return;
            Point locationTmp = this.lastUserSetLocation;
            if (locationTmp.X < this.Parent.ClientRectangle.X)
                locationTmp.X = this.Parent.ClientRectangle.X;
            if (locationTmp.X > this.Parent.ClientRectangle.Size.Width - this.ClientRectangle.Size.Width)
                locationTmp.X = this.Parent.ClientRectangle.Size.Width - this.ClientRectangle.Size.Width;
            if (locationTmp.Y < this.Parent.ClientRectangle.Y)
                locationTmp.Y = this.Parent.ClientRectangle.Y;
            if (locationTmp.Y > this.Parent.ClientRectangle.Size.Height - this.ClientRectangle.Size.Height)
                locationTmp.Y = this.Parent.ClientRectangle.Size.Height - this.ClientRectangle.Size.Height;
            this.Location = locationTmp;
        }

        /// <summary>
        /// Unhooks Resize from the previous parent before hooking the new one, so only the current
        /// parent drives repositioning. A null parent drops the map entry.
        /// </summary>
        private void parentChanged_EventHandler(object sender, EventArgs e)
        {
            if (this.Parent == null)
            {
                attachments.Remove(this);
                return;
            }
            if (attachments.ContainsKey(this))
                attachments[this].Resize -= parentResized_EventHandler;
            attachments[this] = this.Parent;
            this.Parent.Resize += parentResized_EventHandler;
        }

        /// <summary>
        /// Unhooks the parent's Resize event and removes the map entry; otherwise both would keep
        /// holding a reference to this panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Parent != null)
                    this.Parent.Resize -= parentResized_EventHandler;
                this.Parent = null;
                attachments.Remove(this);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the header label, grip, move handle and both buttons, and sets the default size
        /// of 332x174.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMove = new System.Windows.Forms.Label();
            this.lblResize = new System.Windows.Forms.Label();
            this.lblHeader = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnMinimize = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMove
            // 
            this.lblMove.BackColor = System.Drawing.Color.IndianRed;
            this.lblMove.Location = new System.Drawing.Point(0, 0);
            this.lblMove.Name = "lblMove";
            this.lblMove.Size = new System.Drawing.Size(10, 10);
            this.lblMove.TabIndex = 1;
            this.lblMove.Text = "  ";
            this.lblMove.MouseLeave += new System.EventHandler(this.lblMove_MouseLeave);
            this.lblMove.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseMove);
            this.lblMove.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseDown);
            this.lblMove.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblMove_MouseUp);
            this.lblMove.MouseEnter += new System.EventHandler(this.lblMove_MouseEnter);
            // 
            // lblResize
            // 
            this.lblResize.BackColor = System.Drawing.Color.IndianRed;
            this.lblResize.Location = new System.Drawing.Point(16, 0);
            this.lblResize.Name = "lblResize";
            this.lblResize.Size = new System.Drawing.Size(10, 10);
            this.lblResize.TabIndex = 2;
            this.lblResize.Text = "  ";
            this.lblResize.MouseLeave += new System.EventHandler(this.lblResize_MouseLeave);
            this.lblResize.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblResize_MouseMove);
            this.lblResize.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblResize_MouseDown);
            this.lblResize.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lblResize_MouseUp);
            this.lblResize.MouseEnter += new System.EventHandler(this.lblResize_MouseEnter);
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(16, 5);
            this.lblHeader.Name = "lblLaneMeasline";
            this.lblHeader.Size = new System.Drawing.Size(58, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "L: 0  ML: 0";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnClose.Location = new System.Drawing.Point(313, 2);
            this.btnClose.Margin = new System.Windows.Forms.Padding(0);
            this.btnClose.Name = "btnMinimize";
            this.btnClose.Size = new System.Drawing.Size(15, 15);
            this.btnClose.TabIndex = 4;
            this.btnClose.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Paint += new System.Windows.Forms.PaintEventHandler(this.btnClose_Paint);
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMinimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMinimize.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnMinimize.Location = new System.Drawing.Point(296, 2);
            this.btnMinimize.Margin = new System.Windows.Forms.Padding(0);
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Size = new System.Drawing.Size(15, 15);
            this.btnMinimize.TabIndex = 5;
            this.btnMinimize.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnMinimize.UseVisualStyleBackColor = true;
            this.btnMinimize.Paint += new System.Windows.Forms.PaintEventHandler(this.btnMinimize_Paint);
            this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
            // 
            // TableRectControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.lblResize);
            this.Controls.Add(this.lblMove);
            this.Controls.Add(this.lblHeader);
            this.Name = "TableRectControl";
            this.Size = new System.Drawing.Size(332, 174);
            this.Load += new System.EventHandler(this.StatisticsDisplayRectControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.StatisticsDisplayRectControl_Paint);
            this.Click += new System.EventHandler(this.TableRectControl_Click);
            this.Resize += new System.EventHandler(this.StatisticsDisplayRectControl_Resize);
            this.Move += new System.EventHandler(this.StatisticsDisplayRectControl_Move);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
