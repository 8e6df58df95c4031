/*
 * A progress record that pairs a test protocol wrapper with a device error state and a flag saying
 * whether that state should be set.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class CheckDevicesProgress
    {
        public TestProtocolWrapper Wrapper { get; private set; }
        public DeviceErrorStates ErrorState { get; private set; }
        /// <summary>
        /// The false default is always overwritten by the constructor.
        /// </summary>
        public bool SetState { get; private set; } = false;
        
        public CheckDevicesProgress(TestProtocolWrapper wrapper, DeviceErrorStates errorState, bool setState)
        {
            Wrapper = wrapper;
            ErrorState = errorState;
            SetState = setState;
        }
        
    }
}
