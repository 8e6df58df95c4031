/*
 * Builds crash barrier polylines as 33 points along a circular arc of a given length and
 * curvature, starting at the origin. Each barrier also keeps its translation, negated tangent
 * angle, line width and color for later drawing. AddCB stores each barrier at the index given by
 * its object number, in a list that other code reads through CrashBarrierLines.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SmartFrame.Modules.View.TargetDraw
{
    public class CrashBarrierDrawing
    {
        public class CrashBarrier
        {
            public Vector3[] Points ;
            public Vector3 Translation;
            public float RotationAngle;
            public float LineWidth;
            public Color Color;
        }

        const int nrOfCBPoint = 33;



        private List<CrashBarrier> crashBarrierLines = new List<CrashBarrier>();
        public List<CrashBarrier> CrashBarrierLines
        {
            get { return crashBarrierLines; }
        }


        internal void AddCB(int objectNr, float length, float xPos, float yPos, float curve, float tangentAngle, Color color, float width)
        {
            CrashBarrier crashBarrier = new CrashBarrier();
            crashBarrier.Points = new Vector3[nrOfCBPoint];
            crashBarrier.Translation = new Vector3(xPos, yPos, 0);
            crashBarrier.RotationAngle = (-1) * tangentAngle;
            crashBarrier.LineWidth = width;
            crashBarrier.Color = color;
            // A zero curvature is replaced by a tiny one so that 1/curve stays finite; the arc
            // then bends so little that it is nearly straight.
            if (curve == 0)
                curve = 0.00000000001f;                           
            // there are 32 sectors from the first to the second half of the curve. 
            // that is the reason why the divisor has to be 32 and 33 is the nr of cb points. 

            int intervals = 32;
            var l = length/intervals;
            // The signed radius, 1/curve: its sign decides to which side the barrier bends.
            var signedRadius = (-1f / curve);
            // Angle step per segment in radians, arc length divided by radius: length 32 and curve
            // 0.01 give l = 1, signedRadius = -100 and a step of -0.01.
            float driveInPixel = l /signedRadius;
            crashBarrier.Points[0] = new Vector3(0, 0, 0);
            for (int i = 1; i < nrOfCBPoint; i++)
            {
                // The sine term runs along the tangent and the cosine term minus the radius is the
                // sideways offset, so i = 0 would fall on the origin, matching Points[0].
                float x = (float)Math.Cos(driveInPixel * i) * signedRadius - signedRadius;
                float y = (float)Math.Sin(driveInPixel * i) * signedRadius;
                crashBarrier.Points[i] = new Vector3(y, x, 0);
            }
            // Pads with nulls so that index objectNr exists; slots that are never filled stay
            // null, and a second call with the same number replaces the earlier barrier.
            while (crashBarrierLines.Count <= objectNr)
                crashBarrierLines.Add(null);
            crashBarrierLines[objectNr] = crashBarrier;
        }
    }
}
