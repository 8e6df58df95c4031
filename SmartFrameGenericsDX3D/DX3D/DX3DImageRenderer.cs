/*
 * Draws the image objects of one layer as textured quads on the control's Direct3D device. Render
 * brackets the pass with PrepareRenderTexture and, in a finally block, FinalizeRenderTexture, so
 * the finalize step runs even when drawing throws. Each image's world transform applies the DPI
 * pixel factor first, then the image's own matrix, then the control's ToWorld transform.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;
using System;
using System.Collections.Generic;

namespace SmartFrame.Generic.DX3D
{
	public class DX3DImageRenderer : DX3DObjectRenderer
	{
		
		public DX3DImageRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform) {}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			
			if (drawObjects.Count == 0) { return; }
			
			try {
				control.PrepareRenderTexture();
				
				// With no scaling source the factor falls back to 1, so images keep their own
				// size.
				var scalingFactor = Convert.ToSingle(this.scaling?.DpiScalingToPixel ?? 1.0);
				
				foreach (var drawObject in drawObjects) 
				{
					if (drawObject.layer != layer) { continue; }
					
					this.render(drawObject as DX3DImage, scalingFactor);
				}
				
				return;
			} catch {
				return;
			} finally {
				control.FinalizeRenderTexture();
			}
		}
		
		private void render(DX3DImage img, float scalingFactor) 
		{
			if (img == null || null == img.texture || null == (Resource)img.vertices) {
				return;
			}
			
			control.Device3D.Transform.World = Matrix.Scaling(scalingFactor, scalingFactor, scalingFactor) * img.matrix * control.ToWorld;
			control.Device3D.SetTexture(0, img.texture);
			control.Device3D.SetStreamSource(0, img.vertices, 0);
			control.Device3D.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
		}
	}

}
