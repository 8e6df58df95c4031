/*
 * Property-grid editor that opens the TimingEditor window modally for a list of CAN timings.
 * Before the window is shown, each timing is copied with the CANTiming copy constructor. The live
 * list is returned if the dialog ends with true, and the copies are returned otherwise.
 */
using SmartFrame.App.Module.HW.CAN;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    // The obsolete CANTiming of SmartFrame.Modules.HW.CAN would be found first otherwise.
    using CANTiming = SmartFrame.App.Module.HW.CAN.CANTiming;

    public class ChannelTimingEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Values of any other type are passed to the base UITypeEditor.
            if (value is ObservableList<CANTiming>)
            {
                ObservableList<CANTiming> current = value as ObservableList<CANTiming>;
                ObservableList<CANTiming> cancel = new ObservableList<CANTiming>();

                foreach (CANTiming timing in current)
                    cancel.Add(new CANTiming(timing));

                TimingEditor editor = new TimingEditor();

                // The assignment is queued on the editor's dispatcher, so it runs once the modal
                // loop started by ShowDialog processes it.
                editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    editor.Timings = current;
                }));

                bool? result = editor.ShowDialog();

                // The window edits current in place, so a false or null result returns the copies
                // to discard those edits.
                if (result is bool && (bool)result)
                    return current;
                else
                    return cancel;
            }

            return base.EditValue(context, provider, value);
        }
    }
}
