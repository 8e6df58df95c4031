/*
 * Builds and updates the protractor's Direct3D geometry from the ScaleRibbon, with p1 as centre
 * and p2 fixing radius and starting angle. The first draw creates four lines in the Selected layer
 * plus a textured background polygon and registers all five with the renderer. Later draws rebuild
 * them only while the object is dirty. The lines are a closed circle, red marks every 90 degrees,
 * green marks at odd multiples of 45 degrees, and 5-degree ticks dropped for radii under 100. The
 * circle nodes are then copied into circumferencePoints and the background vertices.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Properties;
using SmartFrame.Generic.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Media;
using Microsoft.DirectX;

namespace SmartFrame.Generic.ControlProxies
{
    public partial class ProtractorControl : DX3DPrimitive, SmartFrame.Generic.Interfaces.IDrawable, IDrawingDrawable
    {
        //
        //draw DX3D
        //
        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }


        public override void draw(IDX3DRenderer renderer)
        {
            // Nothing happens before initDX3D or without a renderer.
            if (!DX3DInitialized || renderer == null)
                return;

            if (renderer.hasAny(this))
            {
                if (isDirty) //update-call
                {
                    List<IDX3DObject> dx3dObjects = renderer.get(this);
                    // The stored objects are indexed by creation order: the four lines at 0 to 3
                    // and the background at 4.
                    List<DX3DLine> circumferenceLines = new List<DX3DLine>() { dx3dObjects[0] as DX3DLine, dx3dObjects[1] as DX3DLine, dx3dObjects[2] as DX3DLine, dx3dObjects[3] as DX3DLine};

                    if (dx3dObjects != null && dx3dObjects.Count > 0)
                        UpdateProtractorCircumference(circumferenceLines, renderer as IDpiScaling);

                    DX3DLine dx3dCircumference = dx3dObjects[0] as DX3DLine;
                    circumferencePoints = new List<System.Windows.Point>();
                    // The closing node, a copy of the first, is left out, so circumferencePoints
                    // holds detail points (180).
                    for (int i = 0; i < dx3dCircumference.nodeChains[0].Count - 1; i++)
                        circumferencePoints.Add(new System.Windows.Point(dx3dCircumference.nodeChains[0][i].X, dx3dCircumference.nodeChains[0][i].Y));

                    // The background's vertices are rewritten from the circle points at this
                    // object's Z.
                    if (dx3dObjects[4] != null)
                        DX3DPolygon.SetVertex(circumferencePoints.ToArray(), (float)(this.Z), protractorBackground.vertices);

                    this.isDirty = false;
                    
                }
                return;
            }

            // First draw: four empty lines are made and put in the Selected layer before being
            // filled.
            List<DX3DLine> dx3dLines = new List<DX3DLine>();
            for (int i = 0; i < 4; i++)
            {
                dx3dLines.Add(new DX3DLine());
            }

            foreach(DX3DLine dx3dLine in dx3dLines)
            {
                dx3dLine.layer = DX3DLayers.Selected;
            }

            try
            {
                if (dx3dLines != null)
                    UpdateProtractorCircumference(dx3dLines, renderer as IDpiScaling);

                List<IDX3DObject> dx3dObjects = new List<IDX3DObject>();
                dx3dObjects.AddRange(dx3dLines);

                //protractor background
                protractorBackground = new DX3DPolygon();
                // The background is textured with the WhiteMaterial_a128 resource and sized for
                // detail vertices, which the update just above set to 180. Its vertices are
                // written only in the dirty branch.
                protractorBackground.texture = new Texture(renderer.DX3Ddevice, Resources.WhiteMaterial_a128, Usage.None, Pool.Managed);
                protractorBackground.vertices = new VertexBuffer(typeof(CustomVertex.PositionTextured), this.detail, renderer.DX3Ddevice, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
                protractorBackground.NumVerts = this.detail;
                dx3dObjects.Add(protractorBackground);

                renderer.update(this, dx3dObjects);
            }
            catch
            {
                foreach (DX3DLine dx3dLine in dx3dLines)
                {
                    dx3dLine.Dispose();
                }
            }
        }

        private void UpdateProtractorCircumference(List<DX3DLine> dx3dLines, IDpiScaling dpiScaling)
        {
            // Null entries are dropped, and with fewer than four lines left nothing is updated.
            foreach(DX3DLine dx3dLine in dx3dLines)
            {
                if(dx3dLine == null)
                {
                    dx3dLines.Remove(dx3dLine);
                }
            }

            if (dx3dLines.Count < 4)
                return;

            System.Windows.Point P1 = ScaleRibbon.p1.point; //equivalent 'center'
            // The ribbon length is the protractor radius.
            double length = VectorCalc.getLength(new System.Windows.Point[] { P1, ScaleRibbon.p2.point});
            this.detail = 180;
            // Mark length grows with the radius up to 300 and is capped at 30, e.g. radius 150
            // gives 15.
            double len = length < 300 ? 30 * length / 300 : 30;
            dx3dLines[0].color = pen2D.Color;
            dx3dLines[1].color = System.Drawing.Color.Red;
            dx3dLines[2].color = System.Drawing.Color.Green;
            dx3dLines[3].color = pen2D.Color;
            for (int i = 0; i < 4; i++)
            {
                // Every line is 1.5 pixels wide after DPI scaling.
                dx3dLines[i].width = Convert.ToSingle(1.5 * (dpiScaling != null ? dpiScaling.DpiScalingToPixel : 1));
                if (dx3dLines[i].nodeChains == null)
                    dx3dLines[i].nodeChains = new List<List<Vector3>>();
            }

            if (dx3dLines[0].nodeChains.Count == 0) dx3dLines[0].nodeChains.Add(new List<Vector3>());
            List<Vector3> nodes = dx3dLines[0].nodeChains[0];
            // Chain 0 is resized to detail + 1 nodes: 180 points 2 degrees apart on the circle
            // plus a repeat of the first, which closes the loop.
            while (nodes.Count < detail + 1)
                nodes.Add(new Vector3());
            while (nodes.Count > detail + 1)
                nodes.Remove(nodes[nodes.Count - 1]);

            for (int i = 0; i < detail; i++)
            {
                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform(i * (360f / detail), ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Point point = transform.Transform(ScaleRibbon.p2.point); //rotating the point

                nodes[i] = Interfaces.DX3D.Util.getVector(point, this.Z, 1);
            }
            nodes[detail] = Interfaces.DX3D.Util.getVector(new System.Windows.Point((double)nodes[0].X, (double)nodes[0].Y), Z, 1);

            // Red line: four two-node chains, one for each quarter turn of p2 about p1.
            while (dx3dLines[1].nodeChains.Count < 4)
                dx3dLines[1].nodeChains.Add(new List<Vector3>());
            while (dx3dLines[1].nodeChains.Count > 4)
                dx3dLines[1].nodeChains.Remove(new List<Vector3>());

            for (int i = 0; i < 4; i++)
            {
                nodes = dx3dLines[1].nodeChains[i];
                while (nodes.Count < 2)
                    nodes.Add(new Vector3());
                while (nodes.Count > 2)
                    nodes.Remove(nodes[nodes.Count - 1]);

                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform(i * 90, ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Media.GeneralTransform transformReverse = new System.Windows.Media.RotateTransform(i * 90, ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Point point = transform.Transform(ScaleRibbon.p2.point); //rotating the point

                Vector vector2 = new Vector();
                // The inner end comes from VectorCalc.getPointAt at 1.75 times len along p2 to p1
                // and is then rotated; e.g. radius 150 gives 26.25.
                System.Windows.Point virtualTickPoint = VectorCalc.getPointAt(len * 1.75, new System.Windows.Point[] { ScaleRibbon.p2.point, ScaleRibbon.p1.point}, out vector2);
                System.Windows.Point reversedRotationTickPoint = transformReverse.Transform(virtualTickPoint);

                nodes[0] = Interfaces.DX3D.Util.getVector(point, Z, 1);
                nodes[1] = Interfaces.DX3D.Util.getVector(reversedRotationTickPoint, Z, 1);
            }

            while (dx3dLines[2].nodeChains.Count < 8)
                dx3dLines[2].nodeChains.Add(new List<Vector3>());
            while (dx3dLines[2].nodeChains.Count > 8)
                dx3dLines[2].nodeChains.Remove(new List<Vector3>());

            for (int i = 0; i < 8; i++)
            {
                nodes = dx3dLines[2].nodeChains[i];
                while (nodes.Count < 2)
                    nodes.Add(new Vector3());
                while (nodes.Count > 2)
                    nodes.Remove(nodes[nodes.Count - 1]);

                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform(i * (360f / 8), ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Media.GeneralTransform transformReverse = new System.Windows.Media.RotateTransform(i * (360f / 8), ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Point point = transform.Transform(ScaleRibbon.p2.point); //rotating the point

                Vector vector2 = new Vector();
                System.Windows.Point virtualTickPoint = VectorCalc.getPointAt(len * 1.25, new System.Windows.Point[] { ScaleRibbon.p2.point, ScaleRibbon.p1.point }, out vector2);
                System.Windows.Point reversedRotationTickPoint = transformReverse.Transform(virtualTickPoint);

                // Even indices (0, 90, 180 and 270 degrees, already marked in red) collapse to a
                // zero-length chain at the origin, leaving green marks at 45, 135, 225 and 315
                // degrees.
                if (i % 2 == 0)
                {
                    nodes[0] = Interfaces.DX3D.Util.getVector(new System.Windows.Point(0, 0), Z, 1);
                    nodes[1] = Interfaces.DX3D.Util.getVector(new System.Windows.Point(0, 0), Z, 1);
                }
                else
                {
                    nodes[0] = Interfaces.DX3D.Util.getVector(point, Z, 1);
                    nodes[1] = Interfaces.DX3D.Util.getVector(reversedRotationTickPoint, Z, 1);
                }
            }

            
            //
            //Define ticks lines (toggle out if dont require ticks)
            //
            if(length < 100)
            {
                dx3dLines[3].nodeChains.Clear();
                return;
            }
            

            while (dx3dLines[3].nodeChains.Count < 72)
                dx3dLines[3].nodeChains.Add(new List<Vector3>());
            while (dx3dLines[3].nodeChains.Count > 72)
                dx3dLines[3].nodeChains.Remove(new List<Vector3>());
            
            for (int i = 0; i < 72; i++)
            {
                nodes = dx3dLines[3].nodeChains[i];
                while (nodes.Count < 2)
                    nodes.Add(new Vector3());
                while (nodes.Count > 2)
                    nodes.Remove(nodes[nodes.Count - 1]);

                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform(i * 5, ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Media.GeneralTransform transformReverse = new System.Windows.Media.RotateTransform(i * 5, ScaleRibbon.p1.point.X, ScaleRibbon.p1.point.Y);
                System.Windows.Point point = transform.Transform(ScaleRibbon.p2.point); //rotating the point

                System.Windows.Vector surface = ScaleRibbon.p2.point - ScaleRibbon.p1.point;
                surface.Normalize();
                // Inner tick end: p2 moved len towards the centre, then rotated with the same
                // transform as the outer end.
                System.Windows.Point virtualTickPoint = transform.Transform( System.Windows.Point.Add(ScaleRibbon.p2.point, - surface * len)); //translated
                
                // Every ninth tick, at multiples of 45 degrees, collapses to the origin so it does
                // not overdraw the red and green marks; the other 64 are drawn.
                if (i % 9 == 0)
                {
                    nodes[0] = Interfaces.DX3D.Util.getVector(new System.Windows.Point(0, 0), Z, 1);
                    nodes[1] = Interfaces.DX3D.Util.getVector(new System.Windows.Point(0, 0), Z, 1);
                }
                else
                {
                    nodes[0] = Interfaces.DX3D.Util.getVector(point, Z, 1);
                    nodes[1] = Interfaces.DX3D.Util.getVector(virtualTickPoint, Z, 1);
                }
            }
        }


        public void draw(System.Windows.Media.DrawingContext dc)
        {
            // Neither 2D overload draws anything.
            if (DX3DInitialized)
                return;
        }

        public void draw(System.Drawing.Graphics graphics)
        {
            if (!DX3DInitialized)
                pen2D.Color = pen2D.Color;
        }

    }
}
