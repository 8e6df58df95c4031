/*
 * Holds a line as chains of 3D points sharing one width and colour, which the line renderer
 * batches by width.
 */
using Microsoft.DirectX;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.Generic.DX3D {
	public class DX3DLine : DX3DBaseObject
	{
		public float width { get; set; }
		public List<List<Vector3>> nodeChains { get; set; }
		public Color color { get; set; }
	}
}
