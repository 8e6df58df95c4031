/*
 * Draws the line objects of one layer with the control's Line3D tool, batching them by width so
 * Width is set once per group. The per-width dictionary is kept between calls: each Render empties
 * its lists, refills them from the given set, then draws each non-empty group between Begin and
 * End.
 */
using Microsoft.DirectX;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Generic.DX3D
{
	public class DX3DLineRenderer : DX3DObjectRenderer
	{
		public override void Dispose() 
		{
			this.sortedDX3DLines?.Clear();
			this.sortedDX3DLines = null;
		}
		
		private Dictionary<float, List<DX3DLine>> sortedDX3DLines = new Dictionary<float, List<DX3DLine>>();
		
		public DX3DLineRenderer(IControlDX3D iControl, IViewProjection iTransform)
			: base(iControl, iTransform) {}
		
		public override void Render(HashSet<IDX3DObject> drawObjects, DX3DLayers layer) 
		{
			try {
				var viewProjection = (control.ToWorld * transform.View * transform.Projection);
                
				// Width keys are never removed, so list objects are reused from frame to frame and
				// stale widths simply stay empty.
				lock (this.sortedDX3DLines) 
				{
					foreach (var lineWidth in this.sortedDX3DLines.Keys) 
					{
						this.sortedDX3DLines[lineWidth].Clear();
					}
					
					foreach (var drawObject in drawObjects) 
					{
						if (drawObject.layer != layer) { continue; }
						
						var line = drawObject as DX3DLine;
						if (line == null) { continue; }
						if (!this.sortedDX3DLines.ContainsKey(line.width)) { this.sortedDX3DLines[line.width] = new List<DX3DLine>(); }
						this.sortedDX3DLines[line.width].Add(line);
					}
					foreach (var lineWidth in this.sortedDX3DLines.Keys) 
					{
						if (this.sortedDX3DLines[lineWidth] == null || this.sortedDX3DLines[lineWidth].Count == 0) { continue; }
						control.Line3D.Width = lineWidth;
						control.Line3D.Begin();
						try {
						
						foreach (var line in this.sortedDX3DLines[lineWidth]) 
						{
						    if (line.nodeChains == null || line.nodeChains.Count == 0) { continue; }
						    // The line's own matrix comes first, followed by ToWorld, View and
						    // Projection, so each chain is transformed all the way to the view.
						    var matrix = line.matrix * viewProjection;
						    
							foreach (var nodeChain in line.nodeChains) 
							{
								control.Line3D.DrawTransform(nodeChain.ToArray(), matrix, line.color);
							}
						}
						} finally {
							// End is paired with each Begin, even when drawing a chain throws.
							control.Line3D.End();
						}
					}
				}
			} catch {
				
			}
		}
	}
}
