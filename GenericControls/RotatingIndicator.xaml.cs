/*
 * Shows a rotating indicator whose Angle the control advances itself while Mode is Auto. Loaded
 * creates a DispatcherTimer that ticks every 10 ms and starts it only in Auto mode. Each tick adds
 * one degree, wrapping from 359 to 0, so a full turn takes about 3.6 seconds. Changing Mode turns
 * a running timer on or off, and Unloaded stops the timer, unhooks it and drops it, so the next
 * Loaded builds a new one. In Manual mode, Angle changes only when set from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SmartFrame.WPF.Controls;

public partial class RotatingIndicator : UserControl
{
    #region Angle
    public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register(
                "Angle",
                typeof(double),
                typeof(RotatingIndicator),
                new PropertyMetadata(0.0));

    public double Angle
    {
        get
        {
            return (double)GetValue(AngleProperty);
        }
        set
        {
            SetValue(AngleProperty, value);
        }
    }
    #endregion // Angle
    #region Mode
    public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
                "Mode",
                typeof(RotatingModes),
                typeof(RotatingIndicator),
                new PropertyMetadata(RotatingModes.Manual, OnModePropertyChanged));

    public RotatingModes Mode
    {
        get
        {
            return (RotatingModes)GetValue(ModeProperty);
        }
        set
        {
            SetValue(ModeProperty, value);
        }
    }
    #endregion // Mode
    #region Text
    public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(RotatingIndicator),
                new PropertyMetadata(string.Empty));

    public string Text
    {
        get
        {
            return (string)GetValue(TextProperty);
        }
        set
        {
            SetValue(TextProperty, value);
        }
    }
    #endregion // Text
    #region IndicatorSize
    public static readonly DependencyProperty IndicatorSizeProperty =
            DependencyProperty.Register(
                "IndicatorSize",
                typeof(double),
                typeof(RotatingIndicator),
                new PropertyMetadata(20.0));

    public double IndicatorSize
    {
        get
        {
            return (double)GetValue(IndicatorSizeProperty);
        }
        set
        {
            SetValue(IndicatorSizeProperty, value);
        }
    }
    #endregion // IndicatorSize


    /// <summary>
    /// Null before the first Loaded and after each Unloaded. OnModePropertyChanged and Loaded use
    /// this to tell whether a timer exists yet.
    /// </summary>
    private DispatcherTimer? Timer { get; set; }

    public RotatingIndicator()
    {
        InitializeComponent();

        Unloaded += RotatingIndicator_Unloaded;
        Loaded += RotatingIndicator_Loaded;
    }

    private void RotatingIndicator_Loaded(object sender, RoutedEventArgs e)
    {
        // The check stops a second Loaded without an Unloaded in between from creating a second
        // timer and doubling the tick rate.
        if (Timer == null)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            Timer.Tick += Timer_Tick;

            // A Mode set before loading has no timer to act on, so it is read here instead.
            if (Mode == RotatingModes.Auto)
                Timer.Start();
        }
    }

    private void RotatingIndicator_Unloaded(object sender, RoutedEventArgs e)
    {
        if (Timer != null)
        {
            Timer.Stop();
            // Unhooking the handler and dropping the timer lets an unloaded control stop receiving
            // ticks.
            Timer.Tick -= Timer_Tick;
        }

        Timer = null;
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        // The modulo keeps Angle in 0 to 359 while the timer drives it; for example 359 becomes 0.
        Angle = (Angle + 1) % 360;
    }//event	


    private static void OnModePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
        // Before Loaded or after Unloaded there is no timer, so the mode change is only picked up
        // at the next Loaded.
        if ((source as RotatingIndicator)?.Timer is DispatcherTimer timer)
            timer.IsEnabled = (source as RotatingIndicator)?.Mode == RotatingModes.Auto;
    }
}//class
