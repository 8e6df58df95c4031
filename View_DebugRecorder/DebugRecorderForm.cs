namespace SmartFrame
{
  namespace Modules
  {
    namespace View
    {
      namespace DebugRecorder
      {
        /// <summary>
        /// The one and only implementation of this module ;-)
        /// </summary>
        public partial class DebugRecorderForm
        {
        }
      }
    }
  }
}
