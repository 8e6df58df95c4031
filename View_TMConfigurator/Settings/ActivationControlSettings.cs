using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Persists the plot help-line option, readable from both the old and the current serialized
    /// format.
    /// </summary>
    [Serializable]
    public class ActivationControlSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Se non visualizza più linee di aiuto per organizzare nell'area di plot
        /// </summary>
        [Browsable(false)]
        public bool ShowHelpLines
        {
            // Defaults to true when never set.
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        public ActivationControlSettings()
            : base()
        {
        }

        /// <summary>
        /// Ctor used for deserialization
        /// </summary>
        /// <param name="info">Info used for deserialization</param>
        /// <param name="context">Context of the operation</param>
        public ActivationControlSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                // Only the old format is read entry by entry here. Otherwise ShowHelpLines keeps
                // what the base constructor left or the default.
                if (isOldPersistence)
                {
                    ShowHelpLines = info.GetBoolean("ShowHelpLines");
                }
            }
            catch (Exception ex)
            {
                // A missing or malformed entry is reported, and the object is still constructed
                // with the default value.
                App.Manager.ErrorManager.Instance.HandleException(ex, App.Manager.SwitchLevel.Error);
            }
        }

        /// <summary>
        /// Serialisierungs Methode
        /// </summary>
        /// <param name="info">Serialisierungs Informationen.</param>
        /// <param name="context">Serialisierung Quelle</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written under the same name the old-format reader looks for.
            info.AddValue("ShowHelpLines", ShowHelpLines);
        }
    }
}
