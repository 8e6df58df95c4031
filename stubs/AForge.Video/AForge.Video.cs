// Stand-in for AForge.NET's AForge.Video (MJPEGStream), AForge.Video.VFW (AVI writers) and
// AForge.Controls (VideoSourcePlayer). Network cameras are not reachable here: a stream delivers
// no frames, the player draws no video and the AVI writers record nothing. Only the members the
// callers use are present.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace AForge.Video
{
    public enum ReasonToFinishPlaying { EndOfStreamReached, StoppedByUser, DeviceLost, VideoSourceError }

    public class VideoSourceErrorEventArgs : EventArgs
    {
    }

    public class NewRawFrameEventArgs : EventArgs
    {
        public MemoryStream MemoryStream { get; set; }
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);

    public delegate void PlayingFinishedEventHandler(object sender, ReasonToFinishPlaying reason);

    public delegate void NewRawFrameEventHandler(object sender, NewRawFrameEventArgs eventArgs);

    public interface IVideoSource
    {
        void Start();
    }

    /// <summary>MJPEG stream of a network camera; it is never reached here, so no frame arrives.</summary>
    public class MJPEGStream : IVideoSource
    {
        private bool running;

        public MJPEGStream(string source)
        {
            Source = source;
        }

        public string Source { get; }
        public string Login { get; set; }
        public string Password { get; set; }
        public WebProxy Proxy { get; set; }

        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;
        public event NewRawFrameEventHandler NewRawFrame;

        public void Start()
        {
            running = true;
        }

        public void SignalToStop()
        {
            Stop();
        }

        public void Stop()
        {
            if (running)
            {
                running = false;
                PlayingFinished?.Invoke(this, ReasonToFinishPlaying.StoppedByUser);
            }
        }
    }
}

namespace AForge.Video.VFW
{
    /// <summary>AVI writer for decoded frames; records nothing here.</summary>
    public class AVIWriter : IDisposable
    {
        public string Codec { get; set; }
        public int FrameRate { get; set; }

        public void Open(string fileName, int width, int height)
        {
        }

        public void AddFrame(Bitmap frameImage)
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>AVI writer for raw (already compressed) frames; records nothing here.</summary>
    public class SimnpleAVIWriter : IDisposable
    {
        public string Codec { get; set; }
        public int FrameRate { get; set; }

        public void Open(string fileName, int width, int height)
        {
        }

        public void AddFrame(MemoryStream frameData)
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace AForge.Controls
{
    using AForge.Video;

    /// <summary>Control that shows a video source; no frames arrive, so it shows only its background.</summary>
    public class VideoSourcePlayer : Control
    {
        public delegate void NewFrameHandler(object sender, ref Bitmap image);

        public event NewFrameHandler NewFrame;

        public Color BorderColor { get; set; } = Color.Black;
        public IVideoSource VideoSource { get; set; }

        public void Start()
        {
            VideoSource?.Start();
        }
    }
}
