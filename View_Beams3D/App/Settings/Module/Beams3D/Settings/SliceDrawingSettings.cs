/*
 * Serializable drawing settings for one SNR slice of the 3D beam view, stored through the base
 * class's GetValue/SetValue and shown in the HMI property browser. It implements
 * BeamDrawingParamsIfc, whose ThresholdSettings is served by the Thresholds list.
 * SNRSliceResultsForDrawing listens to these properties: changes to ZPos, SNRClipping, DrawMode,
 * RangeMode or the Thresholds list mark its surface for rebuild, AlphaValue is pushed onto the
 * existing surface, and PlainColor forces a rebuild only in PlainAlpha mode. DoDraw is not watched
 * there.
 */
namespace SmartFrame.App.Settings.Module.Beams3D.Settings
{
    using SmartFrame.App.Settings.Module.View;
    using SmartFrame.Basic;
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    [Serializable]
    public class SliceDrawingSettings : BaseSettingsSerializable, BeamDrawingParamsIfc
    {
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "ZPos", "ZPos")]
        public float ZPos
        {
            get
            {
                return GetValue(0.5f);
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "AlphaValue", "AlphaValue")]
        public byte AlphaValue
        {
            get
            {
                // Byte alpha; the default 255 draws the slice fully opaque. A change updates the
                // surface in place instead of rebuilding it.
                return GetValue<byte>(255);
            }
            set
            {
                SetValue(value);
            }
        }


        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "SNRClipping", "SNRClipping")]
        public float SNRClipping
        {
            get
            {
                // Default 5; any change rebuilds the slice surface.
                return GetValue<float>(5f);
            }
            set
            {
                SetValue(value);
            }
        }


        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "DoDraw", "DoDraw")]
        public bool DoDraw
        {
            get
            {
                return GetValue<bool>(true);
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "PlainColor", "PlainColor")]
        public Color PlainColor
        {
            get
            {
                // Default blue; it only matters while DrawMode is PlainAlpha, which is why changes
                // in other modes leave the surface alone.
                return GetValue(Color.Blue);
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "DrawMode", "DrawMode")]
        public BeamDrawingSettings.DrawModes DrawMode
        {
            get
            {
                return GetValue(() => BeamDrawingSettings.DrawModes.Thresholds);
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "RangeMode", "RangeMode")]
        public BeamDrawingSettings.RangeModes RangeMode
        {
            get
            {
                return GetValue(() => BeamDrawingSettings.RangeModes.Both);
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Read-only IList view needed by BeamDrawingParamsIfc; it returns the same Thresholds
        /// object, so edits through either property reach one list.
        /// </summary>
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "ThresholdSettings", "ThresholdSettings")]
        public IList<ThresholdDrawingSettings> ThresholdSettings
        {
            get
            {
                return Thresholds;
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(SliceDrawingSettings), "Misc", "Thresholds", "Thresholds")]
        public ObservableList<ThresholdDrawingSettings> Thresholds
        {
            get
            {
                // Without a stored value the default comes from BeamDrawingSettings.DefThresholds.
                // Notifications raised by this list itself mark the slice surface dirty.
                return GetValue(BeamDrawingSettings.DefThresholds);
            }
            set
            {
                SetValue(value);
            }
        }

        public SliceDrawingSettings()
        {
        }

        /// <summary>
        /// Deserialization constructor; the serialized values go to the base class.
        /// </summary>
        public SliceDrawingSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
