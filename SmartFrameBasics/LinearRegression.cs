using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Calculate the coefficients m (gradient) and b (y-intercept) that define the straight line y = m*x + b that minimizes the squared-error when fitted to a series of two-dimensional points. 
    /// Also calculate the ratio of residual to total squared deviations and the standard errors of m and b.
    /// </summary>
    public class LinearRegression
    {
        /// <summary>
        /// True if the data is already calculated
        /// </summary>
        private bool alreadyCalculated;
        
        /// <summary>
        /// Get or Private Set the slope of the linear Regression
        /// </summary>
        public double m { get; private set; }

        /// <summary>
        /// Get or Private Set the y-intercept of the linear regression
        /// </summary>
        public double b { get; private set; }

        /// <summary>
        /// Get or Private Set the ratio of residual to total squared deviations
        /// </summary>
        public double R { get; private set; }

        /// <summary>
        /// Get or Private Set the deltam
        /// </summary>
        public double deltam { get; private set; }

        /// <summary>
        /// Get or Private Set the deltab
        /// </summary>
        public double deltab { get; private set; }

        /// <summary>
        /// Get or Set a list of the points
        /// </summary>
        private List<Point> Points { get; set; }

        /// <summary>
        /// Get or Set the equation as string
        /// </summary>
        private string equation { get; set; }
        
        /// <summary>
        /// Create a linear regression by a predefined slope and y intercept
        /// </summary>
        /// <param name="m">gradient</param>
        /// <param name="b">y-intercept</param>
        public LinearRegression(double m, double b)
        {
            this.m = m;
            this.b = b;
            this.equation = "y=" + m.ToString() + "*x + " + b.ToString();
            // Start with an empty point list so points can be added later.
            this.Points = new List<Point>();
            alreadyCalculated = true;
        }

        /// <summary>
        /// Create a linear regression by a given array of points that are fitted.
        /// </summary>
        /// <param name="points">Array of points for regression</param>
        public LinearRegression(Point[] points)
        {
            this.Points = new List<Point>();
            this.Points.AddRange(points.ToList());
            this.doLinearRegression();
        }

        /// <summary>
        /// Adds a new Array of points that are fitted to a given set of already fitted points
        /// </summary>
        /// <param name="points">point array to be fitted on new linear regression</param>
        public void AddPoints(Point[] points)
        {
            this.Points.AddRange(points.ToList());
            // Only marks the fit as stale. m and b keep their old values until doLinearRegression
            // runs again.
            this.alreadyCalculated = false;
        }
        /// <summary>
        /// Adds a new points that are fitted to a given set of already fitted points
        /// </summary>
        /// <param name="point">point to be fitted on new linear regression</param>
        public void AddPoint(Point point)
        {
            this.Points.Add(point);
            this.alreadyCalculated = false;
        }
        /// <summary>
        /// Reset the already used points
        /// </summary>
        public void ResetPoints()
        {
            // Does not reset alreadyCalculated, so the previous fit stays readable after clearing.
            this.Points.Clear();
        }

        /// <summary>
        /// Do a linear regression related on the already set points in the point list
        /// </summary>
        public void doLinearRegression()
        {
            /*
             * see here for more information about linear regression:
             * http://www.statistics4u.info/fundstat_germ/ee_regression_koeff.html
             */
            double s1 = 0, s2 = 0, s3 = 0, s4 = 0, s5 = 0, s6 = 0, s7 = 0;
            int n = 0;
            // The sums are rebuilt only when points changed since the last fit. A call without
            // changes keeps the stored results.
            if (alreadyCalculated == false)
            {
                foreach (Point p in this.Points)
                {
                    s1 = s1 + p.X * p.Y;
                    s2 = s2 + p.X;
                    s3 = s3 + (p.X * p.X);
                    s4 = s4 + p.Y;
                    n++;
                }
                // s5 is the mean of all y values, used below as the baseline for the total squared
                // deviation s7.
                s5 = s4 / n;

                // Least-squares slope m = (n*Σxy - Σx*Σy) / (n*Σx² - (Σx)²). Example: points
                // (0,1),(1,3),(2,5) give n=3, Σxy=13, Σx=3, Σx²=5, Σy=9, so m = (39-27)/(15-9) =
                // 2. Rounded to 5 decimals.
                this.m = Math.Round((n * s1 - s2 * s4) / (n * s3 - (s2 * s2)), 5);
                // Uses the already rounded m, so b carries the rounding of m. For the example
                // above, b = (9 - 2*3)/3 = 1.
                this.b = Math.Round((s4 - this.m * s2) / n, 5);

                foreach (Point p in this.Points)
                {
                    // s7 is the total squared deviation of y from its mean, and s6 below is the
                    // residual squared error against the fitted line.
                    s7 = s7 + ((p.Y - s5) * (p.Y - s5));
                    s6 = s6 + ((p.Y - b - m * p.X) * (p.Y - b - m * p.X));
                }
                // The standard errors divide by n-2, so at least three points are needed for a
                // finite value. With exactly two points, s6 is 0 and the division is 0/0, which
                // gives NaN.
                this.deltam = Math.Sqrt(s6 / (n - 2)) * Math.Sqrt((double)n / (n * s3 - s2 * s2));
                this.deltab = Math.Sqrt(s6 / (n - 2)) * Math.Sqrt(s3 / (n * s3 - s2 * s2));
                // R is residual over total deviation, so 0 means a perfect fit. If all y values
                // are equal, s7 is 0 and R is NaN or infinite.
                this.R = s6 / s7;
                this.equation = "y=" + this.m.ToString() + "*x + " + this.b.ToString();
                this.alreadyCalculated = true;
            }            
        }

        /// <summary>
        /// Get the privately set slope
        /// </summary>
        /// <returns>slope</returns>
        public double getSlope()
        {
            return this.m;
        }

        /// <summary>
        /// Get the privately set y-intercept
        /// </summary>
        /// <returns>y-intercept</returns>
        public double getIntercept()
        {
            return this.b;
        }

        /// <summary>
        /// Calculates a y-Coordinate on the linear regression line with a given x-Coordinate
        /// </summary>
        /// <param name="posX">X-Position for calculating the y-Position</param>
        /// <returns>y-Position</returns>
        public double getYIntercept(double posX)
        {
            if (alreadyCalculated)
            {
                // Returns NaN while points were added but the fit has not been recomputed.
                return (this.m * posX) + this.b;
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Calculates a x-Coordinate on the linear regression line with a given y-Coordinate
        /// </summary>
        /// <param name="posY">y-Position for calculating the x-Position</param>
        /// <returns>x-Position</returns>
        public double getXIntercept(double posY)
        {
            if (alreadyCalculated)
            {
                // A slope of 0 gives an infinite result or NaN.
                return (posY - this.b) / this.m;
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Get the stored string value of the linear regression equation
        /// </summary>
        /// <returns>y=mx+b as str</returns>
        public override string ToString()
        {
            return equation;
        }
    }
}
