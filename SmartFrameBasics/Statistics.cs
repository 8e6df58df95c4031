using System.Windows;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Provides some statistical calculations with given arrays.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Calculates the arithmetic mean value from a given array.
        /// </summary>
        /// <param name="val">array of values</param>
        /// <returns>arithmetic mean value</returns>
        public static double getArithmeticMean(double[] val)
        {
            double sum = 0;

            foreach (double item in val)
            {
                sum += item;
            }
            // An empty array gives 0/0, which is NaN.
            return sum / val.Length;
        }
        /// <summary>
        /// Calculates the arithmetic mean value from a given array.
        /// </summary>
        /// <param name="val">array of values</param>
        /// <returns>arithmetic mean value</returns>
        public static float getArithmeticMean(float[] val)
        {
            float sum = 0;

            foreach (float item in val)
            {
                sum += item;
            }
            // The sum is accumulated in float, so long arrays lose precision.
            return sum / val.Length;
        }

        /// <summary>
        /// Calculates the empirical variance from a given array.
        /// </summary>
        /// <param name="val">array for calculating</param>
        /// <returns>empirical variance</returns>
        public static double getVarianz(double[] val)
        {
            double mean = getArithmeticMean(val);
            double sum = 0; ;
            
            foreach (double item in val)
            {
                sum += ((item - mean) * (item - mean));
            }
            // Sample variance with divisor n-1. For example, {1,2,3} gives a mean of 2 and
            // (1+0+1)/2 = 1. A single value gives 0/0, which is NaN.
            return sum / (val.Length - 1);
        }

        /// <summary>
        /// Calculates a slope value out of an point array
        /// http://www.statistik-berlin.de/Statistiken/Methodenbausteine/Deskriptive-Statistik/Lineare-Regression.pdf
        /// </summary>
        /// <param name="points">array of 2D points</param>
        /// <returns>calculated slope value</returns>
        public static double getSlopeOfLinearRegression(Point[] points)
        {
            double a = 0, b = 0, c = 0, d = 0;
            int n = 0;
            foreach (Point p in points)
            {
                n++;
                a = a + p.X * p.Y;
                b = b + p.X;
                c = c + (p.X * p.X);
                d = d + p.Y;
            }
            // Same slope formula as LinearRegression, but not rounded. It is NaN or infinite when
            // all x values are equal or fewer than two points are given.
            return (n * a - b * d) / (n * c - b * b);
        }
    }
}
