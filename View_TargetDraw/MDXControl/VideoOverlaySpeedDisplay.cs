/*
 * Builds the speed labels that a Direct3D video overlay draws beside tracked targets. AddItem
 * converts each target's speed into the global speed unit and may adjust it by the ego speed. It
 * drops targets below the minimum speed, then stores each target's world position together with
 * its screen projection. Render draws the header and footer text, then calls CalculateBoxes to
 * place a callout box around the median screen position of all stored targets. Each box is mapped
 * back into 3D and drawn with its speed and, if enabled, its distance. The list grows with every
 * AddItem until Reset clears it, and Render only draws what was added before it runs.
 */
using SmartFrame.App.Manager;
using static SmartFrame.App.Settings.Module.View.AutomotiveSettings;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Font = System.Drawing.Font;
using TargetToDraw = SmartFrame.Modules.View.TargetDraw.TargetToDraw;
using AppSFUserLevel = SmartFrame.App.Settings.Module.App.SFUserLevel;
using AppSpeedUnit = SmartFrame.App.Settings.Module.App.SpeedUnit;

namespace SmartFrame.Modules.View.TargetDraw.MDXControl
{
    public class VideoOverlaySpeedDisplay
    {
        #region Properties

        private DriveViewMDXControl mdxControl;
        /// <summary>
        /// Filled by AddItem, emptied by Reset, and read by Render and CalculateBoxes in the same
        /// order.
        /// </summary>
        private List<HUDSpeedInfo> hudSpeedInfos = new List<HUDSpeedInfo>();
        /// <summary>
        /// Used for the DirectX info text through getFont and also by TextRenderer to measure the
        /// custom string, so the measured width matches the drawn text.
        /// </summary>
        private Font infoFont = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold);

        #endregion

        #region Constructors

        public VideoOverlaySpeedDisplay(DriveViewMDXControl mdxControl)
        {
            this.mdxControl = mdxControl;
        }

        #endregion

        #region Methods

        public void AddItem(TargetToDraw ttd, Device device, VideoOverlayHelper videoOverlayHelper)
        {
            // calcSpeed treats SpeedX as metres per second and converts it into the global display
            // unit.
            float speed = calcSpeed(ttd.SpeedX);
            if (mdxControl.Settings.AddEgoSpeedToObjectSpeed)
            {
                float egoSpeed = calcSpeed(mdxControl.Settings.AutomotiveSettings.LaneSettings.LaneCalcValues.Speed);
                // Safety subtracts the ego speed and ACC adds it; any other application leaves the
                // speed alone. Example: object 20 and ego 50 gives -30 under Safety and 70 under
                // ACC.
                switch (mdxControl.Settings.AutomotiveSettings.AutomotiveApplication)
                {
                    case AutomotiveApplications.Safety:
                        speed = speed - egoSpeed;
                        break;
                    case AutomotiveApplications.ACC:
                        speed = speed + egoSpeed;
                        break;
                    default:
                        break;
                }
            }

            // The filter runs after the ego adjustment, so the adjusted value is compared. A speed
            // equal to MinSpeed is kept.
            if (videoOverlayHelper.SpeedDisplaySettings.MinSpeed > speed)
                return;

            HUDSpeedInfo hudSpeedInfo = new HUDSpeedInfo();
            // ProjPoint3D briefly holds the world translation. Vector3 is a struct, so the copy is
            // projected into screen pixels and then written back.
            hudSpeedInfo.ProjPoint3D = ttd.Translation;

            // Project vector from 3d space into screen space.
            Vector3 vec = hudSpeedInfo.ProjPoint3D;
            vec.Project(device.Viewport, mdxControl.Projection, mdxControl.View, Matrix.Identity);
            hudSpeedInfo.ProjPoint3D = vec;

            // Point3D keeps the unprojected world position, which Render uses as the line anchor
            // and for the distance value.
            hudSpeedInfo.Point3D = ttd.Translation;
            hudSpeedInfo.Speed = speed;
            hudSpeedInfos.Add(hudSpeedInfo);
        }

        /// <summary>
        /// Reads the global unit on every call, so a unit change takes effect on the next item or
        /// frame.
        /// </summary>
        private float calcSpeed(float value)
        {
            return HMIUnitConverter.convertSpeedValue(value,
                                                HMIUnitConverter.SpeedUnits.MeterSecond,
                                                SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit);
        }

        public void Reset()
        {
            hudSpeedInfos.Clear();
        }

        /// <summary>
        /// When the runtime user level is TrafficManagement, Render leaves the ego speed out of the
        /// footer.
        /// </summary>
        bool trafficManagementMode => SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == AppSFUserLevel.TrafficManagement;

        #endregion


        #region MDX Rendering

        internal void Render(Device device, Line line, VideoOverlayHelper videoOverlayHelper)
        {
            Microsoft.DirectX.Direct3D.Font font = mdxControl.getFont(videoOverlayHelper.SpeedDisplaySettings.Font);
            Microsoft.DirectX.Direct3D.Font infoDxFont = mdxControl.getFont(infoFont);
            float egoSpeed = calcSpeed(mdxControl.Settings.AutomotiveSettings.LaneSettings.LaneCalcValues.Speed);
            // Shows the configured limit as it is, followed by the unit enum name in lower case.
            string limitSpeedString = string.Format("Limit: {0} {1} ",
                videoOverlayHelper.SpeedDisplaySettings.SpeedLimit,
                SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit.ToString().ToLower());

            string EgoSpeedString = trafficManagementMode ? "" : string.Format(" | EgoSpeed : {0} {1}",
                egoSpeed,
                SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit.ToString().ToLower());
            string textToPrint = limitSpeedString + EgoSpeedString;
            // The footer sits 25 px from the left and 35 px above the bottom, and the date sits at
            // the top left. The custom string is right-aligned 25 px from the right edge using its
            // measured width.
            infoDxFont.DrawText(null, textToPrint, new Point(25, videoOverlayHelper.VideoSize.Height - 35), videoOverlayHelper.SpeedDisplaySettings.SpeedInLimitColor);
            infoDxFont.DrawText(null, videoOverlayHelper.SpeedDisplaySettings.GetDateTimeString(), new Point(25, 5), videoOverlayHelper.SpeedDisplaySettings.SpeedInLimitColor);
            Size customHUDtextSize = TextRenderer.MeasureText(videoOverlayHelper.SpeedDisplaySettings.CustomString, infoFont);
            infoDxFont.DrawText(null, videoOverlayHelper.SpeedDisplaySettings.CustomString, new Point(videoOverlayHelper.VideoSize.Width - 25 - customHUDtextSize.Width, 5), videoOverlayHelper.SpeedDisplaySettings.SpeedInLimitColor);


            // The fixed texts are drawn even when no targets were added; only the box work is
            // skipped.
            if (hudSpeedInfos.Count == 0)
                return;

            CalculateBoxes(videoOverlayHelper);


            // This world-view-projection matrix is passed to CheckAndDrawLines for every box
            // outline.
            Matrix mesh = mdxControl.GetScaledWorld(true) * mdxControl.View * mdxControl.Projection;

            line.Width = 3;

            // An exception stops the remaining targets for this frame and is discarded. The
            // finally block still closes the Begin/End pair on the line.
            try
            {
                // Setup whatever rendering states necessary for line-drawing
                line.Begin();

                foreach (HUDSpeedInfo hudSpeedInfo in hudSpeedInfos)
                {
                    // BoxPoints are screen coordinates from CalculateBoxes, unprojected into 3D
                    // with the world translated to the camera location.
                    Vector3 projBox1 = hudSpeedInfo.BoxPoints[0];
                    projBox1.Unproject(device.Viewport,
                                         mdxControl.Projection,
                                         mdxControl.View,
                                         Matrix.Translation(mdxControl.currentView.cameraLocation));

                    Vector3 projBox2 = hudSpeedInfo.BoxPoints[1];
                    projBox2.Unproject(device.Viewport,
                                         mdxControl.Projection,
                                         mdxControl.View,
                                         Matrix.Translation(mdxControl.currentView.cameraLocation));

                    Vector3 projBox3 = hudSpeedInfo.BoxPoints[2];
                    projBox3.Unproject(device.Viewport,
                                         mdxControl.Projection,
                                         mdxControl.View,
                                         Matrix.Translation(mdxControl.currentView.cameraLocation));

                    Vector3 projBox4 = hudSpeedInfo.BoxPoints[3];
                    projBox4.Unproject(device.Viewport,
                                         mdxControl.Projection,
                                         mdxControl.View,
                                         Matrix.Translation(mdxControl.currentView.cameraLocation));

                    Vector3 projInfoPoint = hudSpeedInfo.SpeedPoint;
                    projInfoPoint.Unproject(device.Viewport,
                                         mdxControl.Projection,
                                         mdxControl.View,
                                         Matrix.Translation(mdxControl.currentView.cameraLocation));

                    // Projecting the origin with a world translation to the scaled point gives
                    // that point's screen position.
                    Vector3 ourScreenVector = new Vector3(0, 0, 0);

                    // Right-aligns to six characters with one decimal, so 12.345 becomes "  12.3".
                    string s = String.Format("{0,6:0.0}", hudSpeedInfo.Speed);

                    ourScreenVector.Project(device.Viewport,
                                             mdxControl.Projection,
                                             mdxControl.View,
                                             Matrix.Translation(mdxControl.ScaleTranslation(projInfoPoint)));
                    // Text is drawn only when the projected depth is below 1.0.
                    if (ourScreenVector.Z < 1.0f)
                    {
                        // A speed exactly at the limit still uses the in-limit colour.
                        font.DrawText(null,
                                        s,
                                        new Point((int)ourScreenVector.X, (int)ourScreenVector.Y),
                                        hudSpeedInfo.Speed <= videoOverlayHelper.SpeedDisplaySettings.SpeedLimit ? videoOverlayHelper.SpeedDisplaySettings.SpeedInLimitColor : videoOverlayHelper.SpeedDisplaySettings.SpeedAboveLimitColor);
                    }

                    if (videoOverlayHelper.SpeedDisplaySettings.ShowDistance)
                    {
                        // The distance is the absolute world X of the target.
                        float distance = (float)Math.Abs(hudSpeedInfo.Point3D.X);

                        if (SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit == AppSpeedUnit.MilesPerHour)
                        {
                            // Converts metres to feet when miles per hour is selected, so 10
                            // becomes 32.8 ft.
                            distance *= 3.28084f;
                        }

                        string distanceString = String.Format("{0,6:0.0}", distance);
                        distanceString += SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit == AppSpeedUnit.MilesPerHour ? "ft" : "m";

                        Vector3 projPointLowerPoint = hudSpeedInfo.SpeedPoint;
                        // Shifts the anchor down by one measured text height in screen pixels, so
                        // the distance sits on the line below the speed.
                        projPointLowerPoint.Y += TextRenderer.MeasureText(distanceString, videoOverlayHelper.SpeedDisplaySettings.Font).Height;
                        projPointLowerPoint.Unproject(device.Viewport,
                                            mdxControl.Projection,
                                            mdxControl.View,
                                            Matrix.Translation(mdxControl.currentView.cameraLocation));

                        ourScreenVector = new Vector3(0, 0, 0);

                        ourScreenVector.Project(device.Viewport,
                                                 mdxControl.Projection,
                                                 mdxControl.View,
                                                 Matrix.Translation(mdxControl.ScaleTranslation(projPointLowerPoint)));

                        if (ourScreenVector.Z < 1.0f)
                        {
                            font.DrawText(null,
                                            distanceString,
                                            new Point((int)ourScreenVector.X, (int)ourScreenVector.Y),
                                            videoOverlayHelper.SpeedDisplaySettings.SpeedInLimitColor);
                        }
                    }

                    // Six points make a line from the target to corner 1, then around the box and
                    // back to corner 1, which closes the rectangle.
                    Vector3[] points = new Vector3[]
                    {
                hudSpeedInfo.Point3D,
                projBox1,
                projBox2,
                projBox3,
                projBox4,
                projBox1
                    };

                    mdxControl.CheckAndDrawLines(points, mesh, videoOverlayHelper.SpeedDisplaySettings.BoxColor);
                }
            }
            catch { }
            finally
            {
                line.End();
            }
        }

        /// <summary>
        /// Gives each target a rank around the median screen position and places its box outward by
        /// that rank, so neighbouring boxes fan apart. It keeps each box inside the video and
        /// records the corner where its speed text starts.
        /// </summary>
        private void CalculateBoxes(VideoOverlayHelper videoOverlayHelper)
        {
            #region Get Lists

            // Finds the medians. Odd X values 100, 200, 400 give 200; even values 100, 200, 400,
            // 500 give (200+400)/2 = 300.
            List<HUDSpeedInfo> listByX = hudSpeedInfos.OrderBy(a => a.ProjPoint3D.X).ToList();
            List<HUDSpeedInfo> listByY = hudSpeedInfos.OrderBy(a => a.ProjPoint3D.Y).ToList();

            PointF midPoint = new PointF();
            if (listByX.Count % 2 != 0)
            {
                midPoint.X = listByX[listByX.Count / 2].ProjPoint3D.X;
                midPoint.Y = listByY[listByY.Count / 2].ProjPoint3D.Y;
            }
            else
            {
                midPoint.X = (listByX[(listByX.Count / 2) - 1].ProjPoint3D.X + listByX[(listByX.Count / 2)].ProjPoint3D.X) / 2;
                midPoint.Y = (listByY[(listByY.Count / 2) - 1].ProjPoint3D.Y + listByY[(listByY.Count / 2)].ProjPoint3D.Y) / 2;
            }

            // Splits targets into left and right of the median X, each sorted by Y, so vertical
            // ranks are counted within each side.
            List<HUDSpeedInfo> listByXPosLowerMid = hudSpeedInfos.Where(a => a.ProjPoint3D.X < midPoint.X).OrderBy(b => b.ProjPoint3D.Y).ToList();
            List<HUDSpeedInfo> listByXPosUpperMid = hudSpeedInfos.Where(a => a.ProjPoint3D.X >= midPoint.X).OrderBy(b => b.ProjPoint3D.Y).ToList();
            #endregion

            Size bSize = videoOverlayHelper.SpeedDisplaySettings.BoxSize;
            Size t2bOffset = videoOverlayHelper.SpeedDisplaySettings.BoxToTargetOffset;

            foreach (HUDSpeedInfo info in hudSpeedInfos)
            {
                // Ranks are taken relative to the middle of the list. With four items, positions
                // 0..3 become -2, -1, 0, 1, then -2, -1, 1, 2 after the increment below. No index
                // is ever zero, and its sign picks the side. The whole-list Y rank is replaced by
                // the rank within the target's half.
                int xIndex = listByX.IndexOf(info) - (listByX.Count / 2);
                int yIndex = listByY.IndexOf(info) - (listByY.Count / 2);
                if (listByXPosLowerMid.Contains(info))
                    yIndex = listByXPosLowerMid.IndexOf(info) - (listByXPosLowerMid.Count / 2);
                else
                    yIndex = listByXPosUpperMid.IndexOf(info) - (listByXPosUpperMid.Count / 2);

                if (xIndex >= 0)
                    xIndex += 1;

                if (yIndex >= 0)
                    yIndex += 1;

                // Each step away from the centre moves the box one more offset outward.
                Vector3 origin = new Vector3(info.ProjPoint3D.X + xIndex * t2bOffset.Width, info.ProjPoint3D.Y + yIndex * t2bOffset.Height, info.ProjPoint3D.Z);
                // The box extends from origin in the direction of each index's sign.
                int xOff = xIndex < 0 ? -bSize.Width : bSize.Width;
                int yOff = yIndex < 0 ? -bSize.Height : bSize.Height;

                // Clamps the box inside the video. Example: xOff -80 and origin.X 50 gives -30, so
                // origin.X becomes 80 and the box spans 0..80. With width 1280, xOff 80 and origin
                // 1250, origin becomes 1200.
                if (origin.X + xOff < 0)
                {
                    origin.X = -xOff;
                }
                else
                {
                    if (origin.X + xOff > videoOverlayHelper.VideoSize.Width)
                        origin.X = videoOverlayHelper.VideoSize.Width - xOff;
                }

                if (origin.Y + yOff < 0)
                {
                    origin.Y = -yOff;
                }
                else
                {
                    if (origin.Y + yOff > videoOverlayHelper.VideoSize.Height)
                        origin.Y = videoOverlayHelper.VideoSize.Height - yOff;
                }


                // Corners run from origin, across by xOff, down by yOff and back, tracing the
                // rectangle in order.
                Vector3 point1 = new Vector3(origin.X + xOff, origin.Y, origin.Z);
                Vector3 point2 = new Vector3(point1.X, point1.Y + yOff, point1.Z);
                Vector3 point3 = new Vector3(point2.X - xOff, point2.Y, point2.Z);

                info.BoxPoints = new Vector3[] { origin, point1, point2, point3 };

                // In every case this picks the corner with the smallest X and Y, which is the
                // top-left of the box in screen space, where text drawing begins.
                if (xIndex < 0)
                {
                    info.SpeedPoint = yIndex < 0 ? point2 : point1;
                }
                else
                {
                    info.SpeedPoint = yIndex < 0 ? point3 : origin;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Per-target label state. World and screen positions are set by AddItem, and box corners and
    /// the text anchor by CalculateBoxes.
    /// </summary>
    internal class HUDSpeedInfo
    {
        #region Properties
        public Vector3 Point3D { get; set; }
        /// <summary>
        /// Holds screen-pixel coordinates after AddItem, and CalculateBoxes sorts and splits on
        /// these.
        /// </summary>
        public Vector3 ProjPoint3D { get; set; }
        public float Speed { get; set; }
        public int XIndex { get; set; }
        public int YIndex { get; set; }
        /// <summary>
        /// Four screen-space corners in drawing order; Render reads indices 0 to 3.
        /// </summary>
        public Vector3[] BoxPoints { get; set; }
        public Vector3 SpeedPoint { get; set; }

        #endregion

    }
}
