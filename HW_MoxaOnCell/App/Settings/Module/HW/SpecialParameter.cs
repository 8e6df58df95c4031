/*
 * Enum of three parameter kinds, marked Obsolete so any use is flagged.
 */
using System;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.HW
{
    [Obsolete]
    public enum SpecialParameter
    {
        Custom, SaveToEEPROM, TimeSync, 
    }
}
