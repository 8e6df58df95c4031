/*
 * Models one traffic lane as a position, width, length, direction flags and a list of curve
 * control points, all kept in the BaseSettingsSerializable key store. The CPoints getter migrates
 * legacy flat CPoint0x to CPoint3y keys, trims old seven- and eight-point lists and seeds four
 * straight points when none exist, then writes the result back. Changing Length respaces a
 * straight lane's points or rescales a bent lane's X coordinates, and setBezierPoints turns
 * absolute points into ones relative to XPos and YPos. Setters that alter geometry or direction
 * set the NeedsRedraw flag.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    [Serializable]
    public class Lane : BaseSettingsSerializable
    {
        public enum LaneTrafficType : int
        {
            NoRestriction,
            NoCars,
        }

        /// <summary>
        /// ToStartPointBD and ToEndPointBD are what the TrafficDirectionType getter returns when
        /// BiDirectional is set and a direction is defined.
        /// </summary>
        public enum LaneTrafficDirectionType : int
        {
            ToStartPoint,
            ToEndPoint,
            BothDirections,
            ToStartPointBD,
            ToEndPointBD
        }

        /// <summary>
        /// True when the summed absolute Y offsets of the control points exceed 0.1; for example, Y
        /// values 0, 0.05, 0.04 and 0 sum to 0.09 and count as straight. Reading it goes through
        /// the CPoints getter, so it can create or migrate points as a side effect.
        /// </summary>
        [XmlIgnore]
        public bool Bended
        {
            get
            {
                Single sum = 0f;
                foreach (PointF cpoint in CPoints)
                {
                    sum += Math.Abs(cpoint.Y);
                }

                return sum  > 0.1;
            }
        }

        public Single XPos
        {
            get { return (Single)@get("XPos", 0f); }
            set
            {
                // The comparison reads the stored value before @set overwrites it, so the flag is
                // raised only on a real change; YPos, Width, Length and DirGoing follow the same
                // pattern.
                if (XPos != value) NeedsRedraw = true;

                @set("XPos", value);
            }
        }

        public Single YPos
        {
            get { return (Single)@get("YPos", 0f); }
            set
            {
                if (YPos != value) NeedsRedraw = true;
                
                @set("YPos", value);
            }
        }

        public Single Width
        {
            get { return (Single)@get("Width", 0f); }
            set
            {
                if (Width != value) NeedsRedraw = true;
                @set("Width", value);
            }
        }

        public Single Length
        {
            get { return (Single)@get("Length", 0f); }
            set
            {
                if (Length != value) NeedsRedraw = true;
                // A change under 0.1, such as 220 to 220.05, still stores the value and sets
                // NeedsRedraw but leaves the control points untouched.
                Boolean changed = Math.Abs(value - Length) >= 0.1;
                // The new value must be stored first because resetBezierPoints and
                // adjustBezierPoints both read Length.
                @set("Length", value);
                if (changed)
                {
                    // Straight lanes are respaced evenly over the new length; bent lanes keep
                    // their Y offsets and have their X coordinates scaled, so the curve stretches
                    // instead of being flattened.
                    if (Bended == false)
                        resetBezierPoints();
                    else
                        adjustBezierPoints();
                }
            }
        }

        [Browsable(false)]
        public LaneTrafficType TrafficType
        {
            get { return (LaneTrafficType)@get("TrafficType", LaneTrafficType.NoRestriction); }
            set { @set("TrafficType", value); }
        }

        [Browsable(false)]
        public LaneTrafficDirectionType TrafficDirectionType
        {
            // Three stored flags encode the direction. With BiDirectional and DirectionNotDefined
            // both set, the result is BothDirections whatever DirGoing holds; otherwise DirGoing
            // picks the end-point or start-point member.
            get
            {
                if (this.BiDirectional)
                {
                    if (this.DirectionNotDefined)
                        return LaneTrafficDirectionType.BothDirections;
                    else
                        return this.DirGoing ? LaneTrafficDirectionType.ToEndPointBD : LaneTrafficDirectionType.ToStartPointBD;
                }

                return this.DirGoing ? LaneTrafficDirectionType.ToEndPoint : LaneTrafficDirectionType.ToStartPoint;
            }
            set
            {
                // Each case writes all three flags, so no flag left over from an earlier value
                // survives; a value outside the enum matches no case and leaves the flags
                // unchanged.
                switch (value)
                {
                    case LaneTrafficDirectionType.ToStartPoint:
                        this.BiDirectional = false;
                        this.DirGoing = false;
                        this.DirectionNotDefined = false;
                        break;
                    case LaneTrafficDirectionType.ToEndPoint:
                        this.BiDirectional = false;
                        this.DirGoing = true;
                        this.DirectionNotDefined = false;
                        break;
                    case LaneTrafficDirectionType.BothDirections:
                        this.BiDirectional = true;
                        this.DirGoing = true;
                        this.DirectionNotDefined = true;
                        break;
                    case LaneTrafficDirectionType.ToStartPointBD:
                        this.BiDirectional = true;
                        this.DirGoing = false;
                        this.DirectionNotDefined = false;
                        break;
                    case LaneTrafficDirectionType.ToEndPointBD:
                        this.BiDirectional = true;
                        this.DirGoing = true;
                        this.DirectionNotDefined = false;
                        break;
                }
            }
        }

        [Browsable(false)]
        public bool DirectionNotDefined
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool BiDirectional
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        public Boolean DirGoing
        {
            get { return (Boolean)@get("DirGoing", false); }
            set
            {
                if (DirGoing != value) NeedsRedraw = true;
                @set("DirGoing", value);
            }
        }

        public List<PointF> CPoints
        {
            get
            {
                // This getter has side effects: it may rewrite settingsList, and it always stores
                // its result back through the setter before returning it.
                List<PointF> cpoints = new List<PointF>();

                // Legacy flat keys take priority over a stored CPoints list. Each x/y pair found
                // is turned into a point and its keys are removed, so the migration runs once and
                // later reads use the CPoints entry written at the end.
                if (settingsList.ContainsKey("CPoint0x"))
                {
                    if (settingsList.ContainsKey("CPoint0x") && settingsList.ContainsKey("CPoint0y"))
                    {
                        cpoints.Add(new PointF((Single)settingsList["CPoint0x"], (Single)settingsList["CPoint0y"]));
                        settingsList.Remove("CPoint0x");
                        settingsList.Remove("CPoint0y");
                    }

                    if (settingsList.ContainsKey("CPoint1x") && settingsList.ContainsKey("CPoint1y"))
                    {
                        cpoints.Add(new PointF((Single)settingsList["CPoint1x"], (Single)settingsList["CPoint1y"]));
                        settingsList.Remove("CPoint1x");
                        settingsList.Remove("CPoint1y");
                    }

                    if (settingsList.ContainsKey("CPoint2x") && settingsList.ContainsKey("CPoint2y"))
                    {
                        cpoints.Add(new PointF((Single)settingsList["CPoint2x"], (Single)settingsList["CPoint2y"]));
                        settingsList.Remove("CPoint2x");
                        settingsList.Remove("CPoint2y");
                    }

                    if (settingsList.ContainsKey("CPoint3x") && settingsList.ContainsKey("CPoint3y"))
                    {
                        cpoints.Add(new PointF((Single)settingsList["CPoint3x"], (Single)settingsList["CPoint3y"]));
                        settingsList.Remove("CPoint3x");
                        settingsList.Remove("CPoint3y");
                    }
                }
                else
                {
                    // Stored lists of six points or fewer are used as they are; longer ones are
                    // trimmed below.
                    cpoints = (List<PointF>)@get("CPoints", new List<PointF>());

                    if (cpoints.Count > 6)
                    {
                        // Automatic cleaning for old spline points with angle reset
                        if (cpoints.Count == 8)
                        {
                            // Trace for eight points p0 to p7: RemoveAt(2) drops p2, leaving p0 p1
                            // p3 p4 p5 p6 p7, then RemoveAt(4) drops p5, giving six, so the
                            // count-7 test below no longer matches.
                            cpoints.RemoveAt(2);
                            cpoints.RemoveAt(4);
                        }

                        if (cpoints.Count == 7)
                        {
                            // Seven points lose the one at index 3, which also leaves six. Counts
                            // above eight match neither test and pass through untrimmed, but they
                            // still trigger the warning.
                            cpoints.RemoveAt(3);
                        }

                        // The application switch level is saved, set to Info while the warning is
                        // reported, then put back.
                        SwitchLevel tSwitchLevel = SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel;
                        SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel = SwitchLevel.Info;
                        ErrorManager.Instance.HandleError(String.Format(Resources.warn_LoadingFileSplinePoints), SwitchLevel.Info);
                        SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel = tSwitchLevel;
                    }
                }

                // With nothing stored, four points are seeded: the first at (XPos, YPos) and the
                // rest on the X axis at thirds of Length. For example, Length 220 gives X values
                // of 73.33, 146.67 and 220, each with Y 0.
                if (cpoints.Count == 0)
                {
                    Int32 numPoints = 4;
                    cpoints.Add(new PointF(XPos, YPos));
                    for (Int32 num = 1; num < numPoints; num++)
                    {
                        cpoints.Add(new PointF(Length * (num / (Single)(numPoints - 1)), 0.0f));
                    }
                }

                // Writing back persists any migration, trim or seeding, so the next read takes the
                // stored CPoints path.
                CPoints = cpoints;

                return cpoints;
            }
            set
            {
                // The != compares references, so assigning a different list instance flags a
                // redraw even when its points are equal.
                if (settingsList.ContainsKey("CPoints"))
                {
                    if (settingsList["CPoints"] != value)
                    {
                        NeedsRedraw = true;
                    }
                }

                @set("CPoints", value);
            }
        }

        /// <summary>
        /// Starts true, and this class only ever sets it to true, never false.
        /// </summary>
        public bool NeedsRedraw { get; set; } = true;
        
        public Lane()
        {

        }

        public Lane(Single xPos, Single yPos, Single width, Single length)
            : this()
        {
            this.XPos = xPos;
            this.YPos = yPos;
            this.Width = width;
            // Changing Length from 0 already runs the Length setter's path: the CPoints getter
            // seeds four points, Bended is false and resetBezierPoints respaces them.
            this.Length = length;
            this.DirGoing = false;

            // Called after DirGoing, so the list ends with point 0 at the origin and the others
            // spaced evenly over Length, whatever the setters left.
            resetBezierPoints();
        }

        #region old deserialisation
        public Lane(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                if (isOldPersistence)
                {
                    #region old field loading

                    this.XPos = info.GetSingle("XPos");
                    this.YPos = info.GetSingle("YPos");
                    this.Width = info.GetSingle("Width");
                    // Length is set before any CPoint keys exist, so its setter seeds a CPoints
                    // entry. The flat keys written below are still checked first by the CPoints
                    // getter, which replaces that list.
                    this.Length = info.GetSingle("Length");
                    this.DirGoing = info.GetBoolean("DirGoing");


                    // More than seven serialized members is taken to mean the stream carries the
                    // legacy CPoint0x to CPoint3y entries. They are stored as flat keys for the
                    // CPoints getter to convert; otherwise the points are rebuilt evenly spaced.
                    if (info.MemberCount > 7)
                    {
                        @set("CPoint0x", info.GetSingle("CPoint0x"));
                        @set("CPoint0y", info.GetSingle("CPoint0y"));
                        @set("CPoint1x", info.GetSingle("CPoint1x"));
                        @set("CPoint1y", info.GetSingle("CPoint1y"));
                        @set("CPoint2x", info.GetSingle("CPoint2x"));
                        @set("CPoint2y", info.GetSingle("CPoint2y"));
                        @set("CPoint3x", info.GetSingle("CPoint3x"));
                        @set("CPoint3y", info.GetSingle("CPoint3y"));

                    }
                    else
                        resetBezierPoints();

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // A failure partway through is reported at Info and swallowed, keeping the fields
                // read so far.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info, false);
            }
        }
        #endregion

        /// <summary>
        /// Writes position, size and DirGoing as named entries after the base data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("XPos", XPos);
            info.AddValue("YPos", YPos);
            info.AddValue("Width", Width);
            info.AddValue("Length", Length);
            info.AddValue("DirGoing", DirGoing);

        }

        /// <summary>
        /// Point i goes to Length·i/(n−1) on the X axis. For example, six points with Length 200
        /// land at X 0, 40, 80, 120, 160 and 200. Every Y offset becomes zero, so Bended reads
        /// false afterwards.
        /// </summary>
        public void resetBezierPoints()
        {
            List<PointF> cpoints = CPoints;

            
            if (cpoints.Count < 4)
            {
                // Create missing points to have exactly 4
                cpoints.Clear();
                cpoints.Add(new PointF(0.0f, 0.0f));
                cpoints.Add(new PointF((Length * 1.0f / 3.0f), 0.0f));
                cpoints.Add(new PointF((Length * 2.0f / 3.0f), 0.0f));
                cpoints.Add(new PointF(Length, 0.0f));
            }
            else
            {
                // reset start and end
                cpoints[0] = new PointF(0.0f, 0.0f);

                // reset points with same distance
                for (Int32 i = 1; i < cpoints.Count; i++)
                {
                    cpoints[i] = new PointF(Length * (i / (Single)(cpoints.Count - 1)), 0.0f);
                }
            }

            CPoints = cpoints;

            NeedsRedraw = true;
        }

        /// <summary>
        /// Scales every X by Length divided by the current X span between the first and last point,
        /// keeping each Y. For example, a span of 200 with Length 220 gives a factor of 1.1, which
        /// moves X 100 to 110.
        /// </summary>
        public void adjustBezierPoints()
        {
            List<PointF> cpoints = CPoints;
            if (cpoints.Count < 2)
                return;

            Single factor = cpoints[cpoints.Count - 1].X - cpoints[0].X;
            // Spans under 0.1, including negative spans where the last point lies left of the
            // first, leave the points unchanged and avoid dividing by a tiny or negative number.
            if (factor < 0.1)
                return;
            factor = Length / factor;
            // lengthen or shorten points to match length
            for (Int32 i = 0; i < cpoints.Count; i++)
            {
                cpoints[i] = new PointF(factor* cpoints[i].X, cpoints[i].Y);
            }
            CPoints = cpoints;
            NeedsRedraw = true;
        }

        /// <summary>
        /// Stores absolute points relative to the lane position; for example, with XPos 20 and YPos
        /// 4 the point (50, 10) becomes (30, 6). Lists with fewer than four points are ignored, and
        /// longer lists keep their full length in a new list.
        /// </summary>
        public void setBezierPoints(List<PointF> points)
        {
            if (points.Count < 4)
                return;

            // set the given points
            List<PointF> cpoints = new List<PointF>();

            foreach (PointF point in points)
            {
                cpoints.Add(new PointF(point.X - XPos, point.Y - YPos));
            }

            CPoints = cpoints;
            NeedsRedraw = true;
        }
    }
}
