/*
 * Holds a polygon's texture and vertex buffer and fills that buffer from a point list, writing
 * every point at one depth with texture coordinates. The public SetVertex locks the whole buffer,
 * hands the vertex array to the private overload and unlocks in finally, so the buffer is released
 * even if writing fails.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Windows;
using Resource = Microsoft.DirectX.Direct3D.Resource;
using Texture = Microsoft.DirectX.Direct3D.Texture;

namespace SmartFrame.Generic.DX3D
{
	public class DX3DPolygon : DX3DBaseObject
	{
		public Texture texture { get; set; }
		
		public Microsoft.DirectX.Direct3D.VertexBuffer vertices { get; set; }
		
		public int NumVerts { get; set; }
		
		public static void SetVertex(Point[] points, float level, VertexBuffer vb) 
		{
			// Fewer than three points cannot form a triangle, so the buffer is left as it is.
			if ((VertexBuffer)null == vb || points.Length < 3) {
				return;
			}
			
			try {
				var verts = (CustomVertex.PositionTextured[])vb.Lock(0, 0);
				DX3DPolygon.SetVertex(points, level, verts);
			} finally {
				vb.Unlock();
			}
		}
		
		/// <summary>
		/// The array must hold at least as many vertices as there are points.
		/// </summary>
		private static void SetVertex(Point[] points, float level, CustomVertex.PositionTextured[] verts) 
		{
			verts[0].Position = new Vector3((float)points[0].X, (float)points[0].Y, level);
			verts[0].Tu = 0; verts[0].Tv = 0;
			
			verts[1].Position = new Vector3((float)points[1].X, (float)points[1].Y, level);
			verts[1].Tu = 1; verts[1].Tv = 0;
			
			for (int i = 2; i < points.Length; i ++) 
			{
				verts[i].Position = new Vector3((float)points[i].X, (float)points[i].Y, level);
				verts[i].Tu = 0;
				// From index 2 on, Tu is 0 and Tv is 1, except at every fourth index (4, 8, ...),
				// where Tv is 0.
				verts[i].Tv = (i % 4 == 0) ? 0 : 1;
			}
		}
		
		/// <summary>
		/// Frees the texture and buffer this object holds, then lets the base class clean up its
		/// own state.
		/// </summary>
		public override void Dispose()
		{
			if ((Texture)null != texture && !texture.Disposed) { texture.Dispose(); }
			texture = null;
			if ((Resource)null != (Resource)vertices && !vertices.Disposed) { vertices.Dispose(); }
			vertices = null;
			
			base.Dispose();
		}
	}
}
