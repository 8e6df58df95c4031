/*
 * Fits a least-squares line to points and checks its slope, offset, R and both intercept lookups,
 * including the stale state after AddPoint.
 */
using System.Windows;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class LinearRegressionTests
    {
        [Fact]
        public void FitsTheLineThroughThePoints()
        {
            // The points lie on y = 2x + 1. That gives y 21 at x 10, and x 3 at y 7.
            var fit = new LinearRegression(new[] { new Point(0, 1), new Point(1, 3), new Point(2, 5), new Point(3, 7) });

            Assert.Equal(2, fit.m, 5);
            Assert.Equal(1, fit.b, 5);
            Assert.Equal(0, fit.R, 5);
            Assert.Equal(21, fit.getYIntercept(10), 5);
            Assert.Equal(3, fit.getXIntercept(7), 5);
        }

        [Fact]
        public void NewPointsMakeTheFitStaleUntilRecomputed()
        {
            var fit = new LinearRegression(new[] { new Point(0, 0), new Point(1, 1), new Point(2, 2) });
            fit.AddPoint(new Point(3, 9));

            Assert.True(double.IsNaN(fit.getYIntercept(1)));
            fit.doLinearRegression();
            // Over (0,0), (1,1), (2,2), (3,9), the means are 1.5 and 3. Sxy is 14 and Sxx is 5, so
            // m = 14 / 5 = 2.8.
            Assert.Equal(2.8, fit.m, 5);
        }
    }
}
