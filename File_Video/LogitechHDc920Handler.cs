/*
 * Subclass for one capture device that sets a chosen video format on the device's pin named
 * "Capture" before the decoder and the bridge sink are added, and records without a compression
 * filter. The format is set through IAMStreamConfig during CreateFilterGraph, through the
 * ManipulatePins hook, so StartPreview later connects that pin with the chosen format.
 */
using System;
using DirectShowLib;
using SmartFrame.Modules.File.Video;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Handler for the Logitech HD c920.
    /// Selects RGB24 640x360 or H264 1920x1080 on the capture pin
    /// via IAMStreamConfig and records without compression filter.
    /// </summary>
    public class LogitechHDc920Handler : CaptureFilterGraphHandler
    {
        /// <summary>
        /// Hides the base factory so that this class creates its own type.
        /// </summary>
        public static new VideoCaptureHandler CreateInstance()
        {
            return System.Activator.CreateInstance(typeof(LogitechHDc920Handler)) as VideoCaptureHandler;
        }

        /// <summary>
        /// Walks every pin of the device filter. On the "Capture" pin, the first media type that is
        /// either video RGB24 of exactly 640 by 360 or video H264 of exactly 1920 by 1080 is
        /// chosen, whichever the pin lists first. Example: for the list [RGB24 1280x720, H264
        /// 1920x1080, RGB24 640x360], the H264 type is chosen. If no type matches, the pin keeps
        /// its default format. Any error is thrown again with a prefixed message.
        /// </summary>
        protected override void ManipulatePins()
        {
            try
            {
                IEnumPins? xPins;
                this.deviceFilter.EnumPins(out xPins);
                IPin[] xPin = new IPin[1];
                IEnumMediaTypes xMediaTypes;
                AMMediaType[] amMediaType = new AMMediaType[1];
                while (xPins.Next(1, xPin, System.IntPtr.Zero) == 0)
                {
                    PinInfo info;
                    xPin[0].QueryPinInfo(out info);
                    if (info.name == "Capture")
                    {
                        AMMediaType mt = null;
                        xPin[0].EnumMediaTypes(out xMediaTypes);
                        while (xMediaTypes.Next(1, amMediaType, System.IntPtr.Zero) == 0)
                        {

                            //Get RGB24 size
                            if ((amMediaType[0].majorType == MediaType.Video) &&
                                (amMediaType[0].subType == MediaSubType.RGB24))
                            {
                                VideoInfoHeader videoInfoHeader = (VideoInfoHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(amMediaType[0].formatPtr, typeof(VideoInfoHeader));
                                // RGB24 types of any other size are skipped, and enumeration goes
                                // on.
                                if ((videoInfoHeader.BmiHeader.Height != 360) || (videoInfoHeader.BmiHeader.Width != 640))
                                {
                                    continue;
                                }
                                mt = amMediaType[0];
                                break;
                            }

                            if ((amMediaType[0].majorType == MediaType.Video) &&
                                (amMediaType[0].subType == MediaSubType.H264))
                            {
                                VideoInfoHeader videoInfoHeader = (VideoInfoHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(amMediaType[0].formatPtr, typeof(VideoInfoHeader));
                                if ((videoInfoHeader.BmiHeader.Height == 1080) && (videoInfoHeader.BmiHeader.Width == 1920))
                                {
                                    mt = amMediaType[0];
                                    break;
                                }
                            }
                        }
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(xMediaTypes);
                        if (mt != null)
                        {
                            (xPin[0] as IAMStreamConfig).SetFormat(mt);
                        }

                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xPin[0]);
                    // QueryPinInfo returns a reference to the owning filter, which is released
                    // here together with the pin.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(info.filter);
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(xPins);
            }
            catch (System.Exception x)
            {
                throw new Exception("Logitech HD c920 Handler: Error creating device: " + x.Message);
            }
        }

        /// <summary>
        /// Returning null makes StartRecording connect the bridge source straight to the AVI
        /// writer, with no compressor.
        /// </summary>
        protected override IBaseFilter CreateAndAddCompressionFilter()
        {
            return null;
        }
    }
}
