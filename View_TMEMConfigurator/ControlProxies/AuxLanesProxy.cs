/*
 * Keeps one Graph of screen-space control points and edges per auxiliary lane in step with the
 * TISF lane settings, and adds or removes each graph from the drawable list. Update rebuilds a
 * lane's graph from its settings after first calling Show or Hide according to NormalState, and
 * those two set up or release the graph's DX3D resources. GetNext and GetPrevious step through the
 * lane keys in a cycle, and GetLanes and GetLanesSettings expose the keys and their settings.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using IDictionaryStringString = System.Collections.Generic.IDictionary<string, string>;
using DictionaryStringString = System.Collections.Generic.Dictionary<string, string>;

using SmartFrame.Generic.ControlProxies;
using WinF = System.Windows.Forms;
using STM = System.Windows.Media.Media3D;
using SW = System.Windows;
using SD = System.Drawing;
using SI = System.Windows.Input;
using TISF = SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
  public class AuxLanesProxy : BaseLanesProxy<Graph>
  {
    public AuxLanesProxy(MDXTMEMControl master)
        : base(master)
    { NormalState = ControlPoint.States.Normal; }

    public bool hasAny { get { return 0 < Lanes.Count; } }

    /// <summary>
    /// Returns the smallest key greater than id, wrapping round to the smallest key overall when no
    /// key is greater; m stays equal to id until a different key is seen. With keys {1, 4, 7}, id 4
    /// gives 7 and id 7 gives 1. Returns -1 when there are no keys or id is the only key.
    /// </summary>
    public int GetNext(int id)
    {
      int m = id;
      foreach (int i in Lanes.Keys)
      {
        if (m == id)
          m = i;
        else if (m > id)
        {
          if (i > id && i < m)
            m = i;
        }
        else if (i < m || i > id)
          m = i;
      }
      if (m != id)
        return m;
      return -1;
    }
    /// <summary>
    /// Mirror of GetNext: returns the largest key below id, wrapping round to the largest key
    /// overall; with keys {1, 4, 7}, id 1 gives 7.
    /// </summary>
    public int GetPrevious(int id)
    {
      int m = id;
      foreach (int i in Lanes.Keys)
      {
        if (m == id)
          m = i;
        else if (m < id)
        {
          if (i < id && i > m)
            m = i;
        }
        else if (i > m || i < id)
          m = i;
      }
      if (m != id)
        return m;
      return -1;
    }
    public ICollection<int> GetLanes()
    {
      List<int> ret = new List<int>();
      foreach (int i in Lanes.Keys)
      { ret.Add(i); }
      return ret;
    }
    public ICollection<TISF.LaneSettings> GetLanesSettings()
    {
      List<TISF.LaneSettings> ret = new List<TISF.LaneSettings>();
      foreach (int i in Lanes.Keys)
      {
        // Keys without valid settings are skipped, so the result can be shorter than GetLanes.
        if (TMEMControl.Settings.TISF.validLaneKey(i))
          ret.Add(TMEMControl.Settings.TISF.Lanes[i]);
      }
      return ret;
    }
    protected override void Show(int id)
    {
      // The Contains check keeps a graph from being added to drawables twice; when DX3D is not
      // initialized the graph is deinitialized instead of initialized.
      if (Lanes.ContainsKey(id) && !drawables.Contains(Lanes[id]))
      {
        if (DX3DInitialized)
          Lanes[id].initDX3D(TMEMControl);
        else
          Lanes[id].deInitDX3D(TMEMControl);
        drawables.Add(Lanes[id]);
      }
    }

    protected override void Hide(int id)
    {
      if (Lanes.ContainsKey(id))
      {
        if (DX3DInitialized)
          Lanes[id].deInitDX3D(TMEMControl);
        drawables.Remove(Lanes[id]);
      }
    }

    public override void Reset()
    {
      // Releases the DX3D resources of every drawn graph before base.Reset runs.
      foreach (DrawableProxy i in drawables)
      {
        i.deInitDX3D(TMEMControl);
      }

      base.Reset();
    }

    protected override void Update(int id)
    {
      if (!LaneProxies.ContainsKey( id))
        return;
      // NormalState decides the visibility of all auxiliary lanes at once, not per lane.
      if(NormalState ==ControlPoint.States.Hidden)
      {
        Hide(id);
      }
      else
      {
        Show(id);
      }
      
      TISF.LaneSettings set = TMEMControl.Settings.TISF.Lanes[id];
      Graph graph = LaneProxies[id];
      graph.removeAllSeg();

      // A lane with no segments loses all its control points but stays in drawables.
      if (0 >= set.Segments.Count)
      {
        graph.RemoveAll();
        return;
      }

      // Starts from every existing point ID; each node still in the settings is struck off the
      // set, or created if it is new, and whatever is left is stale and removed.
      var pointToRemove = new HashSet<Int32>();
      foreach (var i in graph.IDs)
        pointToRemove.Add(i);

      foreach (TISF.LanePoint set_node in set.Nodes)
      {
        if (!pointToRemove.Remove(set_node.Key))
          graph.createCP(set_node.Key);
      }

      foreach (var i in pointToRemove)
        graph.removeCP(i);
      
      TISF.LaneSegment s0 = set.Segments[0];
      // If the first segment has fewer than two points, the points are created but never
      // positioned or joined by edges.
      if (2 > s0.Count)
      {
        return;
      }

      foreach (var set_node in set.Nodes)
      {
        ControlPoint cp = graph.getCP(set_node.Key);
        cp.state = NormalState;
        cp.point = this.TMEMControl.WorldToScreen(PointCalc.getPoint(set_node.Position));
      }

      // Edge IDs count on from 0 across all segments, and a segment of n points gives n-1 edges,
      // so segments of 3 and 2 points give edges 0, 1 and 2.
      int i0 = 0;
      foreach (TISF.LaneSegment ls in set.Segments)
      {
        for (int i = 1; i < ls.Count; ++i)
          graph.addSeg(i0++, ls[i - 1], ls[i]);
      }
    }
  }
}
