/*
 * Forwards each sample-grabber callback to NewSample subscribers without passing the sample
 * itself, then releases the sample's COM reference.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace SmartFrame.Modules.File.Video
{
    public class SampleGrabberCB : ISampleGrabberCB
    {
        public event EventHandler NewSample;

        /// <summary>
        /// Buffer-mode callbacks are ignored; 0 reports success.
        /// </summary>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            NewSample?.Invoke(this, new EventArgs());

            if (pSample != null)
            {
                Marshal.ReleaseComObject(pSample);
            }

            return 0;
        }
    }
}
