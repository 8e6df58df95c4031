/*
 * Holds a signal ID, sensor ID, target ID and a flag for overwriting title text, exposed to a
 * property grid through localized category, name and description attributes and a custom type
 * converter. Custom serialization writes the four fields under fixed names, and the serialization
 * constructor reads them back by the same names. Both directions swallow any exception.
 */
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable, TypeConverter(typeof(InterpretedCANDataChoiceSettingsConverter))]
    public class InterpretedCANDataChoiceSettings : ISerializable, INotifyPropertyChanged
    {

        private int signalID;
        private int sensorID;
        /// <summary>
        /// Starts at -1 rather than 0. The deserialization constructor keeps this default when
        /// reading stops before the TargetID entry.
        /// </summary>
        private int targetID = -1;
        /// <summary>
        /// Defaults to true. This default survives deserialization whenever an earlier entry fails
        /// to read.
        /// </summary>
        private bool overWriteTitle = true;
        public InterpretedCANDataChoiceSettings() { }

        [LocalizableCategory("InterpretedCANDataChoiseSettings", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDisplayName("SignalID", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDescription("SignalID", typeof(InterpretedCANDataChoiceSettings))]
        public int SignalID
        {
            get { return signalID; }
            set { signalID = value; }
        }
        [LocalizableCategory("InterpretedCANDataChoiseSettings", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDisplayName("TargetID", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDescription("TargetID", typeof(InterpretedCANDataChoiceSettings))]
        public int TargetID
        {
            get { return targetID; }
            set { targetID = value; }
        }
        [LocalizableCategory("InterpretedCANDataChoiseSettings", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDisplayName("SensorID", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDescription("SensorID", typeof(InterpretedCANDataChoiceSettings))]
        public int SensorID
        {
            get { return sensorID; }
            set { sensorID = value; }
        }
        [LocalizableCategory("InterpretedCANDataChoiseSettings", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDisplayName("OverWriteTitleText", typeof(InterpretedCANDataChoiceSettings)),
        LocalizableDescription("OverWriteTitleText", typeof(InterpretedCANDataChoiceSettings))]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        public bool OverWriteTitleText
        {
            get { return overWriteTitle; }
            set { overWriteTitle = value; }
        }

        #region ISerializable Members

        /// <summary>
        /// These four entry names must match the names the serialization constructor asks for. The
        /// catch-all means a failure here leaves info only partly filled, with no error raised.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                info.AddValue("SensorID", sensorID);
                info.AddValue("SignalID", signalID);
                info.AddValue("TargetID", targetID);
                info.AddValue("OverWriteTitleText", overWriteTitle);
            }
            catch { }
        }

        /// <summary>
        /// Field initializers run first, and one failed read abandons every read after it. For
        /// example, if TargetID is absent, signalID is restored but targetID stays -1, sensorID
        /// stays 0 and overWriteTitle stays true.
        /// </summary>
        public InterpretedCANDataChoiceSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                signalID = info.GetInt32("SignalID");
                targetID = info.GetInt32("TargetID");
                sensorID = info.GetInt32("SensorID");
                overWriteTitle = info.GetBoolean("OverWriteTitleText");
            }
            catch { }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(p));
            }
        }

        #endregion
    }
}
