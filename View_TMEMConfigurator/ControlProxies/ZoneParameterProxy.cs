/*
 * Turns mouse and keyboard input on the selected zone into request objects that describe edits,
 * and keeps a graph of screen-space control points and segments in step with that zone's node
 * list. Update rebuilds the graph from tisf.Zones[Selected]: one control point per node, two width
 * markers beside the first node, and an optional add-node handle beyond the last node. The mouse
 * handlers hit-test that graph and record the grabbed id in movingHotSpot. While dragging, each
 * move sends a Data subclass through RequestExecute, and this class does not write zone settings
 * itself. The help methods first send a MouseHelp query and choose their text by whether a handler
 * set Trigger.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

#endregion

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies {
	public class ZoneParameterProxy : BaseZonesProxy {
		#region public types

		/// <summary>
		/// Kinds of edit or query carried in Data.action; both Data constructors set reaction to
		/// Idle.
		/// </summary>
		public enum Action {
			SetPosition,
			SetZonePosition,
			SetPositionOnLane,
			SetZonePositionOnLane,
			SetWidth,
			SetWidthLR,
			AddNode,
			RemoveNode,
			Remove,
			Refresh,
			Idle,
			MouseHelp
		}

		/// <summary>
		/// Mouse event arguments that also carry the zone key and the requested action; button,
		/// clicks, coordinates and delta are copied from the source event, and the id-only
		/// constructor uses no button and zero coordinates.
		/// </summary>
		public class Data : MouseEventArgs {
			public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta) {
				this.reaction = Action.Idle;
				this.key = id;
			}

			public Data(int id) : base(MouseButtons.None, 0, 0, 0, 0) {
				this.reaction = Action.Idle;
				this.key = id;
			}

			public Action action { get; set; }
			public int key { get; set; }
			public Action reaction { get; set; }
		}

		/// <summary>
		/// Used for MouseHelp queries: after RequestExecute, Trigger tells the help methods whether
		/// a handler claimed the hit, which switches them to the handler-specific help texts.
		/// </summary>
		public class QuerryData : Data {
			public QuerryData(int id, MouseEventArgs ma) : base(id, ma) { }
			public QuerryData(int id) : base(id, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) { }
			public bool Trigger { get; set; }
		}

		/// <summary>
		/// For free zones, position and translation are world point and vector; for lane-attached
		/// zones they hold lane offsets in X with Y fixed at 0; nodeKey is a node index, or NoHit
		/// for a whole-zone move.
		/// </summary>
		public class NodeData : Data {
			public NodeData(int id, MouseEventArgs ma) : base(id, ma) { }
			public NodeData(int id) : base(id) { }
			public System.Windows.Point position { get; set; }
			public System.Windows.Vector translation { get; set; }
			public int nodeKey { get; set; }
		}

		/// <summary>
		/// prevNode and nextNode are the segment ends for AddNode (nextNode is -1 when appending
		/// after the last node); for RemoveNode both hold the same node index.
		/// </summary>
		public class SegData : Data {
			public SegData(int id, MouseEventArgs ma) : base(id, ma) { }
			public SegData(int id) : base(id, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) { }
			public System.Windows.Point position { get; set; }
			public int prevNode { get; set; }
			public int nextNode { get; set; }
		}

		/// <summary>
		/// width is the full width for SetWidth, or a one-side value for SetWidthLR, where right
		/// names the side being dragged.
		/// </summary>
		public class ZoneData : Data {
			public ZoneData(int id, MouseEventArgs ma) : base(id, ma) { }
			public ZoneData(int id) : base(id, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)) { }
			public double width { get; set; }
			public bool right { get; set; }
		}

		#endregion

		#region public constant

		/// <summary>
		/// Node indices must stay below MaxNodes; lastPossibleNode (127) bounds both node removal
		/// and the segment endpoints accepted by getSegFromEdge.
		/// </summary>
		public const int MaxNodes = 128;
		public const float MinZoneLength = 0.5f;
		public const float MinZoneWidth = 0.1f;

		#endregion

		#region private types
		/// <summary>
		/// Recomputed from movingHotSpot on every read, so any change to movingHotSpot changes it
		/// at once.
		/// </summary>
		private int movingNode {
			get {
				return ZoneCtrl.NodeFromHit(movingHotSpot);
			}
		}
		#endregion

		#region private constant

		/// <summary>
		/// Screen pixels between the last node and the add-node handle, measured along the last
		/// segment's direction.
		/// </summary>
		private const int MarkerPixelDistance = 30;
		/// <summary>
		/// Both ids lie far above the node range 0..127, so they cannot collide with node indices;
		/// moveZoneId is not a control point and is only assigned when the zone body is clicked.
		/// </summary>
		private const int addNodeId = 9995;
		private const int moveZoneId = 9994;
		private const int lastPossibleNode = MaxNodes - 1;
		#endregion

		#region private attributes

		/// <summary>
		/// Renders ZoneCtrl; it is in drawables only while the zone is shown.
		/// </summary>
		private DrawableProxy DrawZone;
		private Graph ZoneCtrl = new Graph();

		#endregion
		#region public attributes

		/// <summary>
		/// These flags decide both which control points Update makes visible and which hits
		/// HandleMouseDown will grab.
		/// </summary>
		public bool allowAddNodes { get; set; } = true;
		public bool allowWidth { get; set; } = true;
		public bool allowFreePosition { get; set; } = true;
		public bool allowAttachPosition { get; set; } = true;
		public bool allowAttachRange { get; set; } = true;
		#endregion
		/// <summary>
		/// World position of the previous mouse event in a drag; reset on mouse down and on every
		/// move, so dp is a per-event delta, not the total since the press.
		/// </summary>
		private System.Windows.Point lastWorldPoint = new System.Windows.Point();

		public ZoneParameterProxy(MDXTMEMControl master) : base(master) {
			DrawZone = new DrawableProxy(ZoneCtrl);
		}

		/// <summary>
		/// The Contains check keeps DrawZone from being initialised and added twice; switching off,
		/// or an invalid selection, deinitialises and removes it.
		/// </summary>
		public void Show(bool On) {
			if (On && tisf.validZoneKey(Selected)) {
				if (!drawables.Contains(DrawZone)) {
					DrawZone.initDX3D(TMEMControl);
					drawables.Add(DrawZone);
				}
				Active = true;
			} else {
				Active = false;
				DrawZone.deInitDX3D(TMEMControl);
				drawables.Remove(DrawZone);
			}
			TMEMControl.Invalidate();
		}

		public int Selected { get; set; }

		/// <summary>
		/// Setting Selected to NoHit makes UpdateControls skip rebuilding the graph until a valid
		/// zone is selected again.
		/// </summary>
		public void Reset() {
			Selected = ControlPoint.NoHit;
			DrawZone.deInitDX3D(TMEMControl);
			drawables.Remove(DrawZone);
			TMEMControl.Invalidate();
		}

		/// <summary>
		/// Rebuilds only when tisf exists and the selection is valid; otherwise the graph keeps its
		/// last state.
		/// </summary>
		protected override void UpdateControls() {
			if (null != tisf && tisf.validZoneKey(Selected)) {
				Update(Selected);
			}
		}

		#region overrides from BaseZonesProxy

		#region help

		public override bool MouseHelpActive {
			get { return true; }
		}

		/// <summary>
		/// Without a handler claiming the query, the help offers zone removal when the graph has
		/// fewer than 5 segments, else node removal when a node or edge is hit; a claimed query
		/// yields no help.
		/// </summary>
		public override System.Collections.Generic.IDictionary<string, string> HelpMouseDown(System.Drawing.Point at) {
			int hit = ZoneCtrl.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
			if (hit < 0) return null;
			var data = new QuerryData(hit, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
			data.action = Action.MouseHelp;
			RequestExecute(data);
			if (!data.Trigger) {
				// Example: a two-node free zone has 1 connecting segment, 2 marker segments and 1
				// add-node segment, 4 in all, so the zone-removal text is shown.
				var helpText = ZoneCtrl.NoOfSegments < 5 ? TMEMConfigurator.Properties.Resources.MHelp_ZoneRemove : string.Empty;
				if (string.IsNullOrWhiteSpace(helpText)) {
					if (0 <= ZoneCtrl.NodeFromHit(hit) || 0 <= ZoneCtrl.EdgeFromHit(hit)) {
						helpText = TMEMConfigurator.Properties.Resources.MHelp_ZoneRemoveNode;
					}
				}
				if(string.IsNullOrWhiteSpace(helpText)) return null;
				return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {WPF.Controls.Properties.Resources.KeyStr_Click}", string.Empty },
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Ctrl} {WPF.Controls.Properties.Resources.KeyStr_Alt}", helpText },
				};
			}
			data.Trigger = false;
			return null;
		}


		/// <summary>
		/// Hover help. When no node is under the cursor, a point within half the zone width of the
		/// node polyline, projecting inside it, counts as the zone body (moveZoneId).
		/// </summary>
		public override System.Collections.Generic.IDictionary<string, string> HelpMouseMove(System.Drawing.Point at) {
			var point = new System.Windows.Point(at.X, at.Y);
			var world = TMEMControl.ScreenToWorld(point);
			var lane = tisf.Zones[Selected];
			var nodes = getNodes(lane);
			int hit = ZoneCtrl.getHit(point, TMEMControl);
			// If not found a control node, see if mouse is hovering over lane center
			if (hit < 0 || ZoneCtrl.NodeFromHit(hit) < 0) {
				// Example: for a zone width of 3, a cursor up to 1.5 world units from the polyline
				// is over the body.
				if (VectorCalc.distancePointToSegment(world, nodes) <= 0.5 * lane.getWidth(tisf)) {
					double f = VectorCalc.factorPointOnSegment(world, nodes);
					if (f >= 0 && f < 1) {
						hit = moveZoneId;
					}
				}
			}
			if (hit < 0) return null;
			var data = new QuerryData(hit, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
			data.action = Action.MouseHelp;
			RequestExecute(data);
			// A claimed query means a handler governs this zone, so lane-style texts are shown;
			// otherwise the free-editing texts below apply.
			if (data.Trigger) {
				if (hit == moveZoneId) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZonePositionLane },
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseRight} {WPF.Controls.Properties.Resources.KeyStr_Click}", TMEMConfigurator.Properties.Resources.MHelp_ZoneMenu },
					};
				} else if ((hit == rightMarkerId) || (hit == leftMarkerId)) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZoneWidth },
					};
				} else if (hit <= nodes.Length) {// mouse hit a zone node
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZoneLength },
					};
				}
			} else {//without handler
				// Edges suggest adding a point only while the zone has fewer than 8 nodes.
				if (nodes.Length < 8 && 0 <= ZoneCtrl.EdgeFromHit(hit)) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_DoubleClick}", TMEMConfigurator.Properties.Resources.MHelp_AddZonePoint },
					};
				}
				if (hit == moveZoneId) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZonePosition },
					};
				} else if ((hit == rightMarkerId) || (hit == leftMarkerId)) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZoneWidth },
					};
				} else if (hit <= nodes.Length) {// mouse hit a zone node
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Drag}", TMEMConfigurator.Properties.Resources.MHelp_ZonePointPosition },
					};
				}
				// Node hits not matched above, such as the add-node handle, suggest adding a point
				// while there are at most 8 nodes.
				var nodeKey = ZoneCtrl.NodeFromHit(hit);
				if (nodes.Length <= 8 && 0 <= nodeKey) {
					return new Dictionary<string, string> {
					{ $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_DoubleClick}", TMEMConfigurator.Properties.Resources.MHelp_AddZonePoint },
					};
				}
			}
			return null;
		}
		#endregion

		#region no default mouse handler

		/// <summary>
		/// Delete removes the selected zone, but only when nothing is being dragged.
		/// </summary>
		public override bool HandleKeyDown(KeyEventArgs e) {
			if (ControlPoint.NoHit == movingHotSpot) {
				if (!tisf.validZoneKey(Selected)) return base.HandleKeyDown(e);

				if (e.KeyCode == Keys.Delete) {
					var data = new Data(Selected);
					data.action = Action.Remove;
					RequestExecute(data);
					return true;
				}
			}
			return base.HandleKeyDown(e);
		}


		/// <summary>
		/// Acts only during a drag: moveZoneId moves the whole zone, node indices below the node
		/// count move that node, and the width markers change the width.
		/// </summary>
		public override bool HandleMouseMove(MouseEventArgs e) {
			if (0 > movingHotSpot || !tisf.validZoneKey(Selected)) return base.HandleMouseMove(e);
			var zs = tisf.Zones[Selected];
			var nodes = getNodes(zs);
			if (null == nodes) return base.HandleMouseMove(e);

			var wp = TMEMControl.ScreenToWorld(new System.Windows.Point(e.X, e.Y));
			var dp = wp - lastWorldPoint;
			lastWorldPoint = wp;
			if (movingHotSpot == moveZoneId) return UpdatePosition(ControlPoint.NoHit, wp, dp, zs, true);

			if (ControlPoint.NoHit == movingNode) {
				// When the grabbed id no longer maps to a node, ids above the node count are
				// clamped to nodes.Length and the lookup is retried; if it still fails, the move
				// is ignored.
				if (movingHotSpot > nodes.Length) movingHotSpot = nodes.Length;
				if (ControlPoint.NoHit == movingNode) return base.HandleMouseMove(e);
			}
				
			if (movingNode < nodes.Length) return UpdatePosition(movingNode, wp, dp, zs);

			if (allowWidth) {
				if ((movingNode == rightMarkerId) || (movingNode == leftMarkerId)) {
					// Width is the cursor's distance to the infinite line through the first two
					// nodes, the same line the markers are placed on in Update.
					System.Windows.Point p1 = nodes[0], p2 = nodes[1]; ;
					var data = new ZoneData(Selected, e);
					data.action = Keyboard.IsKeyDown(Keys.Shift) || Keyboard.IsKeyDown(Keys.ShiftKey) ? Action.SetWidthLR : Action.SetWidth;
					data.width = VectorCalc.distancePointLine(wp, p1, p2);
					data.right = movingNode == rightMarkerId;
					// Example: with the cursor 1.2 units from the line, SetWidth sends 2.4
					// (symmetric); SetWidthLR with a zone width of 3 sends 1.2 + 1.5 = 2.7, and is
					// skipped below 0.1 or when the cursor is on the other side from its marker.
					if (data.action == Action.SetWidth) {
						data.width *= 2;
					} else {
						if (data.width < MinZoneWidth || data.right ^ VectorCalc.isRight(wp, p1, p2)) return base.HandleMouseMove(e);
						data.width += zs.getWidth(tisf) / 2;
					}

					RequestExecute(data);
				}
			}
			return base.HandleMouseMove(e);
		}

		/// <summary>
		/// Ignored while a drag is running. A remove gesture on node 0, or on node 1 of a two-node
		/// zone, removes the whole zone; other nodes are removed one by one, and an edge hit
		/// removes its next node.
		/// </summary>
		public override bool HandleMouseDown(MouseEventArgs e) {
			if (ControlPoint.NoHit != movingHotSpot || !tisf.validZoneKey(Selected)) return base.HandleMouseDown(e);
			var point = new System.Windows.Point(e.X, e.Y);
			var world = TMEMControl.ScreenToWorld(point);
			lastWorldPoint = world;
			int hit = ZoneCtrl.getHit(point, TMEMControl);
			var s = tisf.Zones[Selected];
			var nodes = getNodes(s);
			if (null == nodes) return base.HandleMouseDown(e);

			if (isRemoveEvent(e)) {
				if (hit < 0) return base.HandleMouseDown(e);

				// check if hit is close to a node (no line segment hit)
				if (0 <= ZoneCtrl.NodeFromHit(hit)) {
					int n = ZoneCtrl.NodeFromHit(hit);
					if (n < lastPossibleNode) {
						// if hit is the last node -> remove Zone
						if (0 == n || (1 == n && 2 == nodes.Length)) {
							var data = new ZoneData(Selected, e);
							data.action = Action.Remove;
							RequestExecute(data);
							return true;
						} else if (RemoveNode(n, s)) return true;
					}
				} else if (0 <= ZoneCtrl.EdgeFromHit(hit)) {
					var data = getSegFromEdge(ZoneCtrl.EdgeFromHit(hit));
					if (null == data) return base.HandleMouseDoubleClick(e);
					if (RemoveNode(data.nextNode, s)) return true;
					if (RemoveNode(data.prevNode, s)) return true;
				}
				return base.HandleMouseDown(e);
			} else if (e.Button == MouseButtons.Left) {
				// if no hit, check if mouse is hovering over lane center
				if (hit < 0 || ZoneCtrl.NodeFromHit(hit) < 0) {
					if (VectorCalc.distancePointToSegment(world, nodes) <= 0.5 * s.getWidth(tisf)) {
						double f = VectorCalc.factorPointOnSegment(world, nodes);
						if (f >= 0 && f < 1) {
							hit = moveZoneId;
						}
					}
				}
				if (hit < 0) return base.HandleMouseDown(e);
				// Edge hits are not draggable and fall through to the base handler.
				if (hit != moveZoneId && 0 > ZoneCtrl.NodeFromHit(hit)) return base.HandleMouseDown(e);
				if (hit == moveZoneId) {
					orgPosition = point;
					movingHotSpot = hit;
					return true;
				}
				if (!allowWidth) {
					if ((hit == rightMarkerId) || (hit == leftMarkerId)) {
						return base.HandleMouseDown(e);
					}
				}
				// Permission checks: on a lane, id 0 is the attach position and ids from 1 below
				// addNodeId are the range; for a free zone every id below addNodeId needs
				// allowFreePosition; the add-node handle passes all three.
				if (!allowAttachRange && tisf.validLaneKey(s.Lane) && hit < addNodeId && hit > 0) return base.HandleMouseDown(e);
				if (!allowAttachPosition && tisf.validLaneKey(s.Lane) && hit == 0) return base.HandleMouseDown(e);
				if (!allowFreePosition && !tisf.validLaneKey(s.Lane) && hit < addNodeId) return base.HandleMouseDown(e);
					
				bool ch;
				// ch tells whether the control point can be grabbed; if it can, the drag starts
				// and the cursor is moved onto the point. If not, false is returned without
				// calling the base handler.
				var pc = ZoneCtrl.getHotSpot(hit, out ch, TMEMControl);
				if (ch) {
					orgPosition = pc;
					movingHotSpot = hit;
					SetCursorPos(pc);
					return true;
				}
				return false;
			}
			return base.HandleMouseDown(e);
		}

		/// <summary>
		/// The add-node handle appends a node at the handle's world position after the last node;
		/// an edge hit inserts a node at the closest point on that segment. Other hits still return
		/// true, so the base handler is not called.
		/// </summary>
		public override bool HandleMouseDoubleClick(MouseEventArgs e) {
			if (e.Button != MouseButtons.Left || !tisf.validZoneKey(Selected)) return base.HandleMouseDoubleClick(e);

			var point = new System.Windows.Point(e.X, e.Y);
			var s = tisf.Zones[Selected];
			var nodes = getNodes(s);
			if (null == nodes) return base.HandleMouseDoubleClick(e);

			int hit = ZoneCtrl.getHit(point, TMEMControl);
			if (0 > hit) return false;
			int nodeKey = ZoneCtrl.NodeFromHit(hit);
			if (0 <= nodeKey) {
				bool ch;
				var pc = ZoneCtrl.getHotSpot(hit, out ch, TMEMControl);
				if (nodeKey == addNodeId) {
					var data = new SegData(Selected, e);
					data.action = Action.AddNode;
					data.position = TMEMControl.ScreenToWorld(pc);
					data.prevNode = nodes.Length - 1;
					data.nextNode = -1;
					RequestExecute(data);
					return true;
				}
			} else if (0 <= ZoneCtrl.EdgeFromHit(hit)) {
				var data = getSegFromEdge(ZoneCtrl.EdgeFromHit(hit));
				if (null == data) return base.HandleMouseDoubleClick(e);

				data.action = Action.AddNode;
				System.Windows.Point p1 = nodes[data.prevNode], p2 = nodes[data.nextNode];
				data.position = VectorCalc.nextPointOnSegment(TMEMControl.ScreenToWorld(point), p1, p2);
				RequestExecute(data);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Ends a zone or node drag with a Refresh request whose key is -1.
		/// </summary>
		public override bool HandleMouseUp(MouseEventArgs e) {
			if (movingHotSpot == moveZoneId || ControlPoint.NoHit != movingNode) {
				RequestExecute(new Data(-1) { action = Action.Refresh });
			}
			return base.HandleMouseUp(e);
		}
		#endregion

		#endregion

		#region private methods

		/// <summary>
		/// Holding Shift while dragging a node turns it into a whole-zone move.
		/// </summary>
		private bool UpdatePosition(int key, System.Windows.Point p, System.Windows.Vector dp, ZoneSettings zs) {
			bool moveZone = Keyboard.IsKeyDown(Keys.Shift) || Keyboard.IsKeyDown(Keys.ShiftKey);
			return UpdatePosition(key, p, dp, zs, moveZone);
		}
		/// <summary>
		/// On a lane, points are turned into scalar offsets along the calculated lane. Example:
		/// offsets 10.0 for p and 10.4 for p + dp give position (10.0, 0) and translation (0.4, 0).
		/// False is returned only when the lane cannot be calculated.
		/// </summary>
		private bool UpdatePosition(int key, System.Windows.Point p, System.Windows.Vector dp, ZoneSettings zs, bool moveZone) {
			var data = new NodeData(zs.Key);
			if (tisf.validLaneKey(zs.Lane)) {
				var lane = TMEMControl.lanesRenderer.getCalculatedLane(tisf.Lanes[zs.Lane]);
				if (null == lane) return false;
				data.action = moveZone ? Action.SetZonePositionOnLane : Action.SetPositionOnLane;
				data.position = new System.Windows.Point(lane.OffsetPointOnLane(p), 0);
				data.translation = new System.Windows.Vector(lane.OffsetPointOnLane(p + dp) - data.position.X, 0);
			} else {
				data.action = moveZone ? Action.SetZonePosition : Action.SetPosition;
				data.position = p;
				data.translation = dp;
			}
			data.nodeKey = key;
			RequestExecute(data);
			return true;
		}

		/// <summary>
		/// Always returns true once the request is sent, so callers treat every removal attempt as
		/// handled.
		/// </summary>
		private bool RemoveNode(int nodeKey, ZoneSettings s) {
			var data = new SegData(Selected);
			data.action = Action.RemoveNode;
			data.prevNode = data.nextNode = nodeKey;
			RequestExecute(data);
			return true;
		}

		/// <summary>
		/// Rejects segments whose endpoints fall outside 0..127; the add-node segment fails this
		/// because addNodeId is 9995.
		/// </summary>
		private SegData getSegFromEdge(int edge) {
			var ps = ZoneCtrl.getSegmentNodes(edge);
			if (ps.Key < 0 || ps.Key > lastPossibleNode
				|| ps.Value < 0 || ps.Value > lastPossibleNode) return null;
			return new SegData(Selected) { prevNode = ps.Key, nextNode = ps.Value };
		}

		/// <summary>
		/// Rebuilds the graph for zone id. Segments are cleared first, and control points with ids
		/// at or above the node count are dropped, including the add-node handle, which is
		/// recreated below if still allowed.
		/// </summary>
		private void Update(int id) {
			var zs = tisf.Zones[id];
			ZoneCtrl.removeAllSeg();
			var nodes = getNodes(zs);
			if (null == nodes) {
				ZoneCtrl.RemoveAll();
				return;
			}
			// adjust controlpoints
			var keys = ZoneCtrl.IDs.ToList();
			keys.Remove(leftMarkerId);
			keys.Remove(rightMarkerId);
			foreach (var key in keys) {
				if (key >= nodes.Length) {
					ZoneCtrl.removeCP(key);
				}
			}
			// position and state of controlpoints
			bool IsAttachedToLane = tisf.validLaneKey(zs.Lane);
			for (int i = 0; i < nodes.Length; i++) {
				ZoneCtrl.createCP(i);
				var c = ZoneCtrl.getCP(i);
				c.point = TMEMControl.WorldToScreen(nodes[i]);
				// A hidden node cannot be grabbed. On a lane only the first node (attach position)
				// and last node (range end) may be shown, each gated by its own flag.
				var state = ControlPoint.States.Hidden;
				if (IsAttachedToLane) {
					// first control node not movable when attached to lane
					if (allowAttachPosition && i == 0) state = ControlPoint.States.Normal;
					// last control node not movable in z when attached to lane
					if (allowAttachRange && i == nodes.Length - 1) state = ControlPoint.States.Normal;
				} else if (allowFreePosition) {
					state = ControlPoint.States.Normal;
				}
				c.state = state;
			}
			int segNo = 0;
			// create connecting segments
			for (int i = 1; i < nodes.Length; i++) {
				ZoneCtrl.addSeg(segNo++, i - 1, i);
			}
			int lead = nodes.Length - 1;
			// Direction of the last segment in screen space; this and nodes[1] below assume at
			// least two nodes.
			var dir = ZoneCtrl.getCP(lead).point - ZoneCtrl.getCP(nodes.Length - 2).point;
			dir.Normalize();
			{
				ControlPoint c;
				c = ZoneCtrl.getCP(leftMarkerId);
				// Markers are created only once, so their visibility follows allowWidth as it was
				// when they were first made.
				if (null == c) {
					c = ZoneCtrl.createCP(leftMarkerId);
					c.state = allowWidth ? ControlPoint.States.Normal : ControlPoint.States.Hidden;
				}
				c = ZoneCtrl.getCP(rightMarkerId);
				if (null == c) {
					c = ZoneCtrl.createCP(rightMarkerId);
					c.state = allowWidth ? ControlPoint.States.Normal : ControlPoint.States.Hidden;
				}
				// The add-node handle exists only for free zones with fewer nodes than the
				// configured maximum.
				if (allowAddNodes && !IsAttachedToLane && nodes.Length < TMEMControl.Settings.TISFConfiguration.MaxNumberOfZoneNodesPerZone) {
					c = ZoneCtrl.createCP(addNodeId);
				} else {
					ZoneCtrl.removeCP(addNodeId);
				}
				// markers
				System.Windows.Point p1 = nodes[0];
				// Normal to the first segment, scaled by half the width. Example: width 4 puts the
				// markers 2 world units on either side of the first node.
				var d = VectorCalc.getNormal(nodes[1] - p1) * (zs.getWidth(tisf) / 2);
				c = ZoneCtrl.getCP(rightMarkerId);
				c.point = TMEMControl.WorldToScreen(p1 + d);
				c = ZoneCtrl.getCP(leftMarkerId);
				c.point = TMEMControl.WorldToScreen(p1 - d);
				ZoneCtrl.addSeg(segNo++, 0, rightMarkerId);
				ZoneCtrl.addSeg(segNo++, 0, leftMarkerId);

				c = ZoneCtrl.getCP(addNodeId);
				if (null != c) {
					// Places the handle 30 pixels past the last node along dir, in screen space,
					// so its distance stays the same at any zoom.
					c.point = ZoneCtrl.getCP(nodes.Length - 1).point + dir * MarkerPixelDistance;
					ZoneCtrl.addSeg(segNo++, nodes.Length - 1, addNodeId);
				}
			}
		}
		#endregion
	}
}
