/*
 * Describes one lane spline by its end points and travel directions and links splines whose ends
 * meet. Up to two neighbours per side are packed into 16-bit words. checkSetConnection fills
 * Predecessors and Successors pair by pair, and Par12 and Par13 then encode them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SmartFrame.Generic;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{
    public class SplinePar
    {
        /// <summary>
        /// 0x3F fills a 6-bit slot when no neighbour exists; spline numbers are masked to the same
        /// 6 bits.
        /// </summary>
        public const ushort NoExtension = 0x3F;   // 0b0000 0000 0011 1111
        public const ushort SplineNbMask = 0x3F;
        /// <summary>
        /// Both flags are bit 12, but Par12 carries the bidirectional one and Par13 the bike and
        /// pedestrian one.
        /// </summary>
        public const ushort BidirectionalSpline = 0x1000;   // 0b0001 0000 0000 0000
        public const ushort BikePedestrianSpline = 0x1000;  // 0b0001 0000 0000 0000

        public const double MaxConnectionDistance = 3;
        public const double MaxConnectionAngle = 5;         // deg

        public ushort Nr { get; private set; }
        public bool IsBidirectional { get; private set; }
        public bool BikePedestrianLane { get; private set; }

        public Point StartP { get; private set; }
        public Point EndP { get; private set; }

        public Vector StartV { get; private set; }
        public Vector EndV { get; private set; }

        public List<Point> Points { get; private set; }

        public int Width { get; private set; }

        /// <summary>
        /// Fewer than two points leave every property at its default and Points null. StartV and
        /// EndV both point along travel; without dirReversed the list is read from last point to
        /// first.
        /// </summary>
        public SplinePar(ushort nr, List<Point> points, bool dirReversed, bool bidir, bool noCars, int width = 350)
        {
            if (points.Count < 2) return;   // min 2 points required.

            Nr = nr;
            IsBidirectional = bidir;
            BikePedestrianLane = noCars;
            if (dirReversed)
            {
                StartP = points[0];
                EndP = points[points.Count - 1];
                StartV = points[1] - StartP;
                EndV = EndP - points[points.Count-2];
            }
            else
            {
                StartP = points[points.Count - 1];
                EndP = points[0];
                StartV = points[points.Count - 2] - StartP;
                EndV = EndP - points[1];
            }
            this.Points = points;
            Width = width;
        }

        /// <summary>
        /// Bit 12 is the flag, bits 6 to 11 the second predecessor, bits 0 to 5 the first:
        /// bidirectional with only predecessor 5 gives 0x1000 | 0xFC0 | 5 = 0x1FC5.
        /// </summary>
        public ushort Par12 // Par 12: predecessor splines
        {
            get
            {
                ushort val = IsBidirectional ? BidirectionalSpline : (ushort)0;
                val |= (ushort)(((Predecessors.Count > 1) ? (Predecessors[1] & SplineNbMask) : NoExtension) << 6);
                val |= (Predecessors.Count > 0) ? (ushort)(Predecessors[0] & SplineNbMask) : NoExtension;
                return val;
            }
        }   

        /// <summary>
        /// Same layout for successors; no successors and no flag give 0xFFF.
        /// </summary>
        public ushort Par13 // Par 13: successor splines
        {
            get
            {
                ushort val = BikePedestrianLane ? BikePedestrianSpline : (ushort)0;
                val |= (ushort)(((Successors.Count > 1) ? (ushort)(Successors[1] & SplineNbMask ) : NoExtension) << 6);
                val |= ( Successors.Count > 0) ? (ushort)(Successors[0] & SplineNbMask) : NoExtension;
                return val;
            }
        }

        public List<ushort> Predecessors = new List<ushort>();

        public List<ushort> Successors = new List<ushort>();

        /// <summary>
        /// Checks both ends in one call. Existing entries are not searched, so repeating a pair can
        /// add a number twice; the count checks cap each side at two, matching the two slots
        /// encoded.
        /// </summary>
        public void checkSetConnection(SplinePar other)
        {
            // connect at start
            if (2 > Predecessors.Count && // not both in and out connected
                2 > other.Successors.Count)
            {
                // Ends must be under 3 units apart, and AngleBetween gives signed degrees, so its
                // absolute value is compared with 5.
                if (MaxConnectionDistance > (StartP - other.EndP).Length &&
                    MaxConnectionAngle > Math.Abs( Vector.AngleBetween(StartV, other.EndV)) )
                {
                    Predecessors.Add(other.Nr);
                    other.Successors.Add(Nr);
                }
            }

            // connect at end
            if (2 > other.Predecessors.Count && // not both in and out connected
                2 > Successors.Count)
            {
                if (MaxConnectionDistance > (EndP - other.StartP).Length &&
                     MaxConnectionAngle > Math.Abs(Vector.AngleBetween(EndV, other.StartV)))
                {
                    other.Predecessors.Add(Nr);
                    Successors.Add(other.Nr);
                }
            }
        }
    }
}
