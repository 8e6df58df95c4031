
/*
 * Declares a callback signature taking a source object and DataRecorderCommandEventArgs.
 */
namespace SmartFrame.Modules.View.DataRecorder
{
    public delegate void DataRecorderCommandEventHandler(object source, DataRecorderCommandEventArgs e);
}
