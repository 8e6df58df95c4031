/*
 * Draws the textured polygons of one layer as triangle fans. Render brackets the pass with
 * PrepareRenderTexture and FinalizeRenderTexture and hands each object of the requested layer to
 * render, which skips anything lacking a texture or vertex buffer, then sets the world transform,
 * texture and stream before drawing.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System;
using System.Collections.Generic;

namespace SmartFrame.Generic.DX3D
{
	public class DX3DPolygonRenderer : DX3DObjectRenderer
	{
		
		public DX3DPolygonRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform) {}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			
			// Returning before the try means no prepare was made, so no finalize is owed.
			if (drawObjects.Count == 0) { return; }
			
			try {
				control.PrepareRenderTexture();
				
				var scalingFactor = Convert.ToSingle(this.scaling?.DpiScalingToPixel ?? 1.0);
				
				foreach (var drawObject in drawObjects) 
				{
					if (drawObject.layer != layer) { continue; }
					
					// Objects of another type become null through the cast, and render ignores
					// them.
					this.render(drawObject as DX3DPolygon, scalingFactor);
				}
				
				return;
			} catch {
				return;
			} finally {
				control.FinalizeRenderTexture();
			}
		}
		
		private void render(DX3DPolygon polygon, float scalingFactor) 
		{
			if (polygon == null || null == polygon.texture || null == (Resource)polygon.vertices) {
				return;
			}
			
			// Unlike images, polygons are not DPI-scaled; their vertices are already in placement
			// coordinates.
			control.Device3D.Transform.World = polygon.matrix * control.ToWorld;
			control.Device3D.SetTexture(0, polygon.texture);
			control.Device3D.SetStreamSource(0, polygon.vertices, 0);
			// A fan of n vertices yields n - 2 triangles; e.g. 5 vertices give 3.
			control.Device3D.DrawPrimitives(PrimitiveType.TriangleFan, 0, polygon.NumVerts - 2);
		}
	}

}
