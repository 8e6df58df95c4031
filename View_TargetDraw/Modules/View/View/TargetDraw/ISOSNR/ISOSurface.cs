using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.DirectX;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    /// <summary>
    /// Builds the surface on which the SNR of a voxel grid equals a given value: each grid cube is
    /// cut into six tetrahedra and each tetrahedron that the surface crosses gives one or two
    /// triangles (marching tetrahedra). Every triangle has its own three vertices with the face
    /// normal, which points towards lower SNR.
    /// </summary>
    public class ISOSurface
    {
        /// <summary>
        /// Corners of a unit cube as (i, j, k) offsets, and the six tetrahedra along the 0-6
        /// diagonal that fill it.
        /// </summary>
        private static readonly int[,] cubeCorners = { { 0, 0, 0 }, { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 0, 1 }, { 1, 0, 1 }, { 1, 1, 1 }, { 0, 1, 1 } };
        private static readonly int[,] tetrahedra = { { 0, 5, 1, 6 }, { 0, 1, 2, 6 }, { 0, 2, 3, 6 }, { 0, 3, 7, 6 }, { 0, 7, 4, 6 }, { 0, 4, 5, 6 } };

        private Vector3[] positions = new Vector3[0];
        private Vector3[] normals = new Vector3[0];

        /// <summary>
        /// Computes the triangles of the surface at atSNR; the grid is split into slabs along X
        /// that up to noOfCores threads work on.
        /// </summary>
        public void GenerateSurface(ISOSNRIntermediateResults intermediateResults, float atSNR, BackgroundWorker bgw, int noOfCores)
        {
            float[,,] voxels = intermediateResults.Voxels;
            float cell = intermediateResults.Settings.CommonCellSize;
            Vector3 origin = new Vector3(intermediateResults.FirstXIndexOverMinSNR * cell,
                (intermediateResults.FirstYIndexOverMinSNR - intermediateResults.NrValuesY / 2) * cell,
                (intermediateResults.FirstZIndexOverMinSNR - intermediateResults.NrValuesZ / 2) * cell);
            int slabs = voxels.GetLength(0) - 1;
            List<Vector3>[] slabTriangles = new List<Vector3>[Math.Max(0, slabs)];
            int done = 0;
            bgw?.ReportProgress(-3);
            Parallel.For(0, slabTriangles.Length, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, noOfCores) }, i =>
            {
                slabTriangles[i] = SlabTriangles(voxels, i, atSNR, origin, cell);
                int finished = System.Threading.Interlocked.Increment(ref done);
                bgw?.ReportProgress(finished * 100 / slabTriangles.Length);
            });
            positions = slabTriangles.SelectMany(t => t).ToArray();
            normals = new Vector3[positions.Length];
            for (int t = 0; t + 2 < positions.Length; t += 3)
            {
                Vector3 n = Vector3.Cross(positions[t + 1] - positions[t], positions[t + 2] - positions[t]);
                n.Normalize();
                normals[t] = normals[t + 1] = normals[t + 2] = n;
            }
        }

        /// <summary>
        /// Hands the last computed surface to the result that draws it.
        /// </summary>
        public void GenerateDrawingBuffer(ISOSNRIntermediateResults intermediateResults, ISOSNRResultsForDrawing result)
        {
            result.SetVertices(positions, normals);
            result.SetIndices(Enumerable.Range(0, positions.Length).Select(i => (uint)i).ToArray());
            result.NrTriangles = positions.Length / 3;
        }

        public void DeleteSurface()
        {
            positions = new Vector3[0];
            normals = new Vector3[0];
        }

        private static List<Vector3> SlabTriangles(float[,,] voxels, int i, float iso, Vector3 origin, float cell)
        {
            List<Vector3> triangles = new List<Vector3>();
            Vector3[] p = new Vector3[4];
            float[] v = new float[4];
            for (int j = 0; j + 1 < voxels.GetLength(1); j++)
            {
                for (int k = 0; k + 1 < voxels.GetLength(2); k++)
                {
                    for (int t = 0; t < 6; t++)
                    {
                        for (int c = 0; c < 4; c++)
                        {
                            int corner = tetrahedra[t, c];
                            int ci = i + cubeCorners[corner, 0], cj = j + cubeCorners[corner, 1], ck = k + cubeCorners[corner, 2];
                            v[c] = voxels[ci, cj, ck];
                            p[c] = new Vector3(origin.X + ci * cell, origin.Y + cj * cell, origin.Z + ck * cell);
                        }
                        AddTetrahedron(triangles, p, v, iso);
                    }
                }
            }
            return triangles;
        }

        /// <summary>
        /// One triangle when one corner lies on the other side of the surface than the rest, two
        /// when the corners split two by two.
        /// </summary>
        private static void AddTetrahedron(List<Vector3> triangles, Vector3[] p, float[] v, float iso)
        {
            List<int> inside = new List<int>(4), outside = new List<int>(4);
            for (int c = 0; c < 4; c++)
            {
                (v[c] >= iso ? inside : outside).Add(c);
            }
            if (inside.Count == 0 || outside.Count == 0)
            {
                return;
            }
            // Towards higher SNR: the value-weighted spread of the corners around their centre.
            Vector3 centre = (p[0] + p[1] + p[2] + p[3]) * 0.25f;
            Vector3 uphill = new Vector3(0, 0, 0);
            for (int c = 0; c < 4; c++)
            {
                uphill += (p[c] - centre) * v[c];
            }
            if (inside.Count == 2)
            {
                Vector3 a = Cut(p, v, inside[0], outside[0], iso), b = Cut(p, v, inside[0], outside[1], iso);
                Vector3 c = Cut(p, v, inside[1], outside[1], iso), d = Cut(p, v, inside[1], outside[0], iso);
                AddTriangle(triangles, a, b, c, uphill);
                AddTriangle(triangles, a, c, d, uphill);
                return;
            }
            int single = inside.Count == 1 ? inside[0] : outside[0];
            List<int> others = inside.Count == 1 ? outside : inside;
            AddTriangle(triangles, Cut(p, v, single, others[0], iso), Cut(p, v, single, others[1], iso), Cut(p, v, single, others[2], iso), uphill);
        }

        private static Vector3 Cut(Vector3[] p, float[] v, int a, int b, float iso)
        {
            float t = (v[b] == v[a]) ? 0.5f : (iso - v[a]) / (v[b] - v[a]);
            return p[a] + (p[b] - p[a]) * t;
        }

        /// <summary>
        /// Adds the triangle wound so that its face normal points away from higher SNR.
        /// </summary>
        private static void AddTriangle(List<Vector3> triangles, Vector3 a, Vector3 b, Vector3 c, Vector3 uphill)
        {
            bool facesUphill = Vector3.Dot(Vector3.Cross(b - a, c - a), uphill) > 0;
            triangles.Add(a);
            triangles.Add(facesUphill ? c : b);
            triangles.Add(facesUphill ? b : c);
        }
    }
}
