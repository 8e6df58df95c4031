/*
 * Keeps a rolling pre-buffer of the newest data covering PreBufferedTime. Initialization takes the
 * current host time stamp as the window start and converts the configured time into host clock
 * ticks; each HandlePrebuffer call appends the new item, slides the start forward and drops items
 * older than it. Subclasses provide the storage and time stamps through the abstract members, and
 * each method here returns false without acting when pre-buffering is disabled.
 */
using SmartFrame.App.IO;
using SmartFrame.App.Manager;

namespace SmartFrame.App.Module
{
    public abstract class FileSinkModulePreBuffer : FileSinkModule
    {

        protected long StartTimePreBuffer;
        protected long TimeSpanPreBuffer;

        public FileSinkModulePreBuffer()
            : base()
        { }

        protected abstract int GetPreBufferCount();
        protected abstract void RemoveFirstPreBufferElement();
        protected abstract long GetTimeStampNewData();
        protected abstract long GetTimeStampFirstPreBufferElement();
        protected abstract bool AddNewDataToPreBuffer();
        protected abstract bool OnPreBufferInit();
        protected abstract bool OnPreBufferReset();

        protected override bool InitializePreBuffer()
        {
            if (!FSSettings.IsPreBufferingEnabled)
                return false;

            timingHelper.GetCurrentHostTimeStamp(ref StartTimePreBuffer);

            // The product is in clock ticks, e.g. 5 with a 10,000,000 Hz clock gives 50,000,000.
            TimeSpanPreBuffer = FSSettings.PreBufferedTime * timingHelper.HostTiming.ClockFrequency;

            return OnPreBufferInit();
        }

        protected override bool ResetPrebuffer()
        {
            if (!FSSettings.IsPreBufferingEnabled)
                return false;
            return OnPreBufferReset();
        }

        protected override bool HandlePrebuffer()
        {
            if (!FSSettings.IsPreBufferingEnabled)
                return false;

            long dataTimeStamp = GetTimeStampNewData();

            AddNewDataToPreBuffer();

            // Once data is at least one span past the start, the start trails it by exactly one
            // span, e.g. span 100, start 0 and data at 130 move the start to 30.
            if (dataTimeStamp - StartTimePreBuffer >= TimeSpanPreBuffer)
            {
                StartTimePreBuffer = dataTimeStamp - TimeSpanPreBuffer;
            }

            // clear unused memory
            while (GetPreBufferCount() > 0 && GetTimeStampFirstPreBufferElement() < StartTimePreBuffer)
            {
                RemoveFirstPreBufferElement();
            }
            return true;
        }    

    }

}
