/*
 * Turns mouse and keyboard input on a selected lane into edit requests, and draws a control graph
 * of handles over that lane. Update rebuilds the graph from the lane's settings: node handles,
 * edges for each segment piece, width markers, add-lane and add-node markers, split markers and a
 * traffic-direction arrow. The mouse handlers read hits on that graph to pick an Action. They fill
 * a Data subclass with the lane key and the values that action needs, then pass it to
 * RequestExecute. Dragging uses shared state (movingHotSpot, lastWorldPoint) set in
 * HandleMouseDown, read in HandleMouseMove and closed in HandleMouseUp with a Refresh request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;

using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using KeyStrings = SmartFrame.WPF.Controls.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
  /// <summary>
  /// Edits the lane whose key is in Selected. It does not change LaneSettings itself; each change
  /// is sent as a Data object through RequestExecute.
  /// </summary>
  public class LaneParameterProxy : BaseProxy
  {
    /// <summary>
    /// Upper bound on segment-indexed marker ids; Update clears the add-node and 9981-based markers
    /// for every index from the lane's segment count up to this value.
    /// </summary>
    public const int MaxSegments = 12;
    public const int MaxSplitSegments = 3;
    public const int MaxNodesPerSeg = 6;
    public const int MaxMeasureLines = 16;
    public const int MaxTrigger = 4;
    public const float MinLaneWidth = 0.1f;

    private Graph LaneCtrl = new Graph();
    private SimpleArrow ChangeDirCtrl = SimpleArrow.Default;
    /// <summary>
    /// Offset in screen pixels between a handle and the marker drawn next to it. It equals two
    /// lock-in radii, so markers do not overlap their anchor handles.
    /// </summary>
    private static int MarkerPixelDistance = Convert.ToInt32( 2.0f * ControlPoint.LockInPointRadius );

    /// <summary>
    /// Kinds of edit request that the handlers pass to RequestExecute inside a Data object.
    /// </summary>
    public enum Action
    {
      SetPosition,
      SetLanePosition,
      SetWidth,
      ChangeDir,
      AddNode,
      AddSegment,
      AddMLine,
      AddLane,
      RemoveNode,
      RemoveSegment,
      RemoveMLine,
      Remove,
      Refresh,
      SetWidthLR,
      Select,
      Idle
    }

    /// <summary>
    /// Base request. It carries the mouse state of the triggering event, the requested action and
    /// the lane key in key; reaction starts as Idle.
    /// </summary>
    public class Data : MouseEventArgs
    {
      public Action action { get; set; }
      public Action reaction { get; set; }
      public int key { get; set; }

      public Data(int id, MouseEventArgs ma)
        : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
      {
        this.reaction = Action.Idle;
        key = id;
      }

      public Data(int id)
        : base(MouseButtons.None, 0, 0, 0, 0)
      {
        this.reaction = Action.Idle;
        key = id;
      }
    }

    public class NodeData : Data
    {
      public Point position { get; set; }
      public Vector translation { get; set; }
      public int nodeKey { get; set; }
      
      public NodeData( int id, MouseEventArgs ma ) : base ( id, ma) {}
      public NodeData( int id ) : base( id ) { }
    }

    public class SegData : Data
    {
      public Point position { get; set; }
      public int segId { get; set; }
      public int prevNode { get; set; }
      public int nextNode { get; set; }

      public SegData( int id, MouseEventArgs ma ) : base( id, ma ) {}
      public SegData( int id ) : base( id, new MouseEventArgs( MouseButtons.None, 0, 0, 0, 0 ) ) { }
    }

    public class LaneData : Data
    {
      public double width { get; set; }
      public bool right { get; set; }
      public LaneSettings.LaneTrafficDirectionType dirType { get; set; }
      public bool doNotTakeOverZones { get; set; }

      public LaneData( int id, MouseEventArgs ma ) : base( id, ma ) {}
      public LaneData( int id ) : base( id, new MouseEventArgs( MouseButtons.None, 0, 0, 0, 0 ) ) { }
    }

    /// <summary>
    /// Control-point ids for markers sit above lastPossibleNode so they cannot clash with lane node
    /// keys. Add-node markers use addNodeId - i and split markers use 9981 - i for segment i.
    /// </summary>
    private const int rightMarkerId = 9999;
    private const int leftMarkerId = 9998;
    private const int addLeftId = 9997;
    private const int addRightId = 9996;
    private const int addNodeId = 9995;
    private const int moveLaneId = 9994;
    private const int splitLaneId = 9982;
    private const int addMLineId = 9969;
    private const int addTriggerID = 9934;
    /// <summary>
    /// Graph ids at or below this value are lane nodes. Update deletes stale ids only in this
    /// range, and getSegFromEdge rejects edges that touch any id above it.
    /// </summary>
    private const int lastPossibleNode = 9869;
    
    public bool allowAddLanes { get; set; } = true;
    public bool allowAddNodes { get; set; } = true;

    /// <summary>
    /// Recomputed from movingHotSpot on every read, so it yields NoHit once the drag hot spot is
    /// cleared.
    /// </summary>
    private int movingNode { get => LaneCtrl.NodeFromHit( movingHotSpot ); }
    
    /// <summary>
    /// World position of the previous mouse event during a drag. HandleMouseDown sets it, and
    /// HandleMouseMove uses it to compute the per-move delta.
    /// </summary>
    private Point lastWorldPoint = new Point( 0, 0 );
    private DrawableProxy DrawLane, DrawDirArrow;

    public LaneParameterProxy( MDXTMEMControl master ) : base( master )
    {
      DrawLane = new DrawableProxy( LaneCtrl );
      DrawDirArrow = new DrawableProxy( ChangeDirCtrl );
      DrawDirArrow.Translation = new TranslateTransform();
      DrawDirArrow.Rotation = new RotateTransform();
      DrawDirArrow.isDirty = true;
      ChangeDirCtrl.Length = 50;
    }

    /// <summary>
    /// The Contains checks make repeated Show(true) calls initialize and register each drawable
    /// only once. Show(false), or an invalid Selected key, deinitializes both drawables and
    /// deactivates the proxy.
    /// </summary>
    public void Show( bool On )
    {
      if (On && TMEMControl.Settings.TISF.validLaneKey(Selected))
      {
        if (!drawables.Contains( DrawLane ))
        {
          DrawLane.initDX3D( TMEMControl );
          drawables.Add( DrawLane );
        }
        if (!drawables.Contains( DrawDirArrow ))
        {
          DrawDirArrow.initDX3D( TMEMControl );
          drawables.Add( DrawDirArrow );
        }
        Active = true;
      }
      else
      {
        Active = false;
        DrawLane.deInitDX3D( TMEMControl );
        drawables.Remove( DrawLane );
        DrawDirArrow.deInitDX3D( TMEMControl );
        drawables.Remove( DrawDirArrow );
      }
      TMEMControl.Invalidate();
    }

    public int Selected { get; set; }

    /// <summary>
    /// Clears the selection and removes both drawables, but does not change Active.
    /// </summary>
    public void Reset()
    {
      Selected = ControlPoint.NoHit;
      DrawLane.deInitDX3D( TMEMControl );
      drawables.Remove( DrawLane );
      DrawDirArrow.deInitDX3D( TMEMControl );
      drawables.Remove( DrawDirArrow );
      TMEMControl.Invalidate();
    }

    /// <summary>
    /// Rebuilds the graph only while a valid lane is selected, so a stale Selected key never
    /// reaches Update.
    /// </summary>
    protected override void UpdateControls()
    {
      if (TMEMControl?.Settings?.TISF != null && TMEMControl.Settings.TISF.validLaneKey( Selected ))
      {
        Update( Selected );
      }
    }

    private bool isOn( System.Drawing.Point at )
    {
      int edgeHit = LaneCtrl.getHit( new Point( at.X, at.Y ), TMEMControl );
      return (0 <= edgeHit);
    }

    public override bool MouseHelpActive { get => true; }

    /// <summary>
    /// Returns help only when the cursor is on a graph handle or edge. The remove-lane text is
    /// chosen while the graph has fewer than 9 segments; otherwise the remove-node text is used if
    /// a node or edge was hit.
    /// </summary>
    public override IDictionary<string, string> HelpMouseDown( System.Drawing.Point at )
    {
      int edgeHit = LaneCtrl.getHit( new Point( at.X, at.Y ), TMEMControl );
      if (0 > edgeHit)
        return null;
      String helpStr1 = (LaneCtrl.NoOfSegments < 9 ?
        Properties.Resources.MHelp_LaneRemove :
        string.Empty);
      if (string.IsNullOrWhiteSpace( helpStr1 ))
      {
        if (0 <= LaneCtrl.NodeFromHit( edgeHit ) ||
            0 <= LaneCtrl.EdgeFromHit( edgeHit ))
        {
          helpStr1 = Properties.Resources.MHelp_LaneRemoveNode;
        }
      }
      return (string.IsNullOrWhiteSpace( helpStr1 ) ? null :
        new Dictionary<string, string>()
        {
          [String.Format( "{0} {1}",
              KeyStrings.KeyStr_MouseMiddle,
              KeyStrings.KeyStr_Click
            )] = string.Empty,
          [String.Format( "{0} {1} {2}",
              KeyStrings.KeyStr_MouseLeft,
              KeyStrings.KeyStr_Ctrl,
              KeyStrings.KeyStr_Alt
            )] = helpStr1,
          });
  }

    /// <summary>
    /// Checks hit targets in priority order: direction arrow, lane body off the graph, node handle,
    /// width marker, add-node and add-lane markers, then segment edge. The first match decides the
    /// help text.
    /// </summary>
    public override IDictionary<String, String> HelpMouseMove( System.Drawing.Point at )
    {
      Point screenPos = new Point( at.X, at.Y);
      Point worldPos = TMEMControl.ScreenToWorld( screenPos );
      int hit = DrawDirArrow.getHit( new Point( at.X, at.Y ), TMEMControl );
      if (0 == hit)
        return new Dictionary<string, string>()
        {
          [String.Format( "{0} {1}",
              KeyStrings.KeyStr_MouseLeft,
              KeyStrings.KeyStr_DoubleClick
            )] = Properties.Resources.MHelp_LaneTrafficDirection,
        };

      hit = LaneCtrl.getHit( screenPos, TMEMControl );
      LaneSettings s = (TMEMControl.Settings.TISF.validLaneKey( Selected ) ?
        TMEMControl.Settings.TISF.Lanes[Selected] : null);

      // A point on the lane surface that is not on any handle means the whole lane can be dragged.
      if (null != s && 0 > hit &&
          TMEMControl.lanesRenderer.getCalculatedLane( s ).isPointOnLane( worldPos ))
      {
        return new Dictionary<string, string>()
        {
          [String.Format( "{0} {1}",
              KeyStrings.KeyStr_MouseLeft,
              KeyStrings.KeyStr_Drag
            )] = Properties.Resources.MHelp_LanePosition,
        };
      }

      // findNode is called with hit - 1, so the node test here works on a hit index shifted by
      // one.
      if (null != s && moveLaneId != hit)
      {
        if (!s.findNode( hit - 1 ).isEmpty)
        {
          return new Dictionary<string, string>()
          {
            [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_Drag
              )] = Properties.Resources.MHelp_LanePointPosition,
          };
        }
        if (rightMarkerId == hit || leftMarkerId == hit - 2)
        {
          return new Dictionary<string, string>()
          {
            [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_Drag
                )] = Properties.Resources.MHelp_LaneWidth,
          };
        }
      }

      // Add-node markers occupy ids addNodeId down to splitLaneId + 1, one for each segment.
      int nodeHit = LaneCtrl.NodeFromHit( hit );
      if (0 <= LaneCtrl.NodeFromHit( hit ))
      {
        LaneData laneDesc = new LaneData(Selected);
        laneDesc.right = nodeHit == addRightId;

        if (nodeHit <= addNodeId && nodeHit > splitLaneId)
        {
          return new Dictionary<string, string>()
          {
            [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_DoubleClick
                )] = Properties.Resources.MHelp_AddLanePoint,
          };
        }
        if (addLeftId == nodeHit || addRightId == nodeHit)
        {
          if (laneDesc.right)
          {
            return new Dictionary<string, string>()
            {
              [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_DoubleClick
                )] = Properties.Resources.MHelp_AddLaneCreateRight,
            };
          }
          return new Dictionary<string, string>()
          {
            [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_DoubleClick
                )] = Properties.Resources.MHelp_AddLaneCreateLeft,
          };
        }
      }

      // getSegFromEdge returns null for marker edges, so help appears only over real segment
      // pieces.
      if (null != s && 0 <= LaneCtrl.EdgeFromHit( hit ))
      {
        SegData segInfo = getSegFromEdge( LaneCtrl.EdgeFromHit( hit ), s );
        if (null != segInfo)
        {
          return new Dictionary<string, string>()
          {
            [String.Format( "{0} {1}",
                KeyStrings.KeyStr_MouseLeft,
                KeyStrings.KeyStr_DoubleClick
              )] = Properties.Resources.MHelp_AddLanePoint,
          };
        }
      }
      return null;
    }

    /// <summary>
    /// Acts only while a drag started by HandleMouseDown is active, either on the lane body or on a
    /// graph node. Otherwise the event passes to the base handler.
    /// </summary>
    public override bool HandleMouseMove( MouseEventArgs e )
    {
      if (moveLaneId != movingHotSpot && ControlPoint.NoHit == movingNode ||
          !TMEMControl.Settings.TISF.validLaneKey( Selected ))
      {
        return base.HandleMouseMove( e );
      }

      LaneSettings s = TMEMControl.Settings.TISF.Lanes[Selected];

      // A lane needs at least one segment with two nodes, because width and direction are measured
      // along the first piece.
      if (0 == s.Segments.Count || 2 > s.Segments[0].Count)
        return base.HandleMouseMove( e );

      Point position = TMEMControl.ScreenToWorld( new Point( e.X, e.Y ) );
      // The delta since the last event is stored before the update, so every move sends only the
      // incremental translation.
      Vector dp = position - lastWorldPoint;
      lastWorldPoint = position;

      if (moveLaneId == movingHotSpot)
      {
        return UpdatePosition( ControlPoint.NoHit, position, dp, s, true );
      }

      LanePoint follower = s.findNode( movingNode );
      if (!follower.isEmpty)
      {
        return UpdatePosition( movingNode, position, dp, s );
      }

      // Width markers are measured against the infinite line through the first two nodes of
      // segment 0.
      if (rightMarkerId == movingNode || leftMarkerId == movingNode)
      {
        Point start = PointCalc.getPoint( s.findNode( s.Segments[0][0] ).Position );
        Point end = PointCalc.getPoint( s.findNode( s.Segments[0][1] ).Position );
        LaneData d = new LaneData( Selected, e );
        d.action = ((Keyboard.IsKeyDown( Keys.Shift ) || Keyboard.IsKeyDown( Keys.ShiftKey )) ?
            Action.SetWidthLR : // Set different width on left and right side
            Action.SetWidth );  // Set width on left and right side
        // Example: a cursor 1.5 units from the centre line gives 3.0 with SetWidth (doubled to a
        // full width). With SetWidthLR and s.Width = 4 it gives 1.5 + 2 = 3.5.
        d.width = VectorCalc.distancePointLine( position, start, end );
        d.right = (rightMarkerId == movingNode);

        if (Action.SetWidth == d.action)
          d.width *= 2.0f;

        // Don't go beyond the minimum width and clicking on the right or left side of segment
        else if (MinLaneWidth > d.width || d.right ^ VectorCalc.isRight( position, start, end ))
          return base.HandleMouseMove( e );

        else d.width += s.Width / 2.0f;

        // The request goes out on every mouse move while the marker is dragged.
        RequestExecute( d );
      }

      return base.HandleMouseMove( e );
    }

    /// <summary>
    /// Delete removes the whole selected lane, but only when no drag is in progress.
    /// </summary>
    public override bool HandleKeyDown( KeyEventArgs e )
    {
      if (ControlPoint.NoHit == movingHotSpot && Keys.Delete == e.KeyCode)
      {
        if (TMEMControl.Settings?.TISF?.validLaneKey( Selected ) ?? false)
        {
          Data d = new Data( Selected );
          d.action = Action.Remove;
          RequestExecute( d );
          return true;
        }
      }
      return base.HandleKeyDown( e );
    }

    /// <summary>
    /// The drag state is cleared elsewhere, so a new press is ignored while a hot spot is still
    /// being moved.
    /// </summary>
    public override bool HandleMouseDown( MouseEventArgs e )
    {
      if (ControlPoint.NoHit != movingHotSpot || !TMEMControl.Settings.TISF.validLaneKey( Selected ))
      {
        return base.HandleMouseDown( e );
      }

      Point position = new Point( e.X, e.Y );
      Point worldPos = TMEMControl.ScreenToWorld( position );
      lastWorldPoint = worldPos;
      int hit = LaneCtrl.getHit( position, TMEMControl );
      
      // Remove gesture: hitting the lane's first node, or the second node of a two-node first
      // segment, removes the whole lane. Other nodes and edges remove a single node.
      if (isRemoveEvent(e))
      {
        if (0 > hit)
          return base.HandleMouseDown( e );
        LaneSettings s = TMEMControl.Settings.TISF.Lanes[Selected];
        if (0 == s.Segments.Count || 2 > s.Segments[0].Count)
          return base.HandleMouseDown( e );

        if (0 <= LaneCtrl.NodeFromHit( hit ))
        {
          int nodeKey = LaneCtrl.NodeFromHit( hit );
          // Ids at or above lastPossibleNode belong to markers, which cannot be removed.
          if (nodeKey >= lastPossibleNode)
          {
            // <= do nothing, a node was not !!! hit
          }
          else if (nodeKey == s.Segments[0][0] ||
                   (nodeKey == s.Segments[0][1] && s.Segments[0].Count == 2))
          {
            // Removing either of these nodes would leave segment 0 without a usable first piece,
            // so the entire lane is deleted instead.
            LaneData d = new LaneData( Selected, e );
            d.action = Action.Remove;
            RequestExecute( d );
            return true;
          }
          else if (RemoveNode( nodeKey, s ))
            return true;
          // else <= do nothing, node cannot be removed
        }
        else if (0 <= LaneCtrl.EdgeFromHit( hit ))
        {
          SegData segInfo = getSegFromEdge( LaneCtrl.EdgeFromHit( hit ), s );

          if (null == segInfo)
            return base.HandleMouseDoubleClick( e );
          else if (RemoveNode( segInfo.nextNode, s ))
            return true;
          else if (RemoveNode( segInfo.prevNode, s ))
            return true;
          // else <= do nothing, node cannot be removed
        }
        return base.HandleMouseDown( e );
      }

      // A left press on the lane surface, when no node handle was hit, starts a whole-lane drag
      // tracked under moveLaneId.
      if (e.Button == MouseButtons.Left)
      {
        if (0 > hit || 0 > LaneCtrl.NodeFromHit( hit ))
        {
          LaneSettings s = TMEMControl.Settings.TISF.Lanes[Selected];
          if (TMEMControl.lanesRenderer.getCalculatedLane( s ).isPointOnLane( worldPos ))
            hit = moveLaneId;
        }
        if (0 > hit)
          return base.HandleMouseDown( e );

        if (moveLaneId != hit && 0 > LaneCtrl.NodeFromHit( hit ))
          return base.HandleMouseDown( e );

        if (Keyboard.IsKeyDown( Keys.ControlKey ))
        {
          // Disable moving point, when control key is pressed
          return base.HandleMouseDown( e );
        }

        // Whole-lane drags keep the screen press point as their origin; node drags use the snapped
        // hot-spot position instead.
        if (moveLaneId == hit)
        {
          orgPosition = position;
          movingHotSpot = hit;
          return true;
        }

        // getHotSpot reports whether the press was close enough to lock onto the handle; a near
        // miss returns false and no drag starts.
        bool hitOnHotSpot = false;
        Point position2 = LaneCtrl.getHotSpot( hit, out hitOnHotSpot, TMEMControl );
        if (hitOnHotSpot)
        {
          orgPosition = position2;
          movingHotSpot = hit;
          int nodeKey = LaneCtrl.NodeFromHit( hit );
          return true;
        }
        return false;
      }
      return base.HandleMouseDown( e );
    }

    /// <summary>
    /// Double-click actions: the arrow cycles traffic direction, add markers append a node or a
    /// lane, and an edge inserts a node on that piece.
    /// </summary>
    public override bool HandleMouseDoubleClick( MouseEventArgs e )
    {
      if (e.Button != MouseButtons.Left)
        return base.HandleMouseDoubleClick( e );

      if (!TMEMControl.Settings.TISF.validLaneKey( Selected ))
        return base.HandleMouseDoubleClick( e );

      Point offScreen = new Point( e.X, e.Y );
      int hit = DrawDirArrow.getHit( offScreen, TMEMControl );
      if (0 <= hit)
      {
        LaneSettings s = TMEMControl.Settings.TISF.Lanes[Selected];
        LaneSettings.LaneTrafficDirectionType newType =
          TMEMControl.Settings.TISF.getNextTrafficDirectionType( s );
        // If the next direction type equals the current one, nothing is requested and false is
        // returned.
        if (newType == s.TrafficDirectionType)
          return false;
        LaneData d = new LaneData( Selected, e );
        d.action = Action.ChangeDir;
        d.dirType = newType;
        RequestExecute( d );
        return true;
      }

      hit = LaneCtrl.getHit( offScreen, TMEMControl );
      if (0 > hit)
        return false;
      LaneSettings ls = TMEMControl.Settings.TISF.Lanes[Selected];
      if (0 == ls.Segments.Count || 2 > ls.Segments[0].Count)
        return base.HandleMouseDoubleClick( e );

      if (0 <= LaneCtrl.NodeFromHit( hit ))
      {
        bool hitOnHotSpot = false;
        Point position = LaneCtrl.getHotSpot( hit, out hitOnHotSpot, TMEMControl );

        // Add node clicked
        int nodeKey = LaneCtrl.NodeFromHit( hit );
        if (nodeKey <= addNodeId && nodeKey > splitLaneId)
        {
          SegData d = new SegData( Selected, e );
          d.action = Action.AddNode;
          d.position = TMEMControl.ScreenToWorld( position );
          // Example: marker id 9993 gives segment 9995 - 9993 = 2. The new node is appended after
          // that segment's last node, and nextNode -1 marks that no node follows it.
          d.segId = addNodeId - nodeKey;
          LaneSegment s = ls.Segments[d.segId];
          d.prevNode = s[s.Count - 1];
          d.nextNode = -1;

          RequestExecute( d );
          return true;
        }
        // addLeftId and addRightId both request a new lane; right tells the executor which side it
        // goes on.
        if (addLeftId == nodeKey || addRightId == nodeKey)
        {
          LaneData d = new LaneData( Selected, e );
          d.action = Action.AddLane;
          d.right = (addRightId == nodeKey);

          RequestExecute( d );
          return true;
        }
      }
      else if (0 <= LaneCtrl.EdgeFromHit( hit ))
      {
        SegData segInfo = getSegFromEdge( LaneCtrl.EdgeFromHit( hit ), ls );

        if (null == segInfo)
          return base.HandleMouseDoubleClick( e );

        segInfo.action = Action.AddNode;
        LaneSegment s = ls.Segments[segInfo.segId];
        
        Point start = PointCalc.getPoint( ls.findNode( segInfo.prevNode ).Position );
        Point end = PointCalc.getPoint( ls.findNode( segInfo.nextNode ).Position );
        // The inserted node is placed at the point on the clicked piece nearest the cursor, not at
        // the raw cursor position.
        segInfo.position = VectorCalc.nextPointOnSegment( TMEMControl.ScreenToWorld( offScreen ), start, end );

        RequestExecute( segInfo );

        return true;
      }
      return true;
    }

    /// <summary>
    /// A finished node or lane drag sends a Refresh with key -1 so the result is applied once after
    /// the incremental moves.
    /// </summary>
    public override bool HandleMouseUp( MouseEventArgs e )
    {
      if (moveLaneId == movingHotSpot ||
          ControlPoint.NoHit != movingNode)
      {
        RequestExecute( new Data(-1) {action = Action.Refresh });
      }
      return base.HandleMouseUp( e );
    }

    /// <summary>
    /// Holding Shift turns a node drag into a whole-lane move.
    /// </summary>
    private bool UpdatePosition( int key, Point p, Vector dp, LaneSettings s )
    {
      bool moveLane = (Keyboard.IsKeyDown( Keys.Shift ) || Keyboard.IsKeyDown( Keys.ShiftKey ));
      return UpdatePosition( key, p, dp, s, moveLane );
    }

    /// <summary>
    /// key is NoHit for whole-lane moves, and NodeData carries both the absolute position and the
    /// delta so the executor can use either.
    /// </summary>
    private bool UpdatePosition( int key, Point p, Vector dp, LaneSettings s, bool moveLane )
    {
      NodeData d = new NodeData( s.Key );
      d.action = ((moveLane) ? Action.SetLanePosition : Action.SetPosition);
      
      d.nodeKey = key;
      LanePoint limiter = LanePoint.Empty;
      Vector limitDir = new Vector();

      // For a single node that findNodeLimiters constrains, the target is passed through
      // VectorCalc.LotPointLine. This uses the line through the limiter's position along limitDir,
      // so the node stays on that line.
      if (d.action == Action.SetPosition &&
          s.findNodeLimiters( s.findNode( key ), ref limiter, ref limitDir ))
      {
        d.position = VectorCalc.LotPointLine( p, PointCalc.getPoint( limiter.Position ), limitDir );
      }
      else
      {
        d.position = p;
      }
      d.translation = dp;

      RequestExecute( d );

      return true;
    }

    /// <summary>
    /// Returns false when the node cannot be removed, so callers can try another node or fall
    /// through.
    /// </summary>
    private bool RemoveNode( int nodeKey, LaneSettings s )
    {
      Dictionary<int, int> followers = getFollowers( s );
      
      // A node that starts or ends more than one segment joins segments and is kept.
      if (followers.ContainsKey( nodeKey ) && 1 < followers[nodeKey])
        return false;

      SegData segInfo = new SegData(Selected);
      segInfo.segId = -1;

      // The scan starts at index 1 of each segment, so a segment's first node never matches here.
      for (int i = 0; i < s.Segments.Count && 0 > segInfo.segId; i++)
      {
        LaneSegment seg = s.Segments[i];
        for (int j = 1; j < seg.Count; j++)
        {
          if (seg[j] == nodeKey)
          {
            segInfo.segId = i;
            break;
          }
        }
      }
      if (-1 == segInfo.segId)
        return false;

      // If segment would have two center lane markings because of the remove do "Remove segment" instead
      segInfo.action = (s.Segments[segInfo.segId].Count < 3 ? Action.RemoveSegment : Action.RemoveNode);
      // prevNode and nextNode both hold the removed node key; segId identifies the segment that
      // contains it.
      segInfo.prevNode = segInfo.nextNode = nodeKey;
      RequestExecute( segInfo );

      return true;
    }

    /// <summary>
    /// Maps a graph edge back to its lane segment. Update numbers segment pieces consecutively, and
    /// a segment with n nodes owns n - 1 of them.
    /// </summary>
    private SegData getSegFromEdge( int edge, LaneSettings s )
    {
      KeyValuePair<int, int> segInfo = LaneCtrl.getSegmentNodes( edge );
      // Edges to marker ids (above lastPossibleNode) have no lane segment, so the result is null.
      if (0 > segInfo.Key || lastPossibleNode < segInfo.Key ||
          0 > segInfo.Value || lastPossibleNode < segInfo.Value)
      {
        return null;
      }

      SegData d = new SegData(Selected);
      d.segId = 0;
      // Example: segments with 3 and 4 nodes own edges 0–1 and 2–4. Edge 3 is past 2 edges,
      // leaving 1, which lies inside segment 1.
      while (edge >= s.Segments[d.segId].Count - 1)
      {
        edge -= s.Segments[d.segId].Count - 1;
        d.segId++;
      }

      d.prevNode = segInfo.Key;
      d.nextNode = segInfo.Value;

      return d;
    }

    /// <summary>
    /// Counts, for each node, how many segment starts and ends fall on it. A node that ends one
    /// segment and starts another gets 2; a segment that begins and ends on the same node adds 2 to
    /// it.
    /// </summary>
    private static Dictionary<int, int> getFollowers( LaneSettings s )
    {
      Dictionary<int, int> result = new Dictionary<int, int>();
      foreach (LaneSegment seg in s.Segments)
      {
        int firstNode = seg[0];
        if (result.ContainsKey( firstNode ))
          result[firstNode]++;
        else
          result[firstNode] = 1;

        int lastNode = seg[seg.Count - 1];
        if (result.ContainsKey( lastNode ))
          result[lastNode]++;
        else
          result[lastNode] = 1;
      }
      return result;
    }

    /// <summary>
    /// Rebuilds the control graph in screen coordinates from the lane's current settings. It has to
    /// run again after any view or lane change, because every handle position is a converted world
    /// point.
    /// </summary>
    private void Update( int id )
    {
      LaneSettings s = TMEMControl.Settings.TISF.Lanes[id];

      // All edges are dropped and re-added below, so edge ids stay consecutive and match what
      // getSegFromEdge expects.
      LaneCtrl.removeAllSeg();
      if(0 >= s.Segments.Count)
      {
        LaneCtrl.RemoveAll();
        return;
      }

      // Existing node control points are reused; only ids missing from the lane's nodes are
      // removed, and new ones are created Fixed. Marker ids above lastPossibleNode are left alone.
      HashSet<int> toRemove = new HashSet<int>();

      foreach (int cpId in LaneCtrl.IDs)
      {
        if (cpId <= lastPossibleNode)
          toRemove.Add( cpId );
      }

      foreach (LanePoint p in s.Nodes)
      {
        if (!toRemove.Remove( p.Key ))
          LaneCtrl.createCP( p.Key ).state = ControlPoint.States.Fixed;
      }

      foreach (int cpId in toRemove)
      {
        LaneCtrl.removeCP( cpId );
      }

      foreach (LanePoint p in s.Nodes)
      {
        LaneCtrl.getCP( p.Key ).point = TMEMControl.WorldToScreen( PointCalc.getPoint( p.Position ) );
      }

      int edgeId = 0;
      
      // Unit screen direction of the last piece of each segment, keyed by its end node. Segments
      // that share an end node keep only one entry.
      Dictionary<int,Vector> lastPieceDir = new Dictionary<int, Vector>();

      foreach (LaneSegment seg in s.Segments)
      {
        int count = seg.Count;
        if(2 <= count)
        {
          for (int k = 1; k < count; k++)
          {
            LaneCtrl.addSeg( edgeId++, seg[k - 1], seg[k] );
          }

          int lastId = seg[count - 1];
          Vector dir = LaneCtrl.getCP( lastId ).point - LaneCtrl.getCP( seg[count - 2] ).point;
          dir.Normalize();
          lastPieceDir[lastId] = dir;
        }
      }

      Dictionary<int, int> followers = getFollowers( s );
    
      ControlPoint cPoint;
      // The width markers are created once and reused on later updates.
      cPoint = LaneCtrl.getCP( leftMarkerId );
      if (null == cPoint)
      {
        cPoint = LaneCtrl.createCP( leftMarkerId );
        cPoint.state = ControlPoint.States.Fixed;
      }
      cPoint = LaneCtrl.getCP( rightMarkerId );
      if (null == cPoint)
      {
        cPoint = LaneCtrl.createCP( rightMarkerId );
        cPoint.state = ControlPoint.States.Fixed;
      }

      if (allowAddLanes)
      {
        LaneCtrl.createCP( addLeftId );
        LaneCtrl.createCP( addRightId );
      }

      if (allowAddNodes)
      {
        LaneCtrl.createCP( addNodeId );
      }

      // Segment markers
      int i = 0;
      // A segment end that other segments also use gets no add-node marker. A node used four or
      // more times gets no 9981-based marker.
      foreach (LaneSegment seg in s.Segments)
      {
        int followerCount = followers[seg[seg.Count - 1]];
        if (1 >= followerCount)
        {
          if (allowAddNodes)
          {
            LaneCtrl.createCP( addNodeId - i );
          }
        }
        else LaneCtrl.removeCP( addNodeId - i );

        if (followerCount < 4)
        {
          LaneCtrl.createCP( 9981 - i );
        }
        else LaneCtrl.removeCP( 9981 - i );

        // The split marker depends on how many segments use the lane's first node.
        if (0 == i)
        {
          // splitMarker
          followerCount = followers[seg[0]];
          if (followerCount < 4)
          {
            LaneCtrl.createCP( splitLaneId );
          }
          else LaneCtrl.removeCP( splitLaneId );
        }
        i++;
      }
      // Markers for segment indexes the lane no longer has are removed, up to MaxSegments.
      while (i < MaxSegments)
      {
        LaneCtrl.removeCP( 9981 - i );
        LaneCtrl.removeCP( addNodeId - i );
        i++;
      }

      LaneSegment s0 = s.Segments[0];
      // Everything below needs a first piece with two nodes; without one, the arrow and markers
      // keep their old positions.
      if (2 > s0.Count) return;

      int startPos = s0[0];
      Point start = PointCalc.getPoint( s.findNode( startPos ).Position );
      Point end = PointCalc.getPoint( s.findNode( s0[1] ).Position );
      // The arrow sits at the screen midpoint of the first piece.
      Point mid = TMEMControl.WorldToScreen( start + ((end - start) / 2.0f) );
      DrawDirArrow.Translation.X = mid.X;
      DrawDirArrow.Translation.Y = mid.Y;
      Point startOnScreen = TMEMControl.WorldToScreen( start );
      // The angle is measured clockwise from screen up. Example: mid directly to the right of
      // start gives atan2(dx, 0) = 90 degrees.
      DrawDirArrow.Rotation.Angle = Basic.BaseAngle.Rad2Deg( Math.Atan2( mid.X - startOnScreen.X, startOnScreen.Y - mid.Y ) );
      // The BD variants share an arrow style with their plain direction types.
      switch (s.TrafficDirectionType)
      {
        case LaneSettings.LaneTrafficDirectionType.BothDirections:
          ChangeDirCtrl.Style = SimpleArrow.EndType.ArrowOnBoth;
          break;

        case LaneSettings.LaneTrafficDirectionType.ToEndPoint:
        case LaneSettings.LaneTrafficDirectionType.ToEndPointBD:
          ChangeDirCtrl.Style = SimpleArrow.EndType.ArrowOnEnd;
          break;

        case LaneSettings.LaneTrafficDirectionType.ToStartPoint:
        case LaneSettings.LaneTrafficDirectionType.ToStartPointBD:
          ChangeDirCtrl.Style = SimpleArrow.EndType.ArrowOnStart;
          break;
      }
      DrawDirArrow.isDirty = true;

      // Right and left marker
      Vector vecRight = VectorCalc.getNormal( (end - start) ) * 0.5f * s.Width;
      // vecRight is half the lane width in world units; oneMeterRight is a screen-space normal
      // scaled to MarkerPixelDistance pixels.
      Vector oneMeterRight =
          VectorCalc.getNormal( TMEMControl.WorldToScreen( end ) - TMEMControl.WorldToScreen( start ) )
          * MarkerPixelDistance;
      
      cPoint = LaneCtrl.getCP( rightMarkerId );
      // The width markers lie half a width to either side of the first node, so dragging them
      // measures distance from the centre line.
      cPoint.point = TMEMControl.WorldToScreen( start + vecRight );

      cPoint = LaneCtrl.getCP( leftMarkerId );
      cPoint.point = TMEMControl.WorldToScreen( start - vecRight );
      LaneCtrl.addSeg( edgeId++, startPos, rightMarkerId );
      LaneCtrl.addSeg( edgeId++, startPos, leftMarkerId );
      
      // Each add-lane marker is pulled MarkerPixelDistance pixels back from its width marker
      // toward the centre line.
      int j = addRightId;
      if (allowAddLanes)
      {
        cPoint = LaneCtrl.getCP( j );
        cPoint.point = TMEMControl.WorldToScreen( start + vecRight ) - oneMeterRight;
        cPoint = LaneCtrl.getCP( addLeftId );
        cPoint.point = TMEMControl.WorldToScreen( start - vecRight ) + oneMeterRight;
        LaneCtrl.addSeg( edgeId++, rightMarkerId, j );
        LaneCtrl.addSeg( edgeId++, leftMarkerId, addLeftId );
      }
      j = addNodeId;
      // Add-node markers sit MarkerPixelDistance pixels beyond segment ends, continuing the last
      // piece's direction. Ids count down from addNodeId with each dictionary entry, and markers
      // removed earlier are skipped.
      foreach (KeyValuePair<int, Vector> kvp in lastPieceDir)
      {
        ControlPoint p = LaneCtrl.getCP( j );
        if (null != p)
        {
          p.point = LaneCtrl.getCP( kvp.Key ).point + (kvp.Value * MarkerPixelDistance);
          LaneCtrl.addSeg( edgeId++, kvp.Key, j );
        }
        j--;
      }

      // Split and 9981-based markers are offset at 45 degrees from their anchor's direction, so
      // they do not cover the add-node and add-lane markers.
      RotateTransform add45 = new RotateTransform( 45.0f );

      // Split marker
      if (null != LaneCtrl.getCP( splitLaneId ))
      {
        // The split marker is placed beside the first node, using the rotated inward normal.
        LaneCtrl.getCP( splitLaneId ).point =
          LaneCtrl.getCP( startPos ).point + (Vector)add45.Transform( (Point)(-oneMeterRight) );
        LaneCtrl.addSeg( edgeId++, startPos, splitLaneId );
      }

      // Same placement as the add-node loop, but rotated 45 degrees and using ids counting down
      // from 9981.
      j = 9981;
      foreach (KeyValuePair<int, Vector> kvp in lastPieceDir)
      {
        ControlPoint p = LaneCtrl.getCP( j );
        if (null != p)
        {
          p.point = LaneCtrl.getCP( kvp.Key ).point + ((Vector)add45.Transform( (Point)(kvp.Value * MarkerPixelDistance) ));
          LaneCtrl.addSeg( edgeId++, kvp.Key, j );
        }
        j--;
      }

      CalculatedLane calcedLane = TMEMControl.lanesRenderer.getCalculatedLane( s );

      // Covers ids splitLaneId down to addMLineId + 1, which includes the split marker and every
      // 9981-based marker, and sets the existing ones to Normal combined with Fixed.
      for (j = splitLaneId; j > addMLineId; j--)
      {
        if (null != LaneCtrl.getCP( j ))
        {
          LaneCtrl.getCP( j ).state = ControlPoint.States.Normal | ControlPoint.States.Fixed;
        }
      }

    }
  }
}
