using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Manager;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings Class for display and control of the coloured z - legend with alpha channel
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SNRBeamSettingsConverter))]
    public class AlphaGradientValueLegendSettings : ValueLegendSettings, ISerializable
    {
        /// <summary>
        /// Alpha value of legend start in spacetime diagrams.
        /// </summary>
        public byte AlphaStartValue
        {
            // The four alpha values are stops of the legend from start to end; each setter raises
            // AlphaValuesChanged and a property change so views can redraw.
            get { return alphaStartValue; }
            set
            {
                alphaStartValue = value;
                RaiseAlphaValuesChangedEvent();
            }
        }

        /// <summary>
        /// Alpha value of legend first mid point in spacetime diagrams.
        /// </summary>
        public byte AlphaMidValue1
        {
            get { return alphaMidValue1; }
            set
            {
                alphaMidValue1 = value;
                RaiseAlphaValuesChangedEvent();
            }
        }

        /// <summary>
        /// Alpha value of legend second mid point in spacetime diagrams.
        /// </summary>
        public byte AlphaMidValue2
        {
            get { return alphaMidValue2; }
            set
            {
                alphaMidValue2 = value;
                RaiseAlphaValuesChangedEvent();
            }
        }


        /// <summary>
        /// Alpha value of legend end in spacetime diagrams.
        /// </summary>
        public byte AlphaEndValue
        {
            get { return alphaEndValue; }
            set
            {
                alphaEndValue = value;
                RaiseAlphaValuesChangedEvent();
            }
        }



        /// <summary>
        /// Defaults fade from nearly opaque at the start to nearly transparent at the end.
        /// </summary>
        byte alphaStartValue = 245;
        byte alphaMidValue1 = 120;
        byte alphaMidValue2 = 40;
        byte alphaEndValue = 15;

        private void RaiseAlphaValuesChangedEvent()
        {
            if (AlphaValuesChanged != null)
            {
                AlphaValuesChanged(this, EventArgs.Empty);
            }

            // A single fixed property name is reported for all four alpha values, so listeners
            // cannot tell which one changed.
            NotifyPropertyChanged("AlphaValueLegendSettings");
        }


        /// <summary>
        /// Constructor for AlphaGradientValueLegendSettings
        /// </summary>
        public AlphaGradientValueLegendSettings()
        {
            //defaults
            ColorMap = HelperMethods.ColorMaps.Red;
            // The z range of the legend defaults to 0..50 with full legacy alpha.
            LowLimit = 0;
            HighLimit = 50;
            AlphaValue = 255;
        }


        /// <summary>
        /// Casting ctor for serialization.
        /// </summary>
        public AlphaGradientValueLegendSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Data saved without the alpha keys throws on the first missing one; the catch keeps
            // the defaults for that value and every one read after it.
            try
            {
                alphaStartValue = info.GetByte("AlphaStartValue");
                alphaMidValue1 = info.GetByte("AlphaMidValue1");
                alphaMidValue2 = info.GetByte("AlphaMidValue2");
                alphaEndValue = info.GetByte("AlphaEndValue");
            }
            catch
            {
            }
        }


        /// <summary>
        /// Serialization method.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            //for serialization
            info.AddValue("AlphaStartValue", alphaStartValue);
            // Key names must match those read in the deserialization constructor.
            info.AddValue("AlphaMidValue1", alphaMidValue1);
            info.AddValue("AlphaMidValue2", alphaMidValue2);
            info.AddValue("AlphaEndValue", alphaEndValue);
        }


        /// <summary>
        /// Raised when one of the alpha values changes.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler AlphaValuesChanged;


        /// <summary>
        /// Only for Legacy
        /// </summary>
        [Browsable(false)]
        public byte AlphaValue { get; set; }

        /// <summary>
        /// Hidden from the property grid; these values are not written by GetObjectData here.
        /// </summary>
        [Browsable(false)]
        public bool AutoScaleLowLimit { get; set; }

        [Browsable(false)]
        public bool AutoScaleHighLimit { get; set; }

        [Browsable(false)]
        public bool LogScale { get; set; }

        [Browsable(false)]
        public byte LogBase { get; set; }

    }
}
