/*
 * Turns mouse-up and hover events on the TMEM control into hit-test requests. The pointer is
 * converted to world coordinates, and getObjects collects the configuration items near that point.
 * The items are wrapped in a Data request and passed to RequestExecute. The executor answers by
 * setting reaction, and only Handled marks the event as consumed. Items are tested in a fixed
 * order: lanes with their measure zones, then sensors, TMIBs, cameras, zones and polygons. Each
 * kind is tested under a lock on its tisf collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Basic;
using SmartFrame.Generic;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
  internal sealed class HoverSelectProxy : BaseProxy
  {
    /// <summary>
    /// 执行者的判断决策请求数据。
    /// </summary>
    public class Data : MouseEventArgs
    {
      /// <summary>
      /// Copies button, clicks, position and delta from the source event; reaction starts as Idle,
      /// so an executor that does nothing leaves the event unhandled.
      /// </summary>
      public Data(MouseEventArgs ma)
        : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
      {
        reaction = Action.Idle;
      }
      public Action action { set; get; }
      public List<Object> items { set; get; }
      public Point at { set; get; }
      public Action reaction { set; get; }
    }
    /// <summary>
    /// 关联“执行者”的决策结论，表示在执行者中是否完成了本模式的任务。
    /// </summary>
    public enum Action
    {
      Hover       //鼠标停留
      ,Select     //鼠标选择
      ,ShowContext//显示上下文菜单
      , Idle      //没有事件被触发
      , Handled   //鼠标事件已被处理，鼠标仍停留在本对象上
    }

    /// <summary>
    /// Pick tolerance in screen pixels, converted to a world distance at the start of getObjects.
    /// </summary>
    private const int SelectDistanceInScreenPoints = 8;

    /// <summary>
    /// 初始化
    /// </summary>
    public HoverSelectProxy(MDXTMEMControl master)
      : base(master)
    {
      Active = true;
      Visible = false;
      Selected = false;
    }

    public override bool HandleMouseUp(MouseEventArgs e)
    {
      // Without an executor, or for buttons other than left and right, the event falls straight
      // through to base handling.
      if (!hasExecutor) return base.HandleMouseUp(e);
      if ((e.Button != MouseButtons.Left) && (e.Button != MouseButtons.Right)) 
        return base.HandleMouseUp(e);

      Point at = TMEMControl.ScreenToWorld(new Point(e.X, e.Y));
      var objects = getObjects(at);
      // An empty hit returns false without calling base handling.
      if (objects == null || objects.Count == 0) return false;
      Data data = new Data(e);
      data.action = e.Button == MouseButtons.Left 
        ? Action.Select : Action.ShowContext;
      data.at = at;
      data.items = objects;
      RequestExecute(data);
      // If the executor did not report Handled, the event still goes to base handling.
      return data.reaction == Action.Handled || base.HandleMouseUp(e);
    }

    public override bool HandleMouseHover(EventArgs e)
    {
      if (!hasExecutor) return false;
      // Hover events carry no position, so the current cursor position is read and converted to
      // client coordinates.
      System.Drawing.Point cp = TMEMControl.PointToClient(Control.MousePosition);
      Point at = TMEMControl.ScreenToWorld(new Point(cp.X, cp.Y));
      var objects = getObjects(at);
      if (objects == null || objects.Count == 0) return false;
      Data data = new Data(new MouseEventArgs(MouseButtons.None, 0, cp.X, cp.Y, 0));
      data.action = Action.Hover;
      data.at = at;
      data.items = objects;
      RequestExecute(data);
      return data.reaction == Action.Handled;
    }

    private List<Object> getObjects(
      Point at
    )
    { 
      // d0 is the world length of an 8 by 8 pixel diagonal; at 0.5 world units per pixel it is
      // about 5.66.
      double d0 = (TMEMControl.ScreenToWorld(new Point(0, 0)) - TMEMControl.ScreenToWorld(new Point(SelectDistanceInScreenPoints, SelectDistanceInScreenPoints))).Length;
      double distance = d0;
      var result = new List<Object>();
      lock (tisf.Lanes)
        foreach (LaneSettings ls in tisf.Lanes.Values)
        {
          CalculatedLane cl = TMEMControl.lanesRenderer.getCalculatedLane(ls);
          // A lane counts as hit within the larger of the pick tolerance and half its width.
          double met = Math.Max(distance, ls.Width/2.0);

          // On reversed lanes, factor flips which side RangeAhead and RangeBehind extend to.
          double factor = ls.DirectionReversed ? -1 : 1;
          bool laneHit = cl.isPointOnLane(at, met);
          if (laneHit || cl.isPointOnLaneExtension(at,met))
          {
            //check measure zones that selected point is in
            double at_ = cl.OffsetPointOnLane(at);
            foreach (MeasureZoneSettings mzs in ls.MeasureZones.Values)
            {
              //直接点击测量区
              double _, __;
              // _ and __ end as the lower and upper bounds of the zone range. With Position 100,
              // RangeAhead 10, RangeBehind 5 and no reversal, the bounds are 90 and 105, then
              // widened by d0 on each side.
              _ = __ = mzs.Position - factor * mzs.RangeAhead;
              double __1 = mzs.Position + factor * mzs.RangeBehind;
              if (_ < __1)
              {
                __ = __1;
              }
              else
              {
                _ = __1;
              }
              if (at_ >= (_ - d0) && (at_ <= (__ + d0)))
              {
                result.Add(mzs);
                // A measure zone hit on a lane extension also marks the lane as hit, so the lane
                // is added after its zones.
                laneHit = true;
              }
              //检查有此测点参与工作的触发点范围，决定选中测量区的条件
              else
              {
                // Otherwise the zone is selected if the offset lies within the range of a valid
                // trigger it uses; break keeps the zone from being added twice.
                foreach (int key in mzs.Trigger)
                {
                  if (tisf.validTriggerKey(key))
                  {
                    var Trigger = tisf.Trigger[key];
                    _ = __ = mzs.Position - factor * Trigger.TriggerPointSettings.RangeOffsetMin;
                    __1 = mzs.Position - factor * Trigger.TriggerPointSettings.RangeOffsetMax;
                    if (_ < __1)
                    {
                      __ = __1;
                    }
                    else
                    {
                      _ = __1;
                    }
                    if (at_ >= (_ - d0) && (at_ <= (__ + d0)))
                    {
                      result.Add(mzs);
                      laneHit = true;
                      break;
                    }
                  }
                }
              }
            }

            if (laneHit)
              result.Add(ls);
          }
        }

      // From here distance is squared so it can be compared with LengthSquared.
      distance = (d0 * d0);
      lock (tisf.Sensors)
      {
        var ssp = TMEMControl.owningForm.Master.SensorStatusProxy;
        foreach (var item in tisf.Sensors.Values)
        {
          var p = new Point(item.Position.X, item.Position.Y);
          var v = at - p;
          if (v.LengthSquared < distance)
            result.Add(item);
          else if (ssp.Visible)
          {
            var drawable = ssp.getDrawable(item.Key);
            if (drawable != null)
            {
              p = TMEMControl.ScreenToWorld(drawable.DisplacedPosition);
              v = at - p;
              if (v.LengthSquared < distance)
                result.Add(item);
            }
          }
          else
          {
            // Only the first ConnectionProxy in HMIControls is consulted; both break statements
            // leave the loop after it.
            foreach (var pp in TMEMControl.HMIControls)
              if(pp is ConnectionProxy cp)
              {
                var cd = cp.getSensorDrawable(item.Key);
                if (cd == null)
                  break;
                p = TMEMControl.ScreenToWorld(cd.DisplacedPosition);
                v = at - p;
                if (v.LengthSquared < distance)
                  result.Add(item);
                break;
              }
          }
        }
      }

      lock (tisf.TMIBs)
        foreach (var item in tisf.TMIBs.Values)
        {
          var v = at - item.Position;
          if (v.LengthSquared < distance)
            result.Add(item);
        }

      lock (tisf.Cameras)
        foreach (var item in tisf.Cameras.Values)
        {
          var p = new Point(item.CameraPosition.Position.X, item.CameraPosition.Position.Y);
          var v = at - p;
          if (v.LengthSquared < distance)
            result.Add(item);
        }

      lock (tisf.Zones)
      {
        foreach (var item in tisf.Zones.Values)
        {
          try
          {
            // Any exception while reading a zone's nodes or width silently skips that zone.
            var nodes = item.getNodes(tisf, TMEMControl.Settings.TISFConfiguration);
            //点击区域的间距
            if (VectorCalc.distancePointToSegment(at, nodes) < item.getWidth(tisf) / 2f)
              result.Add(item);
          }
          catch {}
        }
        // A second pass adds zones within the widened distance, so strict hits appear first in the
        // result.
        foreach (var item in tisf.Zones.Values)
        {
          try
          {
            if (result.Contains(item)) continue;
            var nodes = item.getNodes(tisf, TMEMControl.Settings.TISFConfiguration);
            if (VectorCalc.distancePointToSegment(at, nodes) < item.getWidth(tisf) / 2f + d0)
              result.Add(item);
          }
          catch {}
        }
      }

      lock (tisf.Polygons)
      {
        foreach (var item in tisf.Polygons.Values)
        {
          var list = item.PointList;
          // Polygons with fewer than three points are skipped; the first point is appended so the
          // outline includes its closing edge.
          if (list.Count < 3)
            continue;
          var points = new Point[list.Count+1];
          for (int i = 0; i < list.Count; i++)
            points[i] = PointCalc.getPoint(list[i]);
          points[list.Count] = points[0];
          // A polygon is hit near any edge or anywhere inside it.
          if (VectorCalc.distancePointToSegment(at, points) < d0)
            result.Add(item);
          else if (VectorCalc.PointInPolygon(at, points))
            result.Add(item);
        }
      }

      return result;
    }
  }
}
