/*
 * A log entry extended with viewer state, namely a running number, the time since another entry, a
 * horizontal position, a brush, and selection and visibility flags. Each setter raises
 * NotifyPropertyChanged only when the value actually changes, so bindings are not refreshed on
 * repeated equal writes.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using System;
using System.Diagnostics;
using System.Windows.Media;

namespace SmartFrame.Modules.View.LogAnalyzer
{
    /// <summary>
    /// The debugger view shows at most the first 20 characters of the message.
    /// </summary>
    [DebuggerDisplay(@"#{Counter} {Timestamp.ToString(""T"")} {Level} {Message.Substring(0, System.Math.Min(Message.Length, 20))}...")]
    
    public class ViewerLogEntry : LogEntry
    {
        private uint counter = 0;

        public uint Counter 
        {
            get { return counter; }
            set
            {
                if (counter != value)
                {
                    counter = value;
                    NotifyPropertyChanged();
                }
            } 
        } 

        /// <summary>
        /// TimeSpan.MinValue is the starting value, until something sets a real delta.
        /// </summary>
        private TimeSpan deltaTime = TimeSpan.MinValue;
        public TimeSpan DeltaTime
        { 
            get { return deltaTime; }
            set
            {
                if (! deltaTime.Equals(value))
                {
                    deltaTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double x = 0.0;
        public double X 
        {
            get { return x; }
            set
            {
                if (x != value)
                {
                    x = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private Brush brush = Brushes.WhiteSmoke;
        public Brush Brush 
        { 
            get { return brush; }
            set
            {
                // The comparison uses Equals on the brush currently held.
                if (!brush.Equals(value))
                {
                    brush = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        { 
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool isVisible = true;
        public bool IsVisible 
        { 
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }


        public ViewerLogEntry() : base ()
        {
        }

        public ViewerLogEntry(SwitchLevel level, DateTime time, string message) : base(level, time, message)
        {
        }

        /// <summary>
        /// Only Level, Timestamp and Message are copied; Counter, DeltaTime, X, Brush and the flags
        /// begin at their field defaults.
        /// </summary>
        public ViewerLogEntry(ILogEntry source) : this(source.Level, source.Timestamp, source.Message)
        {
        }
    }
}
