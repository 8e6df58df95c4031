/*
 * Holds a two-dimensional point as a pair of doubles that raises property-change notifications,
 * and can be built from a System.Drawing Point or PointF or a WPF Point. Setting and comparing
 * both use a tolerance of 0.01.
 */
using System;
using System.Windows;

namespace SmartFrame.Generic
{
    public class BindablePoint : SmartFrame.Basic.INotifyPropertyChangedImpl
    {
        /// <summary>
        /// A new coordinate must differ from the stored one by more than this to be stored and
        /// reported; Equals uses the same limit.
        /// </summary>
        private const double Diff = 0.01;
        private double x;
        private double y;

        public int NumberDecimals { get; set; } = 2;

        public BindablePoint(System.Drawing.Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        public BindablePoint(System.Drawing.PointF p)
        {
            X = p.X;
            Y = p.Y;
        }

        public BindablePoint(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        public double X
        {
            get => x;
            set
            {
                // Because the fields start at 0, a constructor value within 0.01 of zero, such as
                // 0.005, is dropped and the coordinate stays 0.
                if (Math.Abs(x - value) > Diff)
                {
                    x = value;
                    this.NotifyPropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get => y;
            set
            {
                if (Math.Abs(y - value) > Diff)
                {
                    y = value;
                    this.NotifyPropertyChanged("Y");
                }
            }
        }

        public override bool Equals(object obj)
        {
            BindablePoint p = obj as BindablePoint;
            if (null == p)
                return false;

            // Sums both absolute differences: (1, 1) against (1.004, 1.004) gives 0.008 and is
            // equal, while (1.006, 1.006) gives 0.012 and is not.
            return (Math.Abs(p.X - X) + Math.Abs(p.Y - Y)) < Diff;
        }

        public override int GetHashCode()
        {
            return (new System.Tuple<double, double>(X, Y)).GetHashCode();
        }
    }
}
