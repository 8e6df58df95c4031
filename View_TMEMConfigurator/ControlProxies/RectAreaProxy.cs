/*
 * Keeps an axis-aligned rectangle in world coordinates that the user draws and edits with the
 * mouse over the TMEM control, and renders it as an eight-handle closed polygon plus a textured
 * plane. A Ctrl+left click on empty space creates a small rectangle, moves the cursor away from
 * the click and starts a drag; while movingHotSpot holds a handle, HandleMouseMove feeds world
 * positions to UpdatePosition. Boundaries is the shared state: UpdatePosition rewrites it, and
 * UpdateControls and UpdatePlane derive the handle and plane screen positions from it. Reset sets
 * movingHotSpot to -1 and hides both drawables.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.Generic;
//
using SW = System.Windows;
using GCP = SmartFrame.Generic.ControlProxies;
//
namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
	#region Interfaces, Enums, Delegate declarations

	#endregion
  #region Classes

  /// <summary>
  /// separates the selection logic from the view, for the sizeable PolygonCtrl (8 handles)
  /// </summary>
  internal class RectAreaProxy : BaseProxy
  {
  #region Classes

  /// <summary>
  /// Request kind carried by Data; the shown code sends only Set, when hotspot 0 is Ctrl+clicked.
  /// </summary>
  public enum Action
  {
    Set,
    Reset,
    Idle
  }

  /// <summary>
  /// Mouse event arguments extended with an Action, so a request reaches RequestExecute in the same
  /// shape as a mouse event.
  /// </summary>
  public class Data : MouseEventArgs
  {
    public Action action { get; set; }

    /// <summary>
    /// Copies button, clicks, position and delta from the given event; action keeps the enum
    /// default, which is Set.
    /// </summary>
    public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta) { }

    /// <summary>
    /// Builds a request with no button, zero clicks, zero coordinates and zero wheel delta, so only
    /// the action carries meaning.
    /// </summary>
    public Data(Action a) : base(MouseButtons.None, 0, 0, 0, 0)
    {
      action = a;
    }
  }
  
  #endregion
    
  #region Member variables

  /// <summary>
  /// Eight control points that UpdateControls places clockwise from the top-left corner; protected
  /// so the subclass can hit-test them.
  /// </summary>
  protected GCP.Polygon PolygonCtrl = new GCP.Polygon();

	private GCP.DrawableProxy DrawPolygon;
	/// <summary>
	/// Textured plane that fills the rectangle; its screen position and size come from UpdatePlane.
	/// </summary>
	private GCP.ImageControl SelectPlane;
	private GCP.DrawableProxy DrawPlane;
	#endregion

	#region Properties

	/// <summary>
	/// Selected rectangle in world coordinates; the handlers convert screen points with
	/// ScreenToWorld before storing them here.
	/// </summary>
	public SW.Rect Boundaries { get; set; }
	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Starts inactive and hidden, with a white bitmap resource as the plane material when none is
	/// given. The polygon is closed and gets eight normal-state points whose positions
	/// UpdateControls sets later.
	/// </summary>
	public RectAreaProxy(MDXTMEMControl master, System.Drawing.Bitmap material = null) : base(master)
	{
		//
		Active = false;
		Visible = false;
		Selected = false;
		//
		SelectPlane = new GCP.ImageControl(material ?? Generic.Properties.Resources.WhiteMaterial_a128);
		//
		DrawPolygon = new GCP.DrawableProxy(PolygonCtrl);
		//
		PolygonCtrl.Closed = true;
		for (int i = 0; i < 8; ++i)
		{
			PolygonCtrl.Add(new GCP.ControlPoint() { state = GCP.ControlPoint.States.Normal });
		}
		//
		DrawPlane = new GCP.DrawableProxy(SelectPlane);
	}
	#endregion

	#region Implementation

	/// <summary>
	/// When true the rectangle lives for one drag only: creation offsets the cursor by 2 pixels
	/// instead of 20, and the mouse-up that ends a drag resets and hides it.
	/// </summary>
	public bool ImmediateMode { get; set; }

	/// <summary>
	/// Adds or removes both drawables from the render list and, if DirectX is already initialised,
	/// creates or releases their device resources; the control is then invalidated so the change is
	/// repainted.
	/// </summary>
	public void Show(bool On)
	{
		Visible = On;
		if (On)
		{
			if (DX3DInitialized)
			{
				DrawPolygon.initDX3D(TMEMControl);
				DrawPlane.initDX3D(TMEMControl);
			}
			drawables.Add(DrawPolygon);
			drawables.Add(DrawPlane);

    }
    else
    {
      if (DX3DInitialized)
      {
        DrawPolygon.deInitDX3D(TMEMControl);
        DrawPlane.deInitDX3D(TMEMControl);
      }
      drawables.Remove(DrawPolygon);
      drawables.Remove(DrawPlane);

		}

		TMEMControl.Invalidate();
	}

	/// <summary>
	/// Ends any drag by setting movingHotSpot to -1, then hides the rectangle.
	/// </summary>
	public void Reset()
	{
		movingHotSpot = -1;
		Show(false);
	}

  #region EventHandler

  public override bool HandleKeyDown(KeyEventArgs e)
  {
    // Escape cancels only a visible rectangle and consumes the key; otherwise the base class
    // decides.
    if ((Keys.Escape == e.KeyCode) && Visible)
    {
      Reset();
      return true;
    }
    return base.HandleKeyDown(e);
  }

  public override bool HandleMouseUp(MouseEventArgs e)
    {
      // Only a drag in progress ends here; the event still goes on to the base class either way.
      if (ImmediateMode && GCP.ControlPoint.NoHit != movingHotSpot)
      {
        Reset();
      }

      return base.HandleMouseUp(e);
    }

    public override bool HandleMouseMove(MouseEventArgs e)
    {
      {
        // der default geht weiter!
        if ((GCP.ControlPoint.NoHit == movingHotSpot) || !Visible)
        {
          return base.HandleMouseMove(e);
        }

        // wir sind im drag modus, also auswertung des moves
        return UpdatePosition(movingHotSpot, TMEMControl.ScreenToWorld(new SW.Point(e.X, e.Y)));
      }
    }

    public override bool HandleMouseDown(MouseEventArgs e)
    {
      {
        // der default weiss von nix!
        if ((GCP.ControlPoint.NoHit != movingHotSpot) || !hasExecutor)
        {
          return base.HandleMouseDown(e);
        }

        SW.Point p = new SW.Point(e.X, e.Y);
        // Reached only when nothing is being dragged and an executor exists; a hidden rectangle
        // cannot be hit, so hit is -1 and only the creation path remains.
        Int32 hit =  Visible ? PolygonCtrl.getHit(p, TMEMControl) : -1;
        // kein hotspot gefunden, also neues Polygon anlegen
        if (0 > hit)
        {
          // nur wenn linke taste und ctrl gedrückt
          if ((e.Button == MouseButtons.Left) && Keyboard.IsKeyDown(Keys.ControlKey))
          {
            if (!Visible)
            {
              orgPosition = TMEMControl.ScreenToWorld(p);
              // Example with ImmediateMode off: a click at (100,100) moves the cursor to (120,120)
              // and Boundaries spans the world images of both points, so the rectangle starts with
              // a nonzero size.
              Int32 off = ImmediateMode ? 2 : 20; // use immediate mode without handle buttons
              SW.Point p2 = new SW.Point(e.X + off, e.Y + off);
              SetCursorPos(p2);
              Boundaries = new SW.Rect(orgPosition, TMEMControl.ScreenToWorld(p2));
              // handle in arechten ecke fixieren
              movingHotSpot = 1;
              // A drag with key 1 is already active, so the next mouse move resizes the new
              // rectangle through UpdatePosition.
              Show(true);
            }
            else
            {
              // A Ctrl+left click away from the handles of a visible rectangle discards it.
              Reset();
            }
            return true;
          }
        }
        else
        {
          Boolean control;
          SW.Point pc = PolygonCtrl.getHotSpot(hit, out control, TMEMControl);
          // Ctrl+click on hotspot 0 sends Action.Set instead of dragging; any other hit that
          // getHotSpot marks as control starts a drag with that key, and unmarked hits fall
          // through to the base class.
          if (control)
          {
            // handles arbeiten auf dem bounding PolygonCtrl
            // nur wenn ctrl gedrückt, extra behandlung für topleft, 
            if ((0 == hit) && Keyboard.IsKeyDown(Keys.ControlKey))
            {
              // action set
              RequestExecute(new RectAreaProxy.Data(Action.Set));
              return true;
            }
            // normalen hotspot dragging mode
            movingHotSpot = hit;
            // For hotspot 0, orgPosition keeps the world offset from the hotspot to the click,
            // which key 0 in UpdatePosition subtracts so the rectangle does not jump under the
            // cursor.
            if (0 != hit)
            {
              // Other hotspots snap: the cursor jumps onto the hotspot, so no offset is needed.
              orgPosition = new SW.Point(0.0, 0.0);
              SetCursorPos(pc);
            }
            else
            {
              // ist das bounding, dann wollen wir nicht zum eigentlichen Punkt hinspringen, 
              // weil das rechteck hinter dem cursor zurückfällt. deswegen weiterspeichern
              orgPosition = (SW.Point)(TMEMControl.ScreenToWorld(p) - TMEMControl.ScreenToWorld(pc));
            }
            return true;
          }
        }
        return base.HandleMouseDown(e);
      }
    }
    #endregion

    protected override void UpdateControls()
    {
			// Handle positions are refreshed only once the control has TISF settings.
			if (TMEMControl?.Settings?.TISF == null)
				return;

			// Even indices are corners and odd indices are the 0.5-weighted points between
			// neighbouring corners, going clockwise from TopLeft, all converted to screen
			// coordinates.
			for (int i = 0; i < 8; i++)
      {
        GCP.ControlPoint cp = PolygonCtrl.getStartPoint(i);
        switch (i)
        {
          case 0:
            cp.point = TMEMControl.WorldToScreen(Boundaries.TopLeft);
            break;
          case 1:
            cp.point = TMEMControl.WorldToScreen(VectorCalc.getWeightPoint(Boundaries.TopLeft, Boundaries.TopRight, 0.5));
            break;
          case 2:
            cp.point = TMEMControl.WorldToScreen(Boundaries.TopRight);
            break;
          case 3:
            cp.point = TMEMControl.WorldToScreen(VectorCalc.getWeightPoint(Boundaries.BottomRight, Boundaries.TopRight, 0.5));
            break;
          case 4:
            cp.point = TMEMControl.WorldToScreen(Boundaries.BottomRight);
            break;
          case 5:
            cp.point = TMEMControl.WorldToScreen(VectorCalc.getWeightPoint(Boundaries.BottomRight, Boundaries.BottomLeft, 0.5));
            break;
          case 6:
            cp.point = TMEMControl.WorldToScreen(Boundaries.BottomLeft);
            break;
          case 7:
            cp.point = TMEMControl.WorldToScreen(VectorCalc.getWeightPoint(Boundaries.BottomLeft, Boundaries.TopLeft, 0.5));
            break;
        }
      }

      UpdatePlane();
      // Flags the polygon so it picks up the new points.
      PolygonCtrl.isDirty = true;
    }

    /// <summary>
    /// Places the plane at the unit-space image of BottomRight and sizes it by the difference to
    /// TopLeft, truncating after adding 0.9: a difference of 10.2 gives 11, one of 10.05 gives 10.
    /// </summary>
    private void UpdatePlane()
    {
      var bl = TMEMControl.ToUnit.Transform(TMEMControl.WorldToScreen(Boundaries.BottomRight));
      var tr = TMEMControl.ToUnit.Transform(TMEMControl.WorldToScreen(Boundaries.TopLeft));
      SelectPlane.Position = PointCalc.getDrawingPoint(bl);
      SelectPlane.Size = new System.Drawing.Size((Int32)(tr.X - bl.X + 0.9), (Int32)(tr.Y - bl.Y + 0.9));
      SelectPlane.isDirty = true;
    }

    /// <summary>
    /// Applies a drag of handle key to world point p. Key 0 moves the rectangle without resizing;
    /// odd keys are corners and keys 2, 4, 6 and 8 are edges, each keeping the opposite corner or
    /// edge fixed. When p crosses that fixed side, movingHotSpot switches to the mirrored handle so
    /// later moves keep the same anchor, and Min/Abs keep the size non-negative. Always returns
    /// true, so the move is consumed.
    /// </summary>
    private Boolean UpdatePosition(Int32 key, System.Windows.Point p)
    {
      // update new position, don't move too far
      switch (key)
      {
        // Places the center at p minus orgPosition; the size is unchanged.
        case 0:
          // drag whole polygon
          Boundaries = new SW.Rect(
            new SW.Point(p.X - orgPosition.X - Boundaries.Width / 2, p.Y - orgPosition.Y - Boundaries.Height / 2),
            Boundaries.Size);

          break;
        // Right and Bottom stay fixed.
        case 1: // x
          if (Boundaries.Right >= p.X)
          {
            if (Boundaries.Bottom < p.Y)
            {
              // y down
              movingHotSpot = 7;
            }
          }
          else
          {
            // x rights
            movingHotSpot = (Boundaries.Bottom < p.Y) ? 5 : 3;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Right), Math.Min(p.Y, Boundaries.Bottom)), new SW.Size(Math.Abs(p.X - Boundaries.Right), Math.Abs(p.Y - Boundaries.Bottom)));
          break;
        // Left, Width and Bottom stay fixed and only Y follows p. Example: Top 0, Bottom 10, p.Y
        // 15 gives key 6 and a rectangle from Y 10 with height 5, and key 6 then keeps that Top of
        // 10 fixed.
        case 2:
          // down
          if (Boundaries.Bottom < p.Y)
          {
            movingHotSpot = 6;
          }
          Boundaries = new SW.Rect(new SW.Point(Boundaries.Left, Math.Min(p.Y, Boundaries.Bottom)), new SW.Size(Boundaries.Width, Math.Abs(p.Y - Boundaries.Bottom)));
          break;
        // Left and Bottom stay fixed.
        case 3:
          // x
          if (Boundaries.Left <= p.X)
          {
            // x rights
            if (Boundaries.Bottom < p.Y)
            {
              // x right, y down
              movingHotSpot = 5;
            }
          }
          else
          {
            // x lefts
            movingHotSpot = (Boundaries.Bottom >= p.Y) ? 1 : 7;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Left), Math.Min(p.Y, Boundaries.Bottom)), new SW.Size(Math.Abs(p.X - Boundaries.Left), Math.Abs(p.Y - Boundaries.Bottom)));
          break;
        // Left, Top and Height stay fixed and only X follows p; crossing Left switches to key 8,
        // its mirror.
        case 4:
          // right
          if (Boundaries.Left > p.X)
          {
            movingHotSpot = 8;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Left), Boundaries.Top), new SW.Size(Math.Abs(p.X - Boundaries.Left), Boundaries.Height));
          break;
        // Left and Top stay fixed.
        case 5:
          // x
          if (Boundaries.Left <= p.X)
          {
            // x rights
            if (Boundaries.Top > p.Y)
            {
              // x right, y up
              movingHotSpot = 3;
            }
          }
          else
          {
            // x lefts
            movingHotSpot = (Boundaries.Top <= p.Y) ? 7 : 1;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Left), Math.Min(p.Y, Boundaries.Top)), new SW.Size(Math.Abs(p.X - Boundaries.Left), Math.Abs(p.Y - Boundaries.Top)));
          break;
        // Top, Left and Width stay fixed; crossing above Top switches to key 2.
        case 6:
          // up
          if (Boundaries.Top > p.Y)
          {
            movingHotSpot = 2;
          }
          Boundaries = new SW.Rect(new SW.Point(Boundaries.Left, Math.Min(p.Y, Boundaries.Top)), new SW.Size(Boundaries.Width, Math.Abs(p.Y - Boundaries.Top)));
          break;
        // Right and Top stay fixed.
        case 7:
          // x
          if (Boundaries.Right >= p.X)
          {
            if (Boundaries.Top > p.Y)
            {
              // y up
              movingHotSpot = 1;
            }
          }
          else
          {
            // x rights
            movingHotSpot = (Boundaries.Top <= p.Y) ? 5 : 3;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Right), Math.Min(p.Y, Boundaries.Top)), new SW.Size(Math.Abs(p.X - Boundaries.Right), Math.Abs(p.Y - Boundaries.Top)));
          break;
        // Right, Top and Height stay fixed; crossing past Right switches back to key 4.
        case 8:
          // right
          if (Boundaries.Right < p.X)
          {
            movingHotSpot = 4;
          }
          Boundaries = new SW.Rect(new SW.Point(Math.Min(p.X, Boundaries.Right), Boundaries.Top), new SW.Size(Math.Abs(p.X - Boundaries.Right), Boundaries.Height));
          break;
      }
      
      // Plane and handles are refreshed and the control repainted on every move.
      UpdatePlane();
      PolygonCtrl.isDirty = true;
      base.TMEMControl.Invalidate();
      return true;
    }
    #endregion
  }
  #endregion
}
