using System;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.WindowsPresentation;

namespace SmartFrame.Modules.View.TargetDraw.BackGroundImage
{
    /// <summary>
    /// Converts between WGS84 latitude/longitude in decimal degrees and UTM zone, band letter,
    /// easting and northing in meters, using transverse Mercator series expansions.
    /// </summary>
    class UTM2WGS84Transformation
    {
        protected double m_easting;
        protected double m_northing;
        protected int m_xzone;
        protected char m_yzone;
        private static char[] cArray = new char[] { 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X' };

        private const double deg2rad = 0.017453292519943295;
        private const double rad2deg = 57.29577951308232;
        /// <summary>
        /// False easting: every zone's central meridian maps to 500000 m.
        /// </summary>
        private const double fe = 500000.0d;
        /// <summary>
        /// Scale factor on the central meridian.
        /// </summary>
        private const double ok = 0.9996;

        #region Properties

        public double Easting
        {
            get { return m_easting; }
            set { m_easting = value; }
        }

        public double Northing
        {
            get { return m_northing; }
            set { m_northing = value; }
        }

        public int XZone
        {
            get { return m_xzone; }
            set { m_xzone = value; }
        }

        public Char YZone
        {
            get { return m_yzone; }
            set { m_yzone = value; }
        }

        #endregion

        #region Cosntructors

        public UTM2WGS84Transformation()
        {
            Clear();
        }

        /// <summary>
        /// Copies all four fields. A null argument throws NullReferenceException.
        /// </summary>
        public UTM2WGS84Transformation(UTM2WGS84Transformation that)
        {
            m_easting = that.m_easting;
            m_northing = that.m_northing;
            m_xzone = that.m_xzone;
            m_yzone = that.m_yzone;
        }
        #endregion

        private void Clear()
        {
            m_easting = m_northing = 0;
            m_xzone = 0;
            // '0' is not in cArray, so it marks a band letter that was never set.
            m_yzone = '0';
        }

        private double CalculateESquared(double a, double b)
        {
            return (((a * a) - (b * b)) / (a * a));
        }

        private double CalculateE2Squared(double a, double b)
        {
            return (((a * a) - (b * b)) / (b * b));
        }

        /// <summary>
        /// Returns sqrt(1 - e² sin²φ). The radius helpers below build on this term.
        /// </summary>
        private double denom(double es, double sphi)
        {
            double sin_sphi = Math.Sin(sphi);

            return Math.Sqrt(1.0 - es * (sin_sphi * sin_sphi));
        }

        /// <summary>
        /// Meridional radius of curvature, a(1 - e²) / denom³.
        /// </summary>
        private double sphsr(double a, double es, double sphi)
        {
            double dd = denom(es, sphi);

            return a * (1.0 - es) / (dd * dd * dd);
        }

        /// <summary>
        /// Prime vertical radius of curvature, a / denom.
        /// </summary>
        private double sphsn(double a, double es, double sphi)
        {
            double sin_sphi = Math.Sin(sphi);

            return a / Math.Sqrt(1.0 - es * (sin_sphi * sin_sphi));
        }

        /// <summary>
        /// Meridian arc length from the equator to latitude sphi, as a sine series with
        /// coefficients ap..ep.
        /// </summary>
        private double sphtmd(double ap, double bp, double cp, double dp, double ep, double sphi)
        {
            return ap * sphi - bp * Math.Sin(2.0 * sphi) + cp * Math.Sin(4.0 * sphi) - dp *
                Math.Sin(6.0 * sphi) + ep * Math.Sin(8.0 * sphi);
        }

        /// <summary>
        /// Converts lat/long to UTM coords.  Equations from USGS Bulletin 1532 
        /// East Longitudes are positive, West longitudes are negative. 
        /// North latitudes are positive, South latitudes are negative
        /// Lat and Long are in decimal degrees
        /// </summary>
        /// <param name="a">Semi-major axis</param>
        /// <param name="f">Flattening</param>
        /// <param name="utmXZone">X value of UTM 6 deg Zone (+1 to 60)- Example: 41</param>
        /// <param name="utmYZone">Y value of UTM 6 deg Zone (M(-), N(+) or U(Special case)- Example: S</param>
        /// <param name="easting">The easting value in meters</param>
        /// <param name="northing">The nothing value in meters</param>
        /// <param name="lat">The latitude of the position in decimal degrees</param>
        /// <param name="lon">The longitude of the position in decimal degrees</param>
        public void LatLonToUtm(double a, double f, ref int utmXZone, ref char utmYZone,
                                ref double easting, ref double northing, double lat, double lon)
        {
            // Figure out Zone number
            if (lon <= 0)
                utmXZone = 30 + (int)(lon / 6);
            else
                utmXZone = 31 + (int)(lon / 6);

            // Figure out Hemisphere (N or S) for Zone Letter except for special cases
            if ((lat < 84.0) && (lat >= 72.0))
            {
                // Band X covers 12 degrees (72 to 84), unlike the 8-degree bands below it, so it
                // is set directly.
                utmYZone = cArray[19];
            }
            else if ((lat < 84.0) && (lat >= -80.0))
            {
                utmYZone = cArray[(int)((lat + 80) / 8)];
            }

            // '*' marks a latitude outside UTM coverage. Coordinates are still computed.
            if ((lat >= 84) || (lat < -80))
                utmYZone = '*';

            double by, cp, b, c, d, e, g, h, i, l, o, r, s, t, v, x, y, z, ap, @as, at, az, bp;

            by = lat * deg2rad;
            // c is the semi-minor axis a(1 - f). d and @do are the first and second eccentricity
            // squared. e is (a - c)/(a + c).
            cp = lon * deg2rad;
            b = 1.0 / f;
            c = a * (b - 1.0) / b;
            d = CalculateESquared(a, c);
            double @do = CalculateE2Squared(a, c);
            e = (a - c) / (a + c);
            g = a * (1 - e + 5 * (e * e - e * e * e) / 4 + 81 * (e * e * e * e - e * e * e * e * e) / 64);
            h = 3 * a * (e - e * e + 7 * (e * e * e - e * e * e * e) / 8 + 55 * (e * e * e * e * e) / 64) / 2;
            i = 15 * a * (e * e - e * e * e + 3 * (e * e * e * e - e * e * e * e * e) / 4) / 16;
            l = 35 * a * (e * e * e - e * e * e * e + 11 * (e * e * e * e * e) / 16) / 48;
            o = 315 * a * (e * e * e * e - e * e * e * e * e) / 512;
            // Central meridian of the zone: zone 33 gives 33*6 - 183 = 15°.
            r = (utmXZone * 6 - 183) * deg2rad;
            // Longitude offset from the central meridian in radians. The series terms below are
            // powers of this offset.
            s = cp - r;
            t = Math.Sin(by);
            v = Math.Cos(by);
            x = t / v;
            y = @do * (v * v);
            double dp = sphsn(a, d, by);
            z = sphtmd(g, h, i, l, o, by) * ok;
            ap = dp * t * v * ok / 2.0;
            @as = dp * t * (v * v * v) * ok * (5 - x * x + 9 * y + 4 * (y * y)) / 24.0;
            // Southern latitudes get a false northing of 10,000,000 m, so northings stay positive.
            if (by < 0.0)
            {
                bp = 10000000.0;
            }
            else
            {
                bp = 0.0;
            }
            northing = bp + z + s * s * ap + s * s * s * s * @as + s * s * s * s * s * s + 0.5;
            at = dp * v * ok;
            az = dp * (v * v * v) * (1 - x * x + y) / 6.0;
            easting = fe + (s * at) + s * s * s * az + 0.5;

            // Northing is capped just below the 10,000,000 m false-northing value.
            if (northing >= 9999999.0)
            {
                northing = 9999999.0;
            }
        }


        /// <summary>
        /// Converts lat/long to UTM coords.  Equations from USGS Bulletin 1532 
        /// East Longitudes are positive, West longitudes are negative. 
        /// North latitudes are positive, South latitudes are negative
        /// Lat and Long are in decimal degrees
        /// </summary>
        /// <param name="utmXZone">X value of UTM 6 deg Zone (+1 to 60)- Example: 41</param>
        /// <param name="utmYZone">Y value of UTM 6 deg Zone (M(-), N(+) or U(Special case)- Example: S</param>
        /// <param name="easting">The easting value in meters</param>
        /// <param name="northing">The nothing value in meters</param>
        /// <param name="lat">The latitude of the position in decimal degrees</param>
        /// <param name="lon">The longitude of the position in decimal degrees</param>
        public void LatLonToUtmWGS84(ref int utmXZone, ref char utmYZone,
                                    ref double easting, ref double northing,
                                    double lat, double lon)
        {

            // Latitudes outside -80..84 return at once and leave all ref arguments unchanged.
            if (!IsPositionInUtmSpace(lat))
            {
                return;
            }

            // WGS84 semi-major axis in meters and flattening 1/298.257223563.
            LatLonToUtm(6378137.0, 0.0033528106647474805, ref utmXZone, ref utmYZone, ref easting, ref northing, lat, lon);

        }


        /// <summary>
        /// Converts UTM coords to lat/long.  
        /// Equations from USGS Bulletin 1532 
        /// East Longitudes are positive, West longitudes are negative. 
        /// North latitudes are positive, South latitudes are negative
        /// Lat and Long are in decimal degrees. 
        /// </summary>
        /// <param name="a">Semi-major axis</param>
        /// <param name="f">Flattening</param>
        /// <param name="utmXZone">X value of UTM 6 deg Zone (+1 to 60)- Example: 41</param>
        /// <param name="utmYZone">Y value of UTM 6 deg Zone (M(-), N(+) or U(Special case)- Example: S</param>
        /// <param name="easting">The easting value in meters</param>
        /// <param name="northing">The nothing value in meters</param>
        /// <param name="lat">The latitude of the position in decimal degrees</param>
        /// <param name="lon">The longitude of the position in decimal degrees</param>
        public void UtmToLatLon(double a, double f, int utmXZone, char utmYZone,
                                double easting, double northing,
                                out double lat, out double lon)
        {
            double b = 1.0 / f;
            double c = a * (b - 1.0) / b;
            double d = CalculateESquared(a, c);
            double e = CalculateE2Squared(a, c);
            double g = (a - c) / (a + c);
            double h = a * (1.0 - g + 5.0 * (g * g - g * g * g) / 4.0 +
               81.0 * (g * g * g * g - g * g * g * g * g) / 64.0);
            double i = 3.0 * a * (g - g * g + 7.0 * (g * g * g - g * g * g * g) / 8.0 +
                55.0 * (g * g * g * g * g) / 64.0) / 2.0;
            double l = 15.0 * a * (g * g - g * g * g + 3.0 * (g * g * g * g - g * g * g * g * g) / 4.0) / 16.0;
            double o = 35.0 * a * (g * g * g - g * g * g * g + 11.0 * (g * g * g * g * g) / 16.0) / 48.0;
            double r = 315.0 * a * (g * g * g * g - g * g * g * g * g) / 512.0;

            double s;
            // Bands C to M, in either case, are southern and carry the 10,000,000 m false
            // northing. Any other character, including '*' or '0', is treated as northern.
            if (((utmYZone <= 'M') && (utmYZone >= 'C')) || ((utmYZone <= 'm') && (utmYZone >= 'c')))
            {
                s = 10000000.0;
            }
            else
            {
                s = 0.0;
            }
            // t is the true meridian arc length. The first latitude guess is t divided by the
            // meridional radius at the equator.
            double t = (northing - s) / ok;
            double v = sphsr(a, d, 0.0);
            double x;
            double y = t / v;
            double z, ap, @as, at, az, bp, by, cp, @do, dp;

            // Five fixed correction steps refine the footpoint latitude y, so that its arc length
            // matches t. No convergence test is made.
            for (int el = 0; el < 5; el++)
            {
                by = sphtmd(h, i, l, o, r, y);
                v = sphsr(a, d, y);
                y = y + (t - by) / v;
            }
            v = sphsr(a, d, y);
            x = sphsn(a, d, y);
            double ep = Math.Sin(y);
            z = Math.Cos(y);
            ap = ep / z;
            @as = e * (z * z);
            // Distance east of the central meridian after removing the false easting.
            at = easting - fe;
            by = ap / (2.0 * v * x * (ok * ok));
            cp = ap * (5.0 + 3.0 * (ap * ap) + @as - 4.0 * (@as * @as) - 9.0 * (ap * ap) * @as) / (24.0 * v * (x * x * x) * (ok * ok * ok * ok));

            lat = y - at * at * by + at * at * at * at * cp;
            @do = 1.0 / (x * z * ok);
            dp = (1.0 + 2.0 * (ap * ap) + @as) / (6.0 * (x * x * x) * z * (ok * ok * ok));
            az = at * @do - at * at * at * dp;
            // Central meridian of the zone in radians. The zone number must agree with the one
            // used for the forward conversion.
            bp = (utmXZone * 6 - 183.0) * deg2rad;
            lon = bp + az;


            // Results are computed in radians and converted to degrees only at the end.
            lon = lon * rad2deg;
            lat = lat * rad2deg;
        }

        /// <summary>
        /// Converts UTM coords to lat/long.
        /// Equations from USGS Bulletin 1532 
        /// East Longitudes are positive, West longitudes are negative. 
        /// North latitudes are positive, South latitudes are negative
        /// Lat and Long are in decimal degrees. 
        /// </summary>
        /// <param name="utmXZone">X value of UTM 6 deg Zone (+1 to 60)- Example: 41</param>
        /// <param name="utmYZone">Y value of UTM 6 deg Zone (M(-), N(+) or U(Special case)- Example: S</param>
        /// <param name="easting">The easting value in meters</param>
        /// <param name="northing">The nothing value in meters</param>
        /// <param name="lat">The latitude of the position in decimal degrees</param>
        /// <param name="lon">The longitude of the position in decimal degrees</param>
        public void UtmToLatLonWGS84(int utmXZone, char utmYZone,
                                 double easting, double northing,
                                 out double lat, out double lon)
        {
            UtmToLatLon(6378137.0, 0.0033528106647474805,
                        utmXZone, utmYZone, easting, northing, out lat, out lon);
        }

        /// <summary>
        /// Utm has not same meaning as STM, i.e. thus there are limits given in latitude for Utm
        /// </summary>
        /// <param name="lat">The latitude</param>
        /// <returns>True, in case the the latitude can be an UTM value.</returns>
        private static bool IsPositionInUtmSpace(double lat)
        {
            return (lat <= 84) && (lat >= -80);
        }
    }


    public partial class ResolutionByMarkersDlg : Form
    {
        public enum MarkerModes
        {
            Inactive,
            ChooseMarkerA,
            ChooseMarkerB,
            SetDistance
        };

        private MarkerModes markerMode;
        /// <summary>
        /// Setting the mode immediately refreshes which controls are enabled.
        /// </summary>
        public MarkerModes MarkerMode
        {
            get { return markerMode; }
            set 
            { 
                markerMode = value;
                HandleMarkerModeChange();
            }
        }

        #region Handlers

        private void HandleMarkerModeChange()
        {
            lblChooseMarkerA.Enabled = markerMode == MarkerModes.ChooseMarkerA;
            lblChooseMarkerB.Enabled = markerMode == MarkerModes.ChooseMarkerB;
            panel1.Enabled = markerMode == MarkerModes.SetDistance;
            // OK needs both the SetDistance step and a positive distance. This check is repeated
            // in the text handler, so changing either input re-evaluates it.
            btnOK.Enabled = (markerMode == MarkerModes.SetDistance) && (DistanceBetweenMarkers > 0);
        }

        public ResolutionByMarkersDlg()
        {
            InitializeComponent();

            // -1 keeps OK disabled until a positive distance is parsed.
            DistanceBetweenMarkers = -1;


            #region Handle Multi Language

            this.Text = Properties.Resources.title_ResolutionByMarkersDlg;
            lblChooseMarkerA.Text = Properties.Resources.lblChooseMarkerA;
            lblChooseMarkerB.Text = Properties.Resources.lblChooseMarkerB;
            lblEnterDistance.Text = Properties.Resources.lblEnterDistance;
            btnDiscard.Text = SmartFrame.App.Properties.Resources.Discard;
            btnOK.Text = SmartFrame.App.Properties.Resources.btnOK;

            #endregion
        }

        /// <summary>
        /// Replaces the designer's "[m]" text only. The entered distance is not converted.
        /// </summary>
        public void changeUnitLabel(string text)
        {
            this.lblMarkerDistanceUnit.Text = text;
        }

        #region Handle Settings Acceptance

        public event EventHandler SettingsAccepted;

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Subscribers run before Close, so they can still read DistanceBetweenMarkers from the
            // open dialog.
            if (SettingsAccepted != null)
                SettingsAccepted(sender, e);

            Close();
        }

        #endregion

        #region Handle Settings Discarding

        public event EventHandler SettingsDiscarded;

        private void btnDiscard_Click(object sender, EventArgs e)
        {
            if (SettingsDiscarded != null)
                SettingsDiscarded(sender, e);

            Close();
        }

        #endregion

        #region Distance Between Markers

        public float DistanceBetweenMarkers
        {
            get;
            set;
        }

        private void txtDistanceBetweenMarkers_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing the text disables OK but leaves DistanceBetweenMarkers at its last
                // parsed value.
                if (txtDistanceBetweenMarkers.Text != string.Empty)
                {
                    DistanceBetweenMarkers = Util.HMIConverter.getFloat(txtDistanceBetweenMarkers.Text);
                    btnOK.Enabled = (markerMode == MarkerModes.SetDistance) && (DistanceBetweenMarkers > 0);
                }
                else
                    btnOK.Enabled = false;
            }
            catch (Exception ex)
            {
                // A parse failure is reported here. The previous distance and OK state stay as
                // they were.
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex);
            }

        }
        #endregion

        #endregion

        private void ResolutionByMarkersDlg_Load(object sender, EventArgs e)
        {
            this.MaximumSize = SmartFrame.App.Manager.HelperMethods.Instance.GetDPIScaledSize(this.MaximumSize);
            // Equal minimum and maximum lock the dialog at its DPI-scaled size.
            this.MinimumSize = this.MaximumSize;
        }

    }
}
