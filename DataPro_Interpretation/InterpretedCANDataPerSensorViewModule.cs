/*
 * Base for views that show one sensor at a time, chosen from a combo box. InitComboBox fills the
 * box with the specification sensors that useSensor accepts and records in mapBoxToNr the sensor
 * index behind each entry. Index2Sensor turns a box index back into that sensor index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.View;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Module;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public abstract class InterpretedCANDataPerSensorViewModule : InterpretedCANDataViewModule
    {
        public InterpretedCANDataPerSensorViewModule(SmartFrameForm form)
            : base(form)
        {
        }

        /// <summary>
        /// Returns -1 for an empty view or an index outside the box. Example: with sensors 0 to 3
        /// and sensor 1 rejected, the mapping is [0, 2, 3], so index 1 yields sensor 2.
        /// </summary>
        protected int Index2Sensor(int idx)
        {
            if (this.mapBoxToNr.Count > idx && idx >= 0)
            {
                return this.mapBoxToNr[idx];
            }
            return -1; // if view is empty
        }

        /// <summary>
        /// Subclasses override this to filter differently; the default keeps sensors whose
        /// UsageType is below 30.
        /// </summary>
        protected virtual bool useSensor(Sensor s)
        {
            return 30 > s.UsageType;
        }

        protected void InitComboBox(System.Windows.Forms.ComboBox comboBox, DataGridSelectionViewSettings settings)
        {
            // Without a specification, the box and mapping are left as they were.
            if (null == this.interpretedCANDataForInit || null == this.interpretedCANDataForInit.SensorList)
            {
                return; // no spec loaded..
            }
            comboBox.Items.Clear();
            this.mapBoxToNr.Clear();

            int i = 0;
            foreach (var s in this.interpretedCANDataForInit.SensorList)
            {
                if (useSensor(s))
                {
                    comboBox.Items.Add(s.SensorName);
                    this.mapBoxToNr.Add(i);
                }
                ++i;
            }

            if (!this.mapBoxToNr.Any())
            {
                return;  // no sensor to be shown.. no Template -> no Target -> no Signal -> nothing to be shown..
            }

            // Clamps the stored selection into range: zero or less becomes 0, and a saved 5 with
            // three entries becomes 2.
            if (0 >= settings.SelectedID)
            {
                settings.SelectedID = 0;
            }

            if (settings.SelectedID >= comboBox.Items.Count)
            {
                settings.SelectedID = (comboBox.Items.Count - 1);
            }

            comboBox.SelectedIndex = settings.SelectedID;
        }

        private List<int> mapBoxToNr = new List<int>();
    }
}
