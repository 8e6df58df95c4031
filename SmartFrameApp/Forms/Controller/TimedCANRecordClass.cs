/*
 * Does the same timed recording as TimedRecordClass, but only over CAN-data file sinks, by
 * overriding the SinkModules selection.
 */
using System.Collections.Generic;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Forms.Controller
{
    public class TimedCANRecordClass : TimedRecordClass
    {
        public TimedCANRecordClass(string strFileName, long lDelayTillStart = 0, long lRecordDuration = -1, bool bAutoRun = true)
            : base(strFileName, lDelayTillStart, lRecordDuration, bAutoRun) { }

        protected override List<IFileSink> SinkModules => (ControllerCore.Instance as IControllerUtil).GetCANDataFileSinkModules(ModuleManager.Instance.Modules);
    }
}
