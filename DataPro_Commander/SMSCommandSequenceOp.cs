/*
 * Defines operation codes for named commands and named sequences. Each code is built by OR-ing a
 * target flag (0 or 0x10) with an action code from 0 to 5. Codes 0xfc to 0xff are standalone
 * operations outside that scheme.
 */
using SmartFrame.Basic;
using System.Collections.Generic;
using SmartFrame.Modules.DataPro.Commander.Properties;

namespace SmartFrame.Modules.DataPro.Commander
{
    #region DataPro CommandOP to use named commands within DataFile
    // defintion of possible commands
    public enum SMSCommandSequenceOp
    {
        NamedCommand = 0,
        /// <summary>
        /// Bit 0x10 selects sequences; because NamedCommand is 0, each command code equals its
        /// plain action code.
        /// </summary>
        NamedSequence = 0x10,

        List = 0,
        Add = 1,
        Update = 2,
        Get = 3,
        Remove = 4,
        Send = 5,

        ListNamedCommand = NamedCommand | List,
        AddNamedCommand = NamedCommand | Add,
        UpdateNamedCommand = NamedCommand | Update,
        GetNamedCommand = NamedCommand | Get,
        RemoveNamedCommand = NamedCommand | Remove,
        SendNamedCommand = NamedCommand | Send,

        /// <summary>
        /// Example: AddNamedSequence = 1 | 0x10 = 0x11, and SendNamedSequence = 0x15.
        /// </summary>
        ListNamedSequence = ListNamedCommand | 0x10,
        AddNamedSequence = AddNamedCommand | 0x10,
        UpdateNamedSequence = UpdateNamedCommand | 0x10,
        GetNamedSequence = GetNamedCommand | 0x10,
        RemoveNamedSequence = RemoveNamedCommand | 0x10,
        SendNamedSequence = SendNamedCommand | 0x10,

        BreakRunningBatch = 0xfc,
        ExportSequencesToFile = 0xfd,
        ImportSequencesFromFile = 0xfe,
        GetResolvedSequence = 0xff,
    }
    #endregion
}
