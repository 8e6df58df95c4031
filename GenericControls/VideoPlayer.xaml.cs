/*
 * Wraps the mePlayer media element with play, pause and stop buttons and a seek slider. Assigning
 * FileName loads the media through the property-changed callback. A dispatcher timer copies the
 * duration and position into the slider while the control is loaded. The drag flag holds those
 * updates back while the user drags, and on release the slider value is written back as the new
 * position.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : UserControl
    {
        /// <summary>
        /// Registered with an empty default and a change callback, so both bindings and direct
        /// assignment load the media.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string), typeof(VideoPlayer),
                new PropertyMetadata(string.Empty, OnFileNamePropertyChanged));

        public string FileName 
        {
            get { return (string)GetValue(FileNameProperty); }
            set
            {
                SetValue(FileNameProperty, value);
                
            }
        }

        /// <summary>
        /// Shared between the drag handlers and timer_Tick. While true, the timer leaves the slider
        /// alone.
        /// </summary>
        bool userIsDraggingSlider = false;

        public VideoPlayer()
        {
            InitializeComponent();

            // Ticks every 0.04 s, which is 25 updates per second. Loaded restarts the timer after
            // Unloaded has stopped it.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(.04);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        /// <summary>
        /// A null or empty path clears the source. Any other path becomes a relative or absolute
        /// URI, and the media is then paused and set one tick past the start.
        /// </summary>
        static void OnFileNamePropertyChanged(DependencyObject source,
        DependencyPropertyChangedEventArgs args)
        {
            VideoPlayer connection = source as VideoPlayer;
            string path = args.NewValue as string;

            if (string.IsNullOrEmpty(path))
            {
                connection.mePlayer.Source = null;
                return;
            }
            connection.mePlayer.Source = new Uri(path, UriKind.RelativeOrAbsolute);
            connection.mePlayer.Pause();
            connection.mePlayer.Position = TimeSpan.FromTicks(1);
        }

        private void OnbtnPlayClicked(object sender, RoutedEventArgs e)
        {
            mePlayer.Play();
        }
        private void OnbtnPauseClicked(object sender, RoutedEventArgs e)
        {
            mePlayer.Pause();
        }
        private void OnbtnStopClicked(object sender, RoutedEventArgs e)
        {
            mePlayer.Stop();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // NaturalDuration has no TimeSpan until the media has opened, so the slider is
            // untouched until then. For a 90 s clip at 12.5 s, the slider range is 0 to 90 and its
            // value is 12.5.
            if ((mePlayer.Source != null) && (mePlayer.NaturalDuration.HasTimeSpan) && (!userIsDraggingSlider))
            {
                sliderPlayback.Minimum = 0;
                sliderPlayback.Maximum = mePlayer.NaturalDuration.TimeSpan.TotalSeconds;
                sliderPlayback.Value = mePlayer.Position.TotalSeconds;
            }
        }

        private void OnSliderDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            userIsDraggingSlider = true;
        }

        /// <summary>
        /// Seeks once on release rather than on every move. The slider value is in seconds, so 30.0
        /// becomes a position of 00:00:30.
        /// </summary>
        private void OnSliderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            userIsDraggingSlider = false;
            mePlayer.Position = TimeSpan.FromSeconds(sliderPlayback.Value);
        }

        
    }
}
