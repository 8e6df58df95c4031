/*
 * Hit-tests and draws lanes and turns mouse and keyboard input into lane-selection requests.
 * Update rebuilds each lane's Graph from the TISF settings and adds two marker points, one on each
 * side of the first node of the first segment. Mouse down records the press time and position in
 * StartMouseDown and, when a lane is hit, sends a Data request whose Action comes from the button
 * and modifier keys. Move, wheel, up and click clear that record, and a short, still click on
 * empty space sends Escape and Deselect. HelpMouseDown sends a QuerryData request for the current
 * auxiliary lanes and uses the answer to choose which help entries to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using IDictionaryStringString = System.Collections.Generic.IDictionary<string, string>;
using DictionaryStringString = System.Collections.Generic.Dictionary<string, string>;

using SmartFrame.Generic.ControlProxies;
using STM = System.Windows.Media.Media3D;
using SW = System.Windows;
using SD = System.Drawing;
using SI = System.Windows.Input;
using TISF = SmartFrame.Modules.View.TMEMConfigurator.TISF;
using Controls = SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
  public class LaneSelectProxy : BaseLanesProxy<Graph>
  {
    /// <summary>
    /// Request passed to RequestExecute: mouse data plus the Action to run, the lane key (-1 when
    /// there is none) and a reaction field that starts as Idle.
    /// </summary>
    public class Data : System.Windows.Forms.MouseEventArgs
    {
      public Action action { get; set; }
      public int key { get; set; }
      public Action reaction { get; set; }

      public Data(Action a)
          : base(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0)
      {
        reaction = Action.Idle;
        key = -1;
        action = a;
      }

      /// <summary>
      /// action is not set here, so it keeps the enum default, Select, until the caller assigns it.
      /// </summary>
      public Data(int id, System.Windows.Forms.MouseEventArgs ma)
          : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
      {
        reaction = Action.Idle;
        key = id;
      }

      public Data(Data other)
          : base(other.Button, other.Clicks, other.X, other.Y, other.Delta)
      {
        reaction = other.reaction;
        key = other.key;
        action = other.action;
      }
    }
    public class QuerryData : Data
    {
      /// <summary>
      /// HelpMouseDown reads this list after RequestExecute returns to learn which lanes are
      /// auxiliary.
      /// </summary>
      public List<int> AuxLanes = new List<int>();
      public QuerryData(int id, System.Windows.Forms.MouseEventArgs ma)
          : base(id, ma)
      { }
      public QuerryData(int id)
          : base(id, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0))
      { }
    }

    public enum Action
    {
      Select,
      SelectAux,
      StickAux,
      StickSelectAux,
      NextSelectAux,
      PrevSelectAux,
      Remove,
      Escape,
      Idle,
      MouseHelp,
      Deselect
    }

    /// <summary>
    /// Marker offset from the first node, in screen pixels.
    /// </summary>
    const int MarkerPixelDistance = 15;
    /// <summary>
    /// Control point keys for the two markers; they share the key space with the lane's own node
    /// keys.
    /// </summary>
    const int rightMarkerId = 9999;
    const int leftMarkerId = 9998;

    public LaneSelectProxy(MDXTMEMControl master)
        : base(master)
    { }

    /// <summary>
    /// Key of the selected lane, compared with hit results and lane IDs throughout.
    /// </summary>
    public int Selected { get; set; }

    #region BaseProxy

		System.Windows.Point hitPoint;
		System.Drawing.Rectangle clickArea;
		/// <summary>
		/// Press time and arguments, used to tell a short, still click from a drag; a move beyond 5
		/// px, a wheel event, mouse up or click clears it.
		/// </summary>
		Tuple<DateTime, System.Windows.Forms.MouseEventArgs> StartMouseDown;
    protected override void Update(int id)
    {
      // Only the selected lane is ever hidden, and only when SelectedState is Hidden; every other
      // lane is shown.
      if (SelectedState == ControlPoint.States.Hidden && id == Selected)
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
      if (0 >= set.Segments.Count)
      {
        graph.RemoveAll();
        return;
      }

      // Marker IDs are also in graph.IDs, so they are removed here as stale and then recreated
      // just below.
      HashSet<int> pointToRemove = new HashSet<int>();
      foreach (int i in graph.IDs)
        pointToRemove.Add(i);

      foreach (TISF.LanePoint set_node in set.Nodes)
      {
        if (!pointToRemove.Remove(set_node.Key))
          graph.createCP(set_node.Key);
      }

      foreach (int i in pointToRemove)
        graph.removeCP(i);

      graph.createCP(leftMarkerId);
      graph.createCP(rightMarkerId);

      TISF.LaneSegment s0 = set.Segments[0];
      // With fewer than two points the markers exist but get no position and no edges.
      if (2 > s0.Count)
      {
        return;
      }
      // indexNeighbour is the first node of the first segment; the second node gives a screen
      // direction whose getNormal result, times 15, places the two markers on either side of it.
      int indexNeighbour = s0[0];

      TISF.LanePoint ln = set.findNode(indexNeighbour);

      System.Windows.Point pn = this.TMEMControl.WorldToScreen(Generic.PointCalc.getPoint(ln.Position));
      ln = set.findNode(s0[1]);
      System.Windows.Vector vn = Generic.VectorCalc.getNormal(this.TMEMControl.WorldToScreen(PointCalc.getPoint(ln.Position)) - pn) * (MarkerPixelDistance);

      ControlPoint cpn = graph.getCP(rightMarkerId);
      cpn.point = pn + vn;
      cpn.state = NormalState;

      cpn = graph.getCP(leftMarkerId);
      cpn.point = pn - vn;
      cpn.state = NormalState;

      foreach (TISF.LanePoint set_node in set.Nodes)
      {
        ControlPoint cp = graph.getCP(set_node.Key);
        // On the selected lane the first node always takes SelectedState, and the other nodes take
        // it only when SelectedState is Normal; nodes of every other lane use NormalState.
        cp.state = (set_node.Key == indexNeighbour || SelectedState == ControlPoint.States.Normal) && Selected == id ? SelectedState : NormalState;
        cp.point = this.TMEMControl.WorldToScreen(PointCalc.getPoint(set_node.Position));
      }

      int i0 = 0;
      foreach (TISF.LaneSegment ls in set.Segments)
      {
        for (int i = 1; i < ls.Count; ++i)
          graph.addSeg(i0++, ls[i - 1], ls[i]);
      }

      // The two marker edges carry on the edge numbering after the lane's own edges.
      graph.addSeg(i0++, indexNeighbour, rightMarkerId);
      graph.addSeg(i0++, indexNeighbour, leftMarkerId);
    }

    public override int getHit(System.Windows.Point p, IDpiScaling dpiScaling)
    {
      // Lane geometry is tested first, in world coordinates, and a lane whose calculation throws
      // is skipped; only after that are control points tested in screen coordinates. The first
      // lane key that matches is returned, otherwise NoHit.
      System.Windows.Point pp = this.TMEMControl.ScreenToWorld(p);
      
      foreach (var v in LaneProxies)
      {
        try
        {
          if (TMEMControl.lanesRenderer.getCalculatedLane(TMEMControl.Settings.TISF.Lanes[v.Key]).isPointOnLane(pp))
            return v.Key;
        }
        catch { }
      }

      foreach (var v in LaneProxies)
      {
        if (0 <= v.Value.getHit(p, dpiScaling))
          return v.Key;
      }

      return ControlPoint.NoHit;
    }
    /// <summary>
    /// True only for a hit on a lane other than the selected one.
    /// </summary>
    private bool isOn(System.Drawing.Point at)
    {
      int hit = getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
      return 0 <= hit && hit != Selected;
    }
    public override bool MouseHelpActive { get { return true; } }
    public override IDictionaryStringString HelpMouseDown(System.Drawing.Point at)
    {
      // When the pointer is not on another lane and there are at least two lanes, the help offers
      // drag and Ctrl-drag multi-selection.
      if (!isOn(at) && TMEMControl.Settings.TISF.Lanes.Count > 1)
      {
        return new DictionaryStringString()
        {
          { string.Format("{0} {1} {2}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl, Controls.Properties.Resources.KeyStr_Drag), Properties.Resources.MHelp_LaneMultipointSelection },
          { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Drag), Properties.Resources.MHelp_DragPane }
        };
      }

      int i = getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
      if (0 > i)
        return null;

      // The MouseHelp request fills d.AuxLanes, and the result picks one of three help sets: no
      // auxiliary lanes, the hit lane already auxiliary (which offers deselect), or other lanes
      // auxiliary.
      QuerryData d = new QuerryData(i, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 0, 0, 0, 0));
      d.action = LaneSelectProxy.Action.MouseHelp;
      RequestExecute(d);

      if (i == Selected)
      {
        return null;
      }
      else
      {
        if (0 >= d.AuxLanes.Count)
          return new DictionaryStringString()
          {
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseMiddle, Controls.Properties.Resources.KeyStr_Click),string.Empty},
            { string.Format("{0} {1} {2}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl, Controls.Properties.Resources.KeyStr_Alt), Properties.Resources.MHelp_LaneRemove },
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Click), Properties.Resources.MHelp_LaneSelect },
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl), Properties.Resources.MHelp_LaneAuxSelect },
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Shift), Properties.Resources.MHelp_LaneAuxStick },
            { string.Format("{0} {1} {2}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl, Controls.Properties.Resources.KeyStr_Shift), Properties.Resources.MHelp_LaneAuxSelectStick }
          };
        else if (d.AuxLanes.Contains(i) && i != Selected)
        {
          d.AuxLanes.Clear();
          return new DictionaryStringString()
          {
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseMiddle, Controls.Properties.Resources.KeyStr_Click),string.Empty},
            { string.Format("{0} {1} {2}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl, Controls.Properties.Resources.KeyStr_Alt), Properties.Resources.MHelp_LaneRemove },
            { string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl), Properties.Resources.MHelp_LaneAuxDeselect }
          };
        }
				d.AuxLanes.Clear();
				return new DictionaryStringString()
				{
					{ string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseMiddle, Controls.Properties.Resources.KeyStr_Click),string.Empty},
					{ string.Format("{0} {1} {2}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl, Controls.Properties.Resources.KeyStr_Alt), Properties.Resources.MHelp_LaneRemove },
					{ string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Click), Properties.Resources.MHelp_LaneSelect },
					{ string.Format("{0} {1}", Controls.Properties.Resources.KeyStr_MouseLeft, Controls.Properties.Resources.KeyStr_Ctrl), Properties.Resources.MHelp_LaneAuxSelection }
				};
			}
    }
    public override bool HandleKeyPress(System.Windows.Forms.KeyPressEventArgs e)
    {
      // Tab cycles the auxiliary selection, backwards while Shift is held, but not while a hot
      // spot is being moved.
      if (ControlPoint.NoHit == movingHotSpot)
      {
        if (e.KeyChar == '\t')
        {
          Data d = new Data(Keyboard.IsKeyDown(System.Windows.Forms.Keys.ShiftKey) ? Action.PrevSelectAux : Action.NextSelectAux);
          RequestExecute(d);
          return true;
        }
      }
      return false;
    }
    public override bool HandleMouseUp(System.Windows.Forms.MouseEventArgs e)
    {
			StartMouseDown = null;
			// A remove gesture released over a lane is consumed, because the Remove request was
			// already sent on mouse down.
			if(isRemoveEvent(e))
			{
				if(0 <= getHit(new System.Windows.Point(e.X, e.Y), TMEMControl))
          return true;
      }
			// A left release that misses every lane and falls within the 20x20 px area around the
			// press point sends Deselect.
			if ( 0 > getHit(new System.Windows.Point(e.X, e.Y), TMEMControl)
				&& e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				if (clickArea.Contains(e.Location))
				{
					Data d = new Data(Action.Deselect);
					RequestExecute(d);
					return true;
				}
			}
			return base.HandleMouseUp(e);
		}
    public override bool HandleMouseMove(System.Windows.Forms.MouseEventArgs e)
    {
			if (null != StartMouseDown)
      {
				// Moving more than 5 px in Manhattan distance from the press cancels click
				// tracking, so HandleMouseClick will not treat it as a quick click; returning
				// false leaves the move to other handlers.
				if (5 < Math.Abs(e.X - StartMouseDown.Item2.X) + Math.Abs(e.Y - StartMouseDown.Item2.Y))
				{
					StartMouseDown=null;
				}
			}
			return false;
    }
    public override bool HandleMouseWheel(System.Windows.Forms.MouseEventArgs e)
    {
			StartMouseDown = null;
			return base.HandleMouseWheel(e);
    }
    public override bool HandleMouseClick(System.Windows.Forms.MouseEventArgs e)
    {
			// A quick click needs less than 5 px of movement and less than 250 ms. Moving 3 px
			// right and 2 px down gives 5, which does not qualify. On empty space it sends Escape
			// unless Ctrl is held, then Deselect for the left button.
			if(null!=StartMouseDown)
			{
				try
				{
					if (5 > Math.Abs(e.X - StartMouseDown.Item2.X) + Math.Abs(e.Y - StartMouseDown.Item2.Y))
					{
						if (250 > (DateTime.Now - StartMouseDown.Item1).TotalMilliseconds)
						{
							System.Windows.Point pt = new System.Windows.Point(e.X, e.Y);
							int i = getHit(pt, TMEMControl);
							if (0 > i)
							{
								if (!Keyboard.IsKeyDown(System.Windows.Forms.Keys.ControlKey))
								{
									RequestExecute(new Data(Action.Escape));
								}
								if (e.Button == System.Windows.Forms.MouseButtons.Left)
								{
									Data d = new Data(Action.Deselect);
									RequestExecute(d);
								}
								return true;
							}
						}
					}
				}
				finally
				{
					// Cleared in every case, so each press is judged only once.
					StartMouseDown = null;
				}
			}
			return base.HandleMouseClick(e);
    }
    public override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
    {
			// Recorded before the hit test, so HandleMouseClick can still time clicks on empty
			// space.
			StartMouseDown = new Tuple<DateTime, System.Windows.Forms.MouseEventArgs>(DateTime.Now, e);

			hitPoint = new System.Windows.Point(e.X, e.Y);
			// 20x20 px area centred on the press, checked by HandleMouseUp.
			clickArea = new System.Drawing.Rectangle(e.X - 10, e.Y - 10, 20, 20);

			int i = getHit(hitPoint, TMEMControl);
			// Returning false on empty space leaves the press to other handlers.
			if (0 > i)
				return false;

			Data d = new Data(i, e);

			// On the selected lane only a Ctrl press acts, sending SelectAux; a plain press is
			// left unhandled.
			if (i == Selected)
			{
				if (Keyboard.IsKeyDown(System.Windows.Forms.Keys.ControlKey))
				{
					d.action = Action.SelectAux;
				}
				else
				{
					return false;
				}
			}
      else if (isRemoveEvent(e))
      {
        d.action = Action.Remove;
      }
			else if (System.Windows.Forms.MouseButtons.Left == e.Button)
      {
        // Ctrl picks the auxiliary selection actions and Shift the sticky ones: Ctrl+Shift gives
        // StickSelectAux, and a plain left press gives Select.
        if (Keyboard.IsKeyDown(System.Windows.Forms.Keys.ControlKey))
          d.action = Keyboard.IsKeyDown(System.Windows.Forms.Keys.ShiftKey) ? Action.StickSelectAux : Action.SelectAux;
        else
          d.action = Keyboard.IsKeyDown(System.Windows.Forms.Keys.ShiftKey) ? Action.StickAux : Action.Select;
      }
      else
        return false;

      RequestExecute(d);
      return true;
    }
    #endregion
  }
}
