using System;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Value a sequence item sends; null keeps the command's own value.
    /// </summary>
    [Serializable]
    public class SMSParValueForCommander : Basic.INotifyPropertyChangedImpl
    {
        string parValue;
        public string ParValue
        {
            get { return parValue; }
            set
            {
                if (!object.Equals(parValue, value))
                {
                    parValue = value;
                    NotifyPropertyChanged(nameof(ParValue));
                }
            }
        }

        public SMSParValueForCommander() { }

        public SMSParValueForCommander(SMSCommand cmd)
        {
            parValue = cmd?.ParValue;
        }

        public SMSParValueForCommander(SMSParValueForCommander other)
        {
            parValue = other?.ParValue;
        }

        public void AdjustForCaller(SMSParValueForCommander caller)
        {
            if (caller?.ParValue != null)
                ParValue = caller.ParValue;
        }

        public static void AdjustCommandForCaller(SMSCommand cmd, SMSParValueForCommander caller)
        {
            if (cmd == null || caller?.ParValue == null || cmd.ValueFixed)
                return;
            cmd.ParValue = caller.ParValue;
        }

        public string LogString(SMSCommand refCmd)
        {
            return "Value " + (ParValue ?? refCmd?.ParValue);
        }
    }
}
