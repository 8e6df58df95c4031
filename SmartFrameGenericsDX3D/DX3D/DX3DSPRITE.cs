/*
 * Two renderers draw sprite-based objects of one layer: plain sprites, and text over a background
 * texture sized to the measured text. Each object gets its own Sprite Begin and End pair, with End
 * in a finally block, and a sprite transform that scales by the DPI pixel factor. Objects of
 * another type, or without a sprite or text, are skipped.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace SmartFrame.Generic.DX3D {
	public class DX3DSpriteRenderer : DX3DObjectRenderer
	{
		public DX3DSpriteRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform){}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			
			if (drawObjects.Count == 0) { return; }
			
			var scalingFactor = Convert.ToSingle(this.scaling?.DpiScalingToPixel ?? 1.0);
			foreach (var drawObject in drawObjects) 
			{
				if (drawObject.layer != layer) { continue; }
				
				var sprite = drawObject as DX3DSprite;
				if (sprite?.Sprite == null) { continue; }
				
				try {
					sprite.Sprite.Begin(SpriteFlags.SortTexture | SpriteFlags.AlphaBlend);
					sprite.Sprite.Transform = TrafoCalc.getDX3DMatrix(new System.Windows.Media.ScaleTransform(scalingFactor, scalingFactor).Value);
					sprite.Sprite.Draw(sprite.Texture, sprite.Center, sprite.Position, sprite.Color.ToArgb());
				} catch { 
					// A failed draw only skips this sprite; End still runs before the next one.
					continue;
				} finally {
					sprite.Sprite.End();
				}
			}
		}
	}
	public class DX3DTextWithBackgroundRenderer : DX3DObjectRenderer 
	{
		public DX3DTextWithBackgroundRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform) {}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			
			if (drawObjects.Count == 0) { return; }
			
			var scalingFactor = Convert.ToSingle(this.scaling?.DpiScalingToPixel ?? 1.0);
			var unitScalingFactor = Convert.ToSingle(this.scaling?.DpiScalingToUnit ?? 1.0);
			
			foreach (var drawObject in drawObjects) 
			{
				if (drawObject.layer != layer) { continue; }
				
				var text = drawObject as DX3DTextWithBackground;
				if (null == text || string.IsNullOrWhiteSpace(text.Text)) { continue; }
				
				var font = control.GetFont(text.Font);
				try {
					text.Sprite.Begin(SpriteFlags.SortTexture | SpriteFlags.AlphaBlend);
					var rect = font.MeasureString(text.Sprite, text.Text, DrawTextFormat.NoClip, text.TextColor.ToArgb());
					// The measured size plus a 4-unit margin scaled to pixels is converted by the
					// unit factor; height 20 with pixel factor 1.5 and unit factor 1 gives (20 +
					// 6) * 1 = 26.
					rect.Height = Convert.ToInt32((rect.Height + 4.0f * scalingFactor) * unitScalingFactor);
					rect.Width = Convert.ToInt32((rect.Width + 4.0f * scalingFactor) * unitScalingFactor);

					text.Sprite.Transform = TrafoCalc.getDX3DMatrix(new System.Windows.Media.ScaleTransform(scalingFactor, scalingFactor).Value);
					text.Sprite.Draw(text.Texture, rect, text.Center, text.Position, text.Color.ToArgb());
				} catch { 
					
				} finally {
					text.Sprite.End();
				}
				// The text is offset 2 by 2, half of the 4-unit margin added to the background,
				// and is scaled like the sprite transform.
				var point = new System.Windows.Point(((text.Position.X + 2f) * scalingFactor), ((text.Position.Y + 2f) * scalingFactor));
				// Drawn after End with no sprite, so the text lands on top of the background just
				// drawn.
				font.DrawText(null, text.Text, PointCalc.getDrawingPoint(point), text.TextColor.ToArgb());
			}
		}
	}
}
