using Microsoft.DirectX;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// A pair of system coordinates enriched with a lane color code for using in the main target draw. More than one is saved as array.
    /// </summary>
    public class LineToDraw
    {
        /// <summary>
        /// the original line to draw
        /// </summary>
        public Vector3[] points = null;
        public Vector3[] Points
        {
            get { return points; }
            set { points = value; }
        }
        #region SensorIDForSensorViewSelection
        /// <summary>
        /// -1 means no sensor is assigned.
        /// </summary>
        int sensorID = -1;
        #endregion SensorIDForSensorViewSelection
        #region ConstructLineToDraw
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="line">a 2D line</param>
        public LineToDraw(Line2D line)
        {
            // Both ends get z = -0.05.
            points = new Vector3[2];
            points[0] = new Vector3(line.StartPoint.X, line.StartPoint.Y, -0.05f);
            points[1] = new Vector3(line.EndPoint.X, line.EndPoint.Y, -0.05f);

            ColorWrapper = line.ColorWrapper;
            // Black, lane border and grey lines are left out of the bird-view bounds.
            IgnoreForBirdViewCalculation =
                 line.LineType == LineTypes.Black ||
                 line.LineType == LineTypes.LaneBorder ||
                 line.LineType == LineTypes.Grey;
        }

        public LineToDraw()
        {
            IgnoreForBirdViewCalculation = false;
        }
        #endregion ConstructLineToDraw
        /// <summary>
        /// Draw info
        /// </summary>
        public ColorWrapper ColorWrapper { get; set; }
        /// <summary>
        /// Long line are not to be used in calculating the outer rectangle.
        /// </summary>
        public bool IgnoreForBirdViewCalculation { get; set; }
        #region SensorIDForSensorViewSelection
        public int SensorID
        {
            get
            {
                return sensorID;
            }
            set
            {
                sensorID = value;
            }
        }

        #endregion SensorIDForSensorViewSelection
    }
}
