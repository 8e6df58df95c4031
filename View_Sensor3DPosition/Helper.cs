/*
 * Reads a sensor key from the digits after the last "ID" in a message name.
 */
using System;
using System.Linq;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    public static class Helper
    {
        public static int getSensorKeyFormMessageName(string name)
        {
            int id = -1;
            if (name.Contains(CONSTS.ID))
                Int32.TryParse(name.Substring(name.LastIndexOf(CONSTS.ID) + 2), out id);
            return id;
        }
    }
}
