using System;

namespace SmartFrame.Modules.View.DataRecorder
{
    /// <summary>
    /// Device keys from the message names of the CAN specification.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Returns the number after the last "ID" in the name, or -1 if there is none or it does
        /// not parse; for example "CoPro_Bumper_ID3" gives 3.
        /// </summary>
        public static int getSensorKeyFromMessageName(string name)
        {
            int id = -1;
            if (name != null && name.Contains(CONSTS.ID))
                Int32.TryParse(name.Substring(name.LastIndexOf(CONSTS.ID) + CONSTS.ID.Length), out id);
            return id;
        }
    }
}
