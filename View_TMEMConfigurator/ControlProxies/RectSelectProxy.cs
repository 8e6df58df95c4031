/*
 * Specialises the rectangle proxy for selecting configuration objects. When the user ends a drag
 * in immediate mode, or Ctrl+clicks hotspot 0 of the visible rectangle, getObjects collects the
 * TISF objects of the requested types that lie within or touch Boundaries. RequestExecute then
 * gets a SelectAux request, or UnselectAux while Shift is held. Rectangle creation and dragging
 * still come from the base class handlers, and TypesToSelect decides which collections getObjects
 * scans.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.Generic;
//
using SW = System.Windows;
using GCP = SmartFrame.Generic.ControlProxies;
using SW_TISF = SmartFrame.Modules.View.TMEMConfigurator.TISF;
//
namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
  /// <summary>
  /// separates the selection logic from the view, for the sizeable PolygonCtrl (8 handles)
  /// </summary>
  internal sealed class RectSelectProxy : RectAreaProxy
  {
  #region Classes

  /// <summary>
  /// Replaces the base Action for this proxy's requests; Shift picks UnselectAux over SelectAux.
  /// </summary>
  public new enum Action
  {
    SelectAux,
    UnselectAux,
    Idle
  }

    /// <summary>
    /// Request carrying the chosen action and the list produced by getObjects; reaction starts as
    /// Idle in both constructors.
    /// </summary>
    public new class Data : MouseEventArgs
    {
      public Action action { get; set; }

      public List<Object> items { get; set; }

      public Action reaction { get; set; }

    public Data(MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
    {
      reaction = Action.Idle;
    }

    public Data(Action a) : base(MouseButtons.None, 0, 0, 0, 0)
    {
      action = a;
      reaction = Action.Idle;
    }
  }
  
  #endregion
    
  #region Member variables
	#endregion

	#region Properties

	/// <summary>
	/// Types that getObjects scans for; it must be set before any selection request, since
	/// getObjects reads it directly.
	/// </summary>
	public List<Type> TypesToSelect { get; set; }
	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Uses the dark blue material for the plane and, unlike the base, starts active.
	/// </summary>
	public RectSelectProxy(MDXTMEMControl master) : base(master, Generic.Properties.Resources.DarkBlueMaterial_a128)
	{
		//
		Active = true;
	}
	#endregion

	#region Implementation

  #region EventHandler

  public override bool HandleMouseUp(MouseEventArgs e)
  {
    // Ends an immediate-mode drag by sending the selection if anything was found, then resetting,
    // and consumes the event; an empty result sends nothing but still resets.
    if (ImmediateMode && GCP.ControlPoint.NoHit != movingHotSpot && hasExecutor)
    {
      List<Object> lo = getObjects();
      if (null != lo && 0 < lo.Count)
      {
        RequestExecute(new Data(Keyboard.IsKeyDown(Keys.ShiftKey) ? Action.UnselectAux : Action.SelectAux) { items = lo });
      }
      Reset();
      return true;
    }

    return base.HandleMouseUp(e);
  }

  public override bool HandleMouseDown(MouseEventArgs e)
  {
    // Same gate as the base: during a drag or without an executor the base handler runs.
    if ((GCP.ControlPoint.NoHit != movingHotSpot) || !hasExecutor)
    {
      return base.HandleMouseDown(e);
    }

    SW.Point p = new SW.Point(e.X, e.Y);
    // Misses, including every click while hidden, go to the base handler, which owns rectangle
    // creation.
    Int32 hit = Visible ? PolygonCtrl.getHit(p, TMEMControl) : -1;
    // hotspot gefunden, sonst neues Polygon anlegen
    if (0 <= hit)
    {
      Boolean control;
      SW.Point pc = PolygonCtrl.getHotSpot(hit, out control, TMEMControl);
      // Ctrl+click on hotspot 0 requests selection of the current contents instead of the base
      // Action.Set; nothing is sent for an empty result, but the click is still consumed.
      if (control)
      {
        // handles arbeiten auf dem bounding PolygonCtrl
        // nur wenn ctrl gedrückt, extra behandlung für topleft, 
        if ((0 == hit) && Keyboard.IsKeyDown(Keys.ControlKey))
        {
          List<Object> lo = getObjects();
          if (null != lo &&
              0 < lo.Count)
          {
            // action set
            RequestExecute(new Data(Keyboard.IsKeyDown(Keys.ShiftKey) ? Action.UnselectAux : Action.SelectAux) { items = lo });
          }
          return true;
        }
        // normalen hotspot dragging mode
        movingHotSpot = hit;
        // Drag start mirrors the base: other hotspots snap the cursor, and hotspot 0 keeps the
        // click offset in orgPosition.
        if (0 != hit)
        {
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
	#endregion

	#region Implementation

	/// <summary>
	/// Builds a mixed list of lanes, measure zones as (lane key, zone) pairs, sensors, zones,
	/// triggers, statistics, TMIBs and polygons, scanning each collection while it is locked.
	/// </summary>
	private List<Object> getObjects()
	{
		var result = new List<Object>();

		Boolean bl = this.TypesToSelect.Contains(typeof(SW_TISF.LaneSettings));
		Boolean bt = this.TypesToSelect.Contains(typeof(SW_TISF.TriggerSettings));
		Boolean bs = this.TypesToSelect.Contains(typeof(SW_TISF.StatisticsSettings));
		// Triggers and statistics are chosen through their zone, so asking for them also scans
		// measure zones and zones.
		Boolean bmz = this.TypesToSelect.Contains(typeof(SW_TISF.MeasureZoneSettings)) || bt || bs;
		Boolean bz = this.TypesToSelect.Contains(typeof(SW_TISF.ZoneSettings)) || bt || bs;
		if (bl || bmz)
		{
			lock (tisf.Lanes)
			{
				foreach (var line in this.tisf.Lanes.Values)
				{
					var cal_line = this.TMEMControl.lanesRenderer.getCalculatedLane(line);
					if (bl)
					{
						var b = false;
						// A lane counts if any segment point lies inside Boundaries; for a
						// two-point segment with both ends outside, crossing any of the four
						// rectangle edges also counts, which catches a segment passing straight
						// through.
						foreach (var seg in cal_line.Segments.Values)
						{
							foreach (var pnt in seg.points)
							{
								if (this.Boundaries.Contains(pnt))
								{
									b = true;
									break;
								}
							}
							if (!b && 2 == seg.points.Length)
							{
								var ip = new System.Windows.Point();
								b =
									false ||
									b || VectorCalc.getSegmentIntersection(seg.points[0], seg.points[1], this.Boundaries.TopLeft, this.Boundaries.TopRight, ref ip) ||
									b || VectorCalc.getSegmentIntersection(seg.points[0], seg.points[1], this.Boundaries.TopLeft, this.Boundaries.BottomLeft, ref ip) ||
									b || VectorCalc.getSegmentIntersection(seg.points[0], seg.points[1], this.Boundaries.BottomRight, this.Boundaries.BottomLeft, ref ip) ||
									b || VectorCalc.getSegmentIntersection(seg.points[0], seg.points[1], this.Boundaries.BottomRight, this.Boundaries.TopRight, ref ip);
							}

							if (b)
								break;
						}
						if (b)
						{
							result.Add(line);
						}
					}

					if (bmz)
					{
						foreach (var mz in line.MeasureZones.Values)
						{
							var b = false;
							// A measure zone counts if any position that getPositionAt yields for
							// it on the calculated lane is inside.
							foreach (var pnt in cal_line.getPositionAt(mz.Position))
							{
								if (this.Boundaries.Contains(pnt.Key))
								{
									b = true;
									break;
								}
							}
							if (b)
							{
								result.Add(new KeyValuePair<int, SW_TISF.MeasureZoneSettings>(line.Key, mz));
							}
						}
					}
				}
			}
		}

		if (this.TypesToSelect.Contains(typeof(SW_TISF.SensorSettings)))
		{
			lock (tisf.Sensors)
			{
				foreach (var sensor in this.tisf.Sensors.Values)
				{
					if (this.Boundaries.Contains(new SW.Point(sensor.Position.X, sensor.Position.Y)))
					{
						result.Add(sensor);
					}
				}
			}
		}

		if (bz)
		{
			lock (tisf.Zones)
			{
				foreach (var zone in this.tisf.Zones.Values)
				{
					// A zone counts on its first node inside; a zone whose nodes cannot be
					// obtained is skipped by the empty catch.
					try
					{
						foreach (var pnt in zone.getNodes(tisf, TMEMControl.Settings.TISFConfiguration))
						{
							if (this.Boundaries.Contains(new System.Windows.Point(pnt.X, pnt.Y)))
							{
								result.Add(zone);
								break;
							}
						}
					}
					catch { }
				}
			}
		}

		// Must run after the zone scan: a valid trigger is added only when the zone at its
		// MeasLine is already in result.
		if (bt)
		{
			lock (tisf.Trigger)
			{
				foreach (var trigger in this.tisf.Trigger.Values)
				{
					if (this.tisf.validSettings(trigger) && result.Contains(this.tisf.Zones[trigger.MeasLine]))
					{
						result.Add(trigger);
					}
				}
			}
		}

		// Same rule as for triggers, applied to statistics.
		if (bs)
		{
			lock (tisf.Statistics)
			{
				foreach (var stats in this.tisf.Statistics.Values)
				{
					if (this.tisf.validSettings(stats) && result.Contains(this.tisf.Zones[stats.MeasLine]))
					{
						result.Add(stats);
					}
				}
			}
		}

		if (this.TypesToSelect.Contains(typeof(SW_TISF.TMIBSettings)))
		{
			lock (tisf.TMIBs)
			{
				foreach (var zone in this.tisf.TMIBs.Values)
				{
					if (this.Boundaries.Contains(zone.Position))
					{
						result.Add(zone);
					}
				}
			}
		}

		if (this.TypesToSelect.Contains(typeof(SW_TISF.PolygonSettings)))
		{
			lock (tisf.Polygons)
			{
				foreach (var poly in this.tisf.Polygons.Values)
				{
					// Polygons with fewer than three points are never selected.
					if (poly.PointList.Count >= 3)
					{
						var poly_points = new System.Windows.Point[poly.PointList.Count + 1];
						{
							var b = false;
							for (var i = 0; i < poly.PointList.Count; ++i)
							{
								poly_points[i] = Generic.PointCalc.getPoint(poly.PointList[i]);
								if (this.Boundaries.Contains(poly_points[i]))
								{
									b = true;
									break;
								}
							}
							// With no vertex inside, the array is closed by repeating the first
							// point, and the polygon still counts if it contains a rectangle
							// corner, which covers a rectangle drawn wholly inside it.
							if (!b)
							{
								poly_points[poly.PointList.Count] = poly_points[0];
								b =
									false ||
									b || VectorCalc.PointInPolygon(this.Boundaries.TopLeft, poly_points) ||
									b || VectorCalc.PointInPolygon(this.Boundaries.TopRight, poly_points) ||
									b || VectorCalc.PointInPolygon(this.Boundaries.BottomLeft, poly_points) ||
									b || VectorCalc.PointInPolygon(this.Boundaries.BottomRight, poly_points);
							}
							if (b)
							{
								result.Add(poly);
							}
						}
					}
				}
			}
		}

		return result;
	}

        #endregion
    }
  #endregion
}
