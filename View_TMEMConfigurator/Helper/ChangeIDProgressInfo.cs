/*
 * Holds a message, an optional error-display flag and a progress number, all set once by the
 * constructor.
 */
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class ChangeIDProgressInfo
    {
        public string Message { get; private set; }
        public bool? ShowErrors { get; private set; }
        public int Progress { get; private set; }

        /// <summary>
        /// Omitted arguments leave an empty message, a null flag and progress -1.
        /// </summary>
        public ChangeIDProgressInfo(string message = "", bool? showErrors = null, int progress = -1)
        {
            Message = message;
            ShowErrors = showErrors;
            Progress = progress;
        }
    }
}
