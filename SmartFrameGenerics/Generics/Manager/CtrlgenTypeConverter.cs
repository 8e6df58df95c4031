using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Generics.Manager
{
    /// <summary> General converter to list of declared names </summary>
    /// <remarks>
    /// Base class for lists with an explicit converter</remarks>
    public class StringListConverter : StringConverter
    {
        /// <summary>
        /// Returning true makes a property grid show a drop-down of the standard values.
        /// </summary>
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true restricts the property to the listed values, so free text is not offered.
        /// </summary>
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary> Device name to list of values </summary>
    /// <remarks>This converter provides a selection of known/managable devices</remarks>
    public sealed class DeviceNameConverter : StringListConverter
    {
        /// <summary>
        /// Public and mutable: a change affects every property using this converter. The list order
        /// is the drop-down order.
        /// </summary>
        public static List<string> DeviceNames = new List<string>
        {
            CamManagerUtil.DEVICE_WEBcamC920,
            CamManagerUtil.DEVICE_WEBcamADS,
            CamManagerUtil.DEVICE_MJPEGCam,
            CamManagerUtil.DEVICE_RTSP,
            CamManagerUtil.DEVICE_SMS_MJPEGCam
        };

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceNames);
        }
    }

    /// <summary> Device name to list of values for multichannel </summary>
    /// <remarks>This converter provides a selection of known/managable devices</remarks>
    public sealed class MCDeviceNameConverter : StringListConverter
    {
        /// <summary>
        /// Same choices as DeviceNameConverter, without the MJPEG camera.
        /// </summary>
        public static List<string> DeviceNames = new List<string>
        {
            CamManagerUtil.DEVICE_WEBcamC920,
            CamManagerUtil.DEVICE_WEBcamADS,
            CamManagerUtil.DEVICE_RTSP,
            CamManagerUtil.DEVICE_SMS_MJPEGCam
        };

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DeviceNames);
        }
    }

    /// <summary> "Multichannel" to list of values </summary>
    /// <remarks>This converter provides a selection of known/managable compression methods (Multichannel)</remarks>
    public sealed class CompressionNameConverter : StringListConverter
    {
        /// <summary>
        /// H264 is the only compression offered.
        /// </summary>
        public static List<string> CompressionNames = new List<string>
        {
            CompressionMethods.H264
        };

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(CompressionNames);
        }
    }

    /// <summary> Device name to list of values for multichannel </summary>
    /// <remarks>This converter provides a selection of known/managable devices</remarks>
    public sealed class StreamDeviceNameConverter : StringListConverter
    {
        /// <summary>
        /// Same entries as MCDeviceNameConverter, listed with the network sources first.
        /// </summary>
        public static List<string> DisplayNames = new List<string>
        {
            CamManagerUtil.DEVICE_RTSP,
            CamManagerUtil.DEVICE_SMS_MJPEGCam,
            CamManagerUtil.DEVICE_WEBcamC920,
            CamManagerUtil.DEVICE_WEBcamADS
        };

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DisplayNames);
        }
    }
}
