using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TargetDraw.Settings;
using System;
using System.Xml.Serialization;


namespace SmartFrame.Modules.File.Video.Settings
{
    /// <summary>
    /// Pairs a VideoOverlayHelper with a recording timestamp for XML export. The version lets files
    /// from older versions load with defaults.
    /// </summary>
    public class OverlaySettingsForXMLExport
    {
        /// <summary>
        /// the XML Serializer for serializing and deserializing this class
        /// </summary>
        public  XmlSerializer XMLSerializer { get { return xmlSerializer; } }
        /// <summary>
        /// The extra types let the serializer handle the helper and speed display settings. This
        /// read-only property is itself skipped, because XmlSerializer writes only public
        /// read/write members.
        /// </summary>
        private XmlSerializer xmlSerializer = new XmlSerializer(
            typeof(OverlaySettingsForXMLExport),
            new Type[] {typeof(VideoOverlayHelper), typeof(VideoOverlaySpeedDisplaySettings)});

        // increase this version after implementing new settings.
        // with this version the settings of old XML-files from
        // previous versions can be loaded with default settings
        private int version = 1;

        /// <summary>
        /// Needed by XmlSerializer to deserialize. It leaves VideoOverlayHelper null and
        /// DateTimeTicks at 0.
        /// </summary>
        public OverlaySettingsForXMLExport()
        {
        }

        public OverlaySettingsForXMLExport(VideoOverlayHelper videoOverlayHelper)
        {
            VideoOverlayHelper = videoOverlayHelper;
            // Local-time ticks; the DateTime kind is not kept.
            DateTimeTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// version of the file, will be compared with the version of actually
        /// serialized or deserialized object
        /// </summary>
        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// if recording video the current Ticks value is used,
        /// when playing back a video the Ticks are used for synchronicity
        /// </summary>
        public long DateTimeTicks { get; set; }

        /// <summary>
        /// the VideoOverlayHelper to be serialized
        /// </summary>
        public VideoOverlayHelper VideoOverlayHelper { get; set; }

        /// <summary>
        /// Copies the loaded values onto the live helper instead of replacing it, so properties not
        /// listed keep their current values. VideoOverlayHelper must be non-null here.
        /// </summary>
        internal void ApplyLoadedXMLSettings(VideoOverlayHelper videoOverlayHelper)
        {
            videoOverlayHelper.FieldOfView = VideoOverlayHelper.FieldOfView;
            videoOverlayHelper.CameraDirection = VideoOverlayHelper.CameraDirection;
            videoOverlayHelper.CameraLocation = VideoOverlayHelper.CameraLocation;
            videoOverlayHelper.RenderLanes = VideoOverlayHelper.RenderLanes;
            videoOverlayHelper.DirectionChangeDelta = VideoOverlayHelper.DirectionChangeDelta;
            videoOverlayHelper.Scaling = VideoOverlayHelper.Scaling;
            videoOverlayHelper.RenderGuideLines = VideoOverlayHelper.RenderGuideLines;
            videoOverlayHelper.ObjectScalingFactor = VideoOverlayHelper.ObjectScalingFactor;
            videoOverlayHelper.ObjectZPosOffset = VideoOverlayHelper.ObjectZPosOffset;
            videoOverlayHelper.RenderStrings = VideoOverlayHelper.RenderStrings;
            // The speed display settings object is shared with this export object, so the next
            // line also changes it here. A file without ticks yields DateTime.MinValue.
            videoOverlayHelper.SpeedDisplaySettings = VideoOverlayHelper.SpeedDisplaySettings;
            videoOverlayHelper.SpeedDisplaySettings.FileStartDateTime = new DateTime(DateTimeTicks);
        }
    }
}
