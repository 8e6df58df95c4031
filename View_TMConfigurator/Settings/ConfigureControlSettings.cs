/*
 * Holds a Visible flag, a SensorID integer and a nested ActivationControlSettings object in
 * BaseSettingsSerializable's keyed value storage, and carries them through .NET serialization.
 * Reading from a stream goes through the SerializationInfo constructor, which copies named entries
 * only when the base reports old-style persistence. Writing goes through GetObjectData, which adds
 * the same two named entries after the base data.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    [Serializable]
    [Obsolete]
    public class ConfigureControlSettings : BaseSettingsSerializable
    {
        [Browsable(false)]
        public bool Visible
        {
            get { return this.GetValue<bool>(false); }
            set { this.SetValue(value); }
        }

        [Browsable(false)]
        public int SensorID
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }
        

        [Browsable(false)]
        public ActivationControlSettings ActivationControlSettings
        {
            // The lambda supplies a new ActivationControlSettings as the default value.
            get { return GetValue<ActivationControlSettings>(() => { return new ActivationControlSettings(); }); }
            set { SetValue(value); }
        }

        public ConfigureControlSettings()
        {
        }

        #region old deserialisation
        public ConfigureControlSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // An exception while reading old fields is reported at Info level and swallowed, so
            // the object is still built with whatever was set before the failure.
            try
            {
                if (isOldPersistence)
                {
                    #region old field loading

                    ActivationControlSettings = get(info, "ActivationControlSettings", () => { return new ActivationControlSettings(); });
                    Visible = get(info, "Visible", false);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info, false);
            }
        }
        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Passing the runtime type records the concrete type of the stored object alongside
            // its value.
            info.AddValue("ActivationControlSettings", this.ActivationControlSettings, this.ActivationControlSettings.GetType());
            info.AddValue("Visible", Visible);
        }



    }
}
