/*
 * Draws control points of one layer as small textured quads whose texture shows each point's
 * state, plus a rotated marker for points with an extended selector. The three vertex buffers and
 * six textures are created on first Render by assertPointVertices and released by Dispose; both
 * lock on the texture array so creation and release do not interleave. Render brackets the pass
 * with PrepareRenderTexture and, in finally, FinalizeRenderTexture. Each point's world transform
 * scales by the DPI factor, moves to the point's position, then applies the owning object's matrix
 * and ToWorld.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using Resource = Microsoft.DirectX.Direct3D.Resource;
using Texture = Microsoft.DirectX.Direct3D.Texture;

namespace SmartFrame.Generic.DX3D 
{
	public class DX3DPointRenderer : DX3DObjectRenderer
	{
		private Microsoft.DirectX.Direct3D.VertexBuffer PointVertices;
		
		/// <summary>
		/// Larger quad, 16 units square instead of 12 and at a higher level, used only for
		/// highlighted points.
		/// </summary>
		private Microsoft.DirectX.Direct3D.VertexBuffer PointVerticesSelected;
		
		private Microsoft.DirectX.Direct3D.VertexBuffer MarkerVertices;
		
		/// <summary>
		/// Indexed by state: 0 open, 1 highlighted, 2 selectable, 3 fixed, 4 reference, 5 the
		/// selector marker.
		/// </summary>
		private Texture[] PointTextures = new Texture[6];
		
		public DX3DPointRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform) {}
		
		public override void Dispose() 
		{
			this.disposePointVertices();
		}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			try {
				this.assertPointVertices();
				control.PrepareRenderTexture();
				
				foreach (var drawObject in drawObjects) 
				{
					if (drawObject.layer != layer) { continue; }
					
					this.render(drawObject as DX3DPoint);
				}
				
				return;
			} catch { 
				return;
			} finally {
				control.FinalizeRenderTexture();
			}
		}
		
		private void render(DX3DPoint p) 
		{
			if (p == null || p.nodes == null || p.nodes.Count == 0) {
				return;
			}
			
			float scalingFactor = Convert.ToSingle((this.scaling.DpiScalingToPixel));

			foreach (var point in p.nodes.Values) 
			{
				// Hidden points draw nothing, neither the point nor its marker.
				if (point == null || point.state == ControlPoint.States.Hidden) continue;
				
				control.Device3D.Transform.World = (Matrix.Scaling(scalingFactor, scalingFactor, scalingFactor)
					* Matrix.Translation(point.point.getVector(0, 1))
					* p.matrix
					* control.ToWorld);

				// Any state without a case here leaves the texture last set on stage 0 in place.
				switch (point.state) {
					case ControlPoint.States.Open :
						control.Device3D.SetTexture(0, PointTextures[0]);
						break;
					case ControlPoint.States.Highlighted :
						control.Device3D.SetTexture(0, PointTextures[1]);
						break;
					case ControlPoint.States.Selectable :
						control.Device3D.SetTexture(0, PointTextures[2]);
						break;
					case ControlPoint.States.Fixed :
						control.Device3D.SetTexture(0, PointTextures[3]);
						break;
					case ControlPoint.States.Reference :
						control.Device3D.SetTexture(0, PointTextures[4]);
						break;
				}
				
				control.Device3D.SetStreamSource(0, (point.state == ControlPoint.States.Highlighted) ? PointVerticesSelected : PointVertices, 0);
				control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
				
				if (point.isSelectable && 0 < point.useExtendedSelector) 
				{
					// The rotation is multiplied in front of the current world transform, so the
					// marker turns about the point's own origin; useExtendedSelector 1 gives no
					// rotation, 2 gives -45 degrees and 3 gives -90 degrees.
					control.Device3D.Transform.World = Matrix.RotationZ((float)((1 - point.useExtendedSelector) * Math.PI / 4)) * control.Device3D.Transform.World;
					control.Device3D.SetTexture(0, PointTextures[5]);
					control.Device3D.SetStreamSource(0, MarkerVertices, 0);
					control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
				}
			}
		}
		
		private void assertPointVertices() 
		{
			lock (PointTextures) {
				// The first buffer stands for the whole set, which this block creates together.
				if ((Resource)null != (Resource)this.PointVertices) { return; }
				
				PointVertices = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(CustomVertex.PositionTextured), 4, 
					control.Device3D, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
				// Quad centred on the point's origin, from -6 to +6 on both axes.
				DX3DImage.SetVertex(new Rectangle(new Point(-6, -6), new Size(12, 12)), (float)DX3DPrimitive.ZofLevel(DX3DPrimitive.Levels.level8), PointVertices);
				PointVerticesSelected = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(CustomVertex.PositionTextured), 4, 
					control.Device3D, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
				DX3DImage.SetVertex(new Rectangle(new Point(-8, -8), new Size(16, 16)), (float)DX3DPrimitive.ZofLevel(DX3DPrimitive.Levels.level9), PointVerticesSelected);
				
				MarkerVertices = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(CustomVertex.PositionTextured), 4, 
					control.Device3D, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
				// The marker sits right of the origin (x 5 to 15, y -3 to 2), so rotating about
				// the origin swings it around the point.
				DX3DImage.SetVertex(new Rectangle(new Point(5, -3), new Size(10, 5)), (float)DX3DPrimitive.ZofLevel(DX3DPrimitive.Levels.level9), MarkerVertices);

				PointTextures[0] = new Texture(control.Device3D, Resources.OpenPoint, Usage.None, Pool.Managed);
				PointTextures[1] = new Texture(control.Device3D, Resources.SelectedPoint, Usage.None, Pool.Managed);
				PointTextures[2] = new Texture(control.Device3D, Resources.SelectablePoint, Usage.None, Pool.Managed);
				PointTextures[3] = new Texture(control.Device3D, Resources.FixedPoint, Usage.None, Pool.Managed);
				PointTextures[4] = new Texture(control.Device3D, Resources.FixedReferencePoint, Usage.None, Pool.Managed);
				PointTextures[5] = new Texture(control.Device3D, Resources.SelectMarker, Usage.None, Pool.Managed);
			}
		}
		
		private void disposePointVertices() 
		{
			lock (PointTextures) {
				// Each resource is disposed only if present and not already disposed, then cleared
				// so the next Render recreates it.
				if ((Resource)null != (Resource)PointVertices && !PointVertices.Disposed) { PointVertices.Dispose(); }
				PointVertices = null;
				if ((Resource)null != (Resource)PointVerticesSelected && !PointVerticesSelected.Disposed) { PointVerticesSelected.Dispose(); }
				PointVerticesSelected = null;
				if ((Resource)null != (Resource)MarkerVertices && !MarkerVertices.Disposed) { MarkerVertices.Dispose(); }
				MarkerVertices = null;
				
				for (int i = 0; i < this.PointTextures.Length; i++) 
				{
					if ((Texture)null != PointTextures[i] && !PointTextures[i].Disposed) { PointTextures[i].Dispose(); }
					PointTextures[i] = null;
				}
			}
		}
	}
}
