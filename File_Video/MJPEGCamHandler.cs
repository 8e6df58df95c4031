/*
 * Shows a network MJPEG camera stream inside a host control and can record it to an AVI file.
 * StartPreview calls Connect to build an MJPEGStream from the saved settings, then hands it on the
 * UI thread to a VideoSourcePlayer, which is created on first use and added to OwnerControl. Each
 * decoded frame passes through videoSourcePlayer_NewFrame, which updates the letterboxed bounds
 * and a running frame rate. The raw JPEG bytes of each frame arrive separately through NewRawFrame
 * and are appended to the writer while recording is set. StartRecording takes its frame size and
 * rate from values measured during preview, so preview has to be running before recording starts.
 */
using AForge.Video;
using AForge.Video.VFW;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace SmartFrame.Modules.File.Video
{
    public class MJPEGCamHandler : VideoCaptureHandler
    {

        public const string Name = "MJPEG Cam";

        /// <summary>
        /// Set on the stream's thread by PlayingFinished and polled by WaitForVideoSource; Connect
        /// resets it so only the end of the current stream counts.
        /// </summary>
        private bool playingFinished = false;
        /// <summary>
        /// Built fresh by every Connect; HardStopVideoSource drops it, so each new preview gets a
        /// new stream.
        /// </summary>
        private MJPEGStream mjpegSource = null;

        /// <summary>
        /// Started by StartPreview and reset by StopPreview; its elapsed time is the divisor of the
        /// frame rate.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Average frames per second since preview started, refreshed every tenth frame and rounded
        /// to an int when a recording opens.
        /// </summary>
        private double frameRate = 0;
        private ulong frameCounter = 0;
        private int frameCounterRecording = 0;
        private SimnpleAVIWriter simpleAviWriter = null;
        private AVIWriter aviWriter = null;

        private bool recording = false;
        private AForge.Controls.VideoSourcePlayer videoSourcePlayer = null;
        /// <summary>
        /// Frame size and owner size used for the last layout. CheckAspectRatio recomputes bounds
        /// only when either changes; lastFrameSize also gives the recording dimensions and stays
        /// 0x0 until the first frame.
        /// </summary>
        private Size lastFrameSize = new Size();
        private Size lastOwnerControlSize = new Size();
        /// <summary>
        /// Computed on the frame thread and applied on the UI thread by OwnerControl_Paint or
        /// StartVideoSource; Empty means no layout has been computed yet.
        /// </summary>
        private Rectangle newVideoSourcePlayerBounds = Rectangle.Empty;

        public static VideoCaptureHandler CreateInstance()
        {
            return Activator.CreateInstance(typeof(MJPEGCamHandler)) as VideoCaptureHandler;
        }

        public override void Init(ref int cookie)
        {
            // Returns the current InitCookie, which Connect increments each time a stream is set
            // up.
            cookie = InitCookie;
        }

        public void Connect()
        {
            // In this mode videoSourcePlayer_Paint draws the overlay bitmap over the video;
            // Dispose switches it back off.
            VideoOverlay.NonDirectXMode = true;
            MJPEGCamConnectionSettings mjpegCamSettings = App.Settings.Module.File.PropertyDialog.MJPEGCamConnectionSettings;
            // A missing or empty connection string throws, and StartPreview turns that into a
            // false result.
            if(mjpegCamSettings == null || mjpegCamSettings.Connection == null || 
                mjpegCamSettings.Connection == string.Empty)
            {
                throw new Exception("MJPEG Cam Connect: empty connection string");
            }
            mjpegSource = new MJPEGStream(mjpegCamSettings.Connection);
            mjpegSource.Login = mjpegCamSettings.UserName;
            mjpegSource.Password = mjpegCamSettings.Password;
            if (mjpegCamSettings.UseProxy)
            {
                // The proxy address is the default proxy's choice for the camera URL. Local
                // addresses bypass it, the camera's network address is added to the bypass list,
                // and the system proxy's credentials are reused.
                System.Net.WebProxy proxy = new System.Net.WebProxy(System.Net.WebRequest.DefaultWebProxy.GetProxy(
                    new Uri(mjpegCamSettings.Connection)), true, new string[] { mjpegCamSettings.NetworkAddress.ToString() }, System.Net.WebRequest.GetSystemWebProxy().Credentials);
                mjpegSource.Proxy = proxy;
            }
            mjpegSource.VideoSourceError += new VideoSourceErrorEventHandler(mjpegSource_VideoSourceError);
            mjpegSource.PlayingFinished += new PlayingFinishedEventHandler(mjpegSource_PlayingFinished);
            // Cleared before the stream starts so WaitForVideoSource waits for this stream's end,
            // not an earlier one.
            playingFinished = false;
            InitCookie++;
        }

        protected override string[] GetCurrentSourceFormats()
        {
               return new string[] { "MJPEG" };
        }

        void mjpegSource_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Any exception from Connect or from starting the player gives false. The frame counter
        /// and stopwatch start only after the stream has been handed to the player.
        /// </summary>
        public override bool StartPreview()
        {
            try
            {
                Connect();
                this.StartVideoSource(mjpegSource);
                frameCounter = 0;
                sw.Start();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public override void StopPreview()
        {
            // Nothing to stop if no player was ever created.
            if (videoSourcePlayer == null)
            {
                return;
            }

            // Signal first, then poll up to about three seconds for PlayingFinished, then force
            // Stop if the stream still has not finished. The player is kept for reuse but removed
            // from the owner.
            this.StopVideoSource();
            this.WaitForVideoSource();
            this.HardStopVideoSource();
            sw.Reset();
            if (OwnerControl != null && OwnerControl.Controls.Contains(videoSourcePlayer))
            {
                OwnerControl.Controls.Remove(videoSourcePlayer);
            }
        }

        public override void StartRecording(bool withPreview)
        {
            // Writers from an earlier recording are disposed so their files are released before a
            // new one opens.
            if (aviWriter != null)
            {
                aviWriter.Dispose();
                aviWriter = null;
            }
            if(simpleAviWriter != null)
            {
                simpleAviWriter.Dispose();
                simpleAviWriter = null;
            }

            string codec = "MJPG";
            // The file name is the next record name with ".vid" replaced by ".avi".
            string recPath = Settings.FileSinkSettings.NextRecordFileName.Replace(".vid",".avi");

            // In the MJPG path, SimnpleAVIWriter stores the camera's JPEG bytes from
            // MyVideoSource_NewRawFrame. AVIWriter takes decoded bitmaps in
            // videoSourcePlayer_NewFrame.
            if (codec == "MJPG")
            {
                simpleAviWriter = new SimnpleAVIWriter();
                simpleAviWriter.Codec = codec;
                // Math.Round uses banker's rounding: 12.5 fps gives 12, while 13.5 gives 14.
                simpleAviWriter.FrameRate = (int)Math.Round(frameRate);
                simpleAviWriter.Open(recPath, lastFrameSize.Width, lastFrameSize.Height);
            }
            else
            {
                aviWriter = new AVIWriter();
                aviWriter.Codec = codec;
                aviWriter.FrameRate = (int)Math.Round(frameRate);
                aviWriter.Open(recPath, lastFrameSize.Width, lastFrameSize.Height); 
            }
            // The counter is reset before the flag is raised so the first written frame is counted
            // from zero.
            frameCounterRecording = 0;
            recording = true;
        }

        public override int GetTotalFramesCount()
        {
            return frameCounterRecording;
        }

        public override void StopRecording()
        {
            // Clearing the flag first stops both frame handlers from adding frames. The writers
            // are then closed but kept until the next StartRecording disposes them.
            recording = false;
            if (aviWriter != null)
            {
                aviWriter.Close();
            }
            if (simpleAviWriter != null)
            {
                simpleAviWriter.Close();
            }
        }

        /// <summary>
        /// The player starts at the origin with the owner's size. Each Paint handler is removed
        /// before it is added, so repeated calls do not subscribe twice. The owner turns black so
        /// the letterbox bars are black.
        /// </summary>
        private void CreateVideoSourcePlayer()
        {
            videoSourcePlayer = new AForge.Controls.VideoSourcePlayer();
            videoSourcePlayer.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            videoSourcePlayer.ForeColor = System.Drawing.Color.White;
            videoSourcePlayer.Location = new System.Drawing.Point(21, 27);
            videoSourcePlayer.Name = "videoSourcePlayer" + this.GetHashCode();
            videoSourcePlayer.Size = OwnerControl.Size;
            videoSourcePlayer.Dock = DockStyle.None;
            videoSourcePlayer.TabIndex = 0;
            videoSourcePlayer.VideoSource = null;
            videoSourcePlayer.BorderColor = Color.Black;
            videoSourcePlayer.Location = new Point(0, 0);
            videoSourcePlayer.Paint -= new PaintEventHandler(this.videoSourcePlayer_Paint);
            videoSourcePlayer.Paint += new PaintEventHandler(this.videoSourcePlayer_Paint);
            OwnerControl.Paint -= new PaintEventHandler(this.OwnerControl_Paint);
            OwnerControl.Paint += new PaintEventHandler(this.OwnerControl_Paint);

            videoSourcePlayer.MouseClick += new MouseEventHandler(videoSourcePlayer_MouseClick);

            OwnerControl.BackColor = Color.Black;
            if (OwnerControl is Form)
            {
                ((Form)OwnerControl).AutoScroll = false;
            }

            videoSourcePlayer.NewFrame += new AForge.Controls.VideoSourcePlayer.NewFrameHandler(videoSourcePlayer_NewFrame);

            // Points the non-DirectX overlay at the player as its hosting window.
            VideoOverlay.NonDXModeSetHostingWindow(videoSourcePlayer);
        }

        /// <summary>
        /// Applies the bounds that CheckAspectRatio computed off the UI thread, but only when they
        /// exist and differ from the current ones.
        /// </summary>
        private void OwnerControl_Paint(object sender, PaintEventArgs e)
        {
            if (videoSourcePlayer != null)
            {
                if (!videoSourcePlayer.Bounds.Equals(newVideoSourcePlayerBounds) && !newVideoSourcePlayerBounds.IsEmpty)
                {
                    videoSourcePlayer.Bounds = newVideoSourcePlayerBounds;
                }
            }
        }

        /// <summary>
        /// Runs for every decoded frame. frameCounter counts from the start of preview, so the rate
        /// is an average: 10 frames after 2.5 s gives 4.0 fps.
        /// </summary>
        private void videoSourcePlayer_NewFrame(object sender, ref Bitmap image)
        {
            CheckAspectRatio(image);

            frameCounter++;

            if (frameCounter % 10 == 0)
            {
                frameRate = Math.Round(frameCounter / sw.Elapsed.TotalSeconds, 1, MidpointRounding.ToEven);
            }

            // Bitmaps go to AVIWriter here; MJPG recordings are fed from MyVideoSource_NewRawFrame
            // instead.
            if (recording && aviWriter != null)
            {
                aviWriter.AddFrame(image);
                frameCounterRecording++;
            }
        }

        /// <summary>
        /// Recomputes the letterboxed bounds when the frame size or the owner size changes, or
        /// while the player still has zero size. Example: owner 800x400 (aspect 2.0), frame 640x480
        /// (1.333). The control is wider, so width = 400 * 1.333 = 533 and X = (800 - 533) / 2 =
        /// 133, with Y = 0.
        /// </summary>
        void CheckAspectRatio(Bitmap image)
        {
            if (!lastFrameSize.Equals(image.Size) || !lastOwnerControlSize.Equals(OwnerControl.Size) ||
                videoSourcePlayer.Width == 0 || videoSourcePlayer.Height == 0)
            {
                try
                {
                    // Guards both divisions. The stored sizes are not updated here, so the check
                    // runs again on the next frame.
                    if(image.Height == 0 || OwnerControl.Height == 0)
                    {
                        return;
                    }
                    float frameAspect = (float)image.Width / (float)image.Height;

                    float controlAspect = (float)OwnerControl.Width / (float)OwnerControl.Height;
                    Rectangle correctBounds = OwnerControl.Bounds;

                    if (controlAspect > frameAspect)
                    {
                        correctBounds.Width = (int)((float)correctBounds.Height * frameAspect);
                        correctBounds.X = (OwnerControl.Bounds.Width - correctBounds.Width) / 2;
                        correctBounds.Y = 0;
                    }
                    else
                    {
                        correctBounds.Height = (int)((float)correctBounds.Width / frameAspect);
                        correctBounds.Y = (OwnerControl.Bounds.Height - correctBounds.Height) / 2;
                        correctBounds.X = 0;
                    }
                    
                    newVideoSourcePlayerBounds = correctBounds;
                    lastFrameSize = image.Size;
                    lastOwnerControlSize = OwnerControl.Size;
                    // A player still at zero size would show nothing, so the owner is repainted to
                    // let OwnerControl_Paint apply the new bounds.
                    if (videoSourcePlayer.Width == 0 || videoSourcePlayer.Height == 0)
                    {
                        OwnerControl.Invalidate();
                    }
                }
                catch
                { }
            }
        }

        void videoSourcePlayer_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void videoSourcePlayer_Paint(object sender, PaintEventArgs e)
        {
            // The overlay bitmap is stretched over the whole player. The lock is shared with
            // whatever replaces LastBitmap, so the bitmap is not swapped during the draw.
            if (VideoOverlay.VideoOverlayEnabled && VideoOverlay.NonDirectXMode && VideoOverlay.LastBitmap != null)
            {
                e.Graphics.CompositingMode = CompositingMode.SourceOver;
                e.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                lock (VideoOverlay.LastBitmapLock)
                {
                    e.Graphics.DrawImage(VideoOverlay.LastBitmap, 
                        new Rectangle(0, 0, videoSourcePlayer.Width, videoSourcePlayer.Height), 0, 0,
                        VideoOverlay.LastBitmap.Width, VideoOverlay.LastBitmap.Height, 
                        GraphicsUnit.Pixel, VideoOverlay.ImageAttributes);
                }
            }
        }

        private delegate void StartVideoSourceInvoked(MJPEGStream mjpegSource);

        /// <summary>
        /// Re-invokes itself on the owner's UI thread when called from another thread. It creates
        /// the player lazily and moves the NewRawFrame subscription from the old stream to the new
        /// one, so frames from a stopped stream no longer reach the recorder. It re-adds the player
        /// if StopPreview removed it. Exceptions are swallowed, so the caller still sees success.
        /// </summary>
        private void StartVideoSource(IVideoSource mjpegSource)
        {
            if (OwnerControl.InvokeRequired)
            {
                OwnerControl.Invoke(new StartVideoSourceInvoked(this.StartVideoSource), new object[] { mjpegSource });
                return;
            }

            try
            {
                if(videoSourcePlayer == null)
                {
                    CreateVideoSourcePlayer();
                }

                MJPEGStream oldMjpegSource = videoSourcePlayer.VideoSource as MJPEGStream;
                if (oldMjpegSource != null)
                {
                    oldMjpegSource.NewRawFrame -= MyVideoSource_NewRawFrame;
                }

                videoSourcePlayer.VideoSource = mjpegSource;
                
                MJPEGStream currentMjpegSource = videoSourcePlayer.VideoSource as MJPEGStream;
                currentMjpegSource.NewRawFrame += MyVideoSource_NewRawFrame;

                videoSourcePlayer.Start();
                if (OwnerControl != null && !OwnerControl.Controls.Contains(videoSourcePlayer))
                {
                    OwnerControl.Controls.Add(videoSourcePlayer);
                    videoSourcePlayer.BringToFront();
                }

                if (!videoSourcePlayer.Bounds.Equals(newVideoSourcePlayerBounds) && !newVideoSourcePlayerBounds.IsEmpty)
                {
                    videoSourcePlayer.Bounds = newVideoSourcePlayerBounds;
                }
            }
            catch
            { }

            
        }

        /// <summary>
        /// Appends each frame's JPEG bytes unchanged and counts it, but only while recording with
        /// the MJPG writer.
        /// </summary>
        private void MyVideoSource_NewRawFrame(object sender, NewRawFrameEventArgs eventArgs)
        {
            if (recording && simpleAviWriter != null)
            {
                simpleAviWriter.AddFrame(eventArgs.MemoryStream);
                frameCounterRecording++;
            }
        }

        private delegate void StopVideoSourceInvoked();

        /// <summary>
        /// Calls Stop only if the stream has not already reported finishing; the reference is
        /// dropped either way.
        /// </summary>
        private void HardStopVideoSource()
        {
            try
            {
                if (mjpegSource != null)
                {
                    if (!playingFinished)
                    {
                        mjpegSource.Stop();
                    }
                    mjpegSource = null;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Polls the flag 30 times at 100 ms intervals, about three seconds in all. It returns true
        /// when the stream has finished or there is no stream, and false on timeout.
        /// </summary>
        private bool WaitForVideoSource()
        {
            if (mjpegSource != null)
            {
                for (int n = 0; n < 30; n++)
                {
                    if (playingFinished)
                        return true;

                    System.Threading.Thread.Sleep(100);
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only requests a stop without blocking; WaitForVideoSource then waits for the finish.
        /// </summary>
        private void StopVideoSource()
        {
            try
            {
                if (mjpegSource != null)
                {
                    // signal to stop
                    mjpegSource.SignalToStop();
                }
            }
            catch
            { }
        }

        private void mjpegSource_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // Raised by the stream when playback ends for any reason.
            playingFinished = true;
        }

        public override void Dispose()
        {
            // Turns overlay mode off, detaches the Paint and NewFrame handlers, removes the player
            // from the owner and disposes it.
            VideoOverlay.NonDirectXMode = false;
            if (OwnerControl != null)
            {
                OwnerControl.Paint -= new PaintEventHandler(this.OwnerControl_Paint);
                if (OwnerControl.Controls.Contains(videoSourcePlayer))
                {
                    OwnerControl.Controls.Remove(videoSourcePlayer);
                }
            }
            if (videoSourcePlayer != null)
            {
                videoSourcePlayer.Paint -= new PaintEventHandler(this.videoSourcePlayer_Paint);
                videoSourcePlayer.NewFrame -= new AForge.Controls.VideoSourcePlayer.NewFrameHandler(videoSourcePlayer_NewFrame);

                videoSourcePlayer.Dispose();
            }
            videoSourcePlayer = null;
        }
    }
}
