/*
 * SegmentDrawing pairs a vertex array with its Direct3D vertex buffer. SetData uploads the array
 * only when CheckBuffer finds a buffer that is not disposed and an array to upload. TargetMap adds
 * the target translations to this.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.TargetDraw
{
    public class SegmentDrawing : IDisposable
    {
        public bool Active;
        public CustomVertex.PositionNormalColored[] Vertices;
        public VertexBuffer VertexBuffer;
        public int HelpNumber = -1;


        /// <summary>
        /// Releases the buffer and shrinks a non-null vertex array to one element, so SetData does
        /// nothing until a new buffer is assigned.
        /// </summary>
        public void Dispose()
        {
            VertexBuffer?.Dispose();
            VertexBuffer = null;
            if (Vertices != null)
                Vertices = new CustomVertex.PositionNormalColored[1];
        }

        public bool ResetVertexBuffer = true;
        internal void SetData(LockFlags lockFlags)
        {
            if (CheckBuffer())
                VertexBuffer.SetData(Vertices, 0, lockFlags);
        }

        internal bool CheckBuffer()
        {
            return VertexBuffer != null && !VertexBuffer.Disposed && Vertices != null;
        }
    }

    public class TargetMap : SegmentDrawing
    {
        public List<Vector3> TargetTranslations = new List<Vector3>();
    }

}
