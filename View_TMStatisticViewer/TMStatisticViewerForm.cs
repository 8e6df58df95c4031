/*
 * Hosts five tab pages of statistic views and routes incoming data to them. A settings object
 * assigned through Settings is bound to the form and passed to all five child controls. Load reads
 * it to restore the selected tab, so Settings must be set before the form loads. The module class
 * calls the internal Handle methods with command parameters, sensor display settings, class
 * descriptions and class mappings. The stored description and mapping are exposed again through
 * getClassDescriptor, getMappingOfSensor and usedClasses.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls;
using System.Windows.Forms;
using SmartFrame.App.Module.IO;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl;

namespace SmartFrame.Modules.View.TMStatisticViewer
{
    public partial class TMStatisticViewerForm : SmartFrameForm
    {
        private TMStatisticViewerSettings settings;
        private ItemSetDescription<int> ClassDescription;
        /// <summary>
        /// Fallback returned by getMappingOfSensor when no class manager has been received yet, or
        /// when the manager returns no mapping for an ID.
        /// </summary>
        private static SensorObjectClassMapping defClassMapping = SensorObjectClassMapping.Create(UnitType.Unknown, -1);
        private ObjectClassManager ClassManager;

        public object Settings
        {
            get { return settings; }
            set
            {
                // Any type other than TMStatisticViewerSettings makes this cast throw. A null
                // value passes the cast but fails on the next line.
                this.settings = (TMStatisticViewerSettings)value;
                settings.SetDataBindings(this);
                SetSettingsToControls(settings);

            }
        }

        private void SetSettingsToControls(TMStatisticViewerSettings settings)
        {
            statisticMessageViewerControl.SetSettings(settings);
            countResultsViewerControl.SetSettings(settings);
            statBoxesViewerControl1.SetSettings(settings);
            sqlExportControl1.SetSettings(settings);
            perVehicleCountViewControl1.SetSettings(settings);
        }
        public TMStatisticViewerForm()
        {
            InitializeComponent();
        }

        private void TMStatisticViewerForm_Load(object sender, EventArgs e)
        {
            tabStatisticMessages.Text = Properties.Resources.tabStatisticMessages;
            tabCountingResults.Text = Properties.Resources.tabCountingResults;
            tabStatisticBoxes.Text = Properties.Resources.tabStatisticBoxes;
            tabSQLExport.Text = Properties.Resources.tabSQLExport;


            // Restores the saved tab only when the stored index is from 1 up to TabCount-1; 0,
            // negative or too-large values select the first tab. Example: with five tabs, a stored
            // 4 selects the last tab and a stored 5 selects tab 0.
            tabControl1.SelectedIndex = (tabControl1.TabCount > settings.SelectedMainTab) && (settings.SelectedMainTab > 0) ? settings.SelectedMainTab : 0;
            // Subscribed only after the initial selection, so restoring the tab does not itself
            // write back to settings.SelectedMainTab.
            tabControl1.SelectedIndexChanged += new EventHandler(tabControl1_SelectedIndexChanged);
        }

        internal void HandlePerVehicleCountData(SFCommand sfCommand)
        {
            // Parameters 9 to 13 are optional and depend on the parameter count. Length needs at
            // least 10 parameters, else it is 0. The first timestamp and frame need 11 and 12,
            // else NaN and -1. Example: a 12-parameter command takes Length, FirstTimeStamp and
            // FirstFrame from [9], [10] and [11], leaves LastTimeStamp NaN and uses [0] as
            // LastFrame.
            int Length = 10 > sfCommand.Parameters.Count ? 0 : Convert.ToInt32(sfCommand.Parameters[9]);
            float FirstTimeStamp = 11 > sfCommand.Parameters.Count ? float.NaN : Convert.ToSingle(sfCommand.Parameters[10]);
            int FirstFrame = 12 > sfCommand.Parameters.Count ? -1 : Convert.ToInt32(sfCommand.Parameters[11]);
            float LastTimeStamp = 13 > sfCommand.Parameters.Count ? float.NaN : Convert.ToSingle(sfCommand.Parameters[12]);
            int LastFrame = 14 > sfCommand.Parameters.Count ? Convert.ToInt32(sfCommand.Parameters[0]) : Convert.ToInt32(sfCommand.Parameters[13]);
            // Parameters 0 to 8 are required. Entries 1 to 7 are unboxed with direct casts, so
            // they must already be boxed ints, and entry 8 must be a boxed float; anything else
            // throws InvalidCastException, which the module's data handler swallows.
            perVehicleCountViewControl1.HandleNewData(Convert.ToInt32(sfCommand.Parameters[0]), 
                Length,
                (int)sfCommand.Parameters[1],
                (int)sfCommand.Parameters[2],
                (int)sfCommand.Parameters[3],
                (int)sfCommand.Parameters[4],
                (int)sfCommand.Parameters[5],
                (int)sfCommand.Parameters[6],
                (int)sfCommand.Parameters[7],
                (float)sfCommand.Parameters[8],
                FirstTimeStamp,
                FirstFrame,
                LastTimeStamp,
                LastFrame);
        }

        internal void HandleNewStatisticData(SFCommand sfCommand)
        {
            // Commands whose first parameter is not a DataToDisplay are ignored. The same data
            // object goes to the message, count and SQL export views, but not to the statistic
            // boxes or per-vehicle views.
            if ((sfCommand.Parameters.Count > 0) && (sfCommand.Parameters[0] is DataToDisplay))
            {
                DataToDisplay data = sfCommand.Parameters[0] as DataToDisplay;
                statisticMessageViewerControl.HandleNewData(data);
                countResultsViewerControl.HandleNewData(data);
                sqlExportControl1.HandleNewData(data);
            }
        }

        internal void HandleNewFile(object p)
        {
            // Only the message and count views are cleared, and only when ClearDataEveryReplay is
            // set; the passed object is not used.
            if (settings.ClearDataEveryReplay)
            {
                statisticMessageViewerControl.ClearData();
                countResultsViewerControl.ClearData();
            }
        }

        internal void HandleStatisticDisplaySettings(Dictionary<int, SpecificSensorSettings> sensorsettings)
        {
            // A null dictionary only triggers a relayout of the existing statistic boxes; the
            // module sends null when it receives a FlowLayoutPanel.
            if (sensorsettings == null)
            {
                statBoxesViewerControl1.UpdateStatisticBoxLayout();
                return;
            }
            statBoxesViewerControl1.RegisterStatisticDisplaySettings(sensorsettings);
        }

        internal void HandleNewClassDescription(ItemSetDescription<int> classDescription)
        {
            // Stored before notifying the count view, so any lookup made from that notification
            // already sees the new description.
            ClassDescription = classDescription;
            countResultsViewerControl.HandleNewClassDescription();
        }

        internal void HandleNewClassMapping(ObjectClassManager classMapping)
        {
            ClassManager = classMapping;
            countResultsViewerControl.HandleNewClassMapping();
        }

        internal SensorObjectClassMapping getMappingOfSensor(int ID)
        {
            // Falls back to defClassMapping both when no manager has arrived and when getMapping
            // returns null.
            return ClassManager?.getMapping(ID) ?? defClassMapping;
        }

        internal ItemDescriptor getClassDescriptor(int virtClassNr)
        {
            // An ID rejected by Unit.ValidClassID gets a descriptor built from the localized
            // invalid-class text, with "<n>???" as its second text. A valid ID missing from the
            // description, or any ID before a description has arrived, gets "Class" plus the
            // number. Example: 7 with no description yields "Class7".
            if (!Unit.ValidClassID(virtClassNr))
                return new ItemDescriptor(string.Format(Properties.Resources.className_Invalid, virtClassNr), $"<{virtClassNr}>???", string.Empty);

            if (!(ClassDescription?.ContainsKey(virtClassNr) ?? false))
                return new ItemDescriptor($"Class{virtClassNr}", string.Empty, string.Empty);

            return ClassDescription[virtClassNr];
        }

        /// <summary>
        /// Without a class manager this is the OR of two ObjectClassManager pattern constants; once
        /// a manager is set, it is the manager's UsedVirtualClasses.
        /// </summary>
        internal ushort usedClasses =>
            (ClassManager == null) ?
            (ushort)(ObjectClassManager.avgSensorLinePattern | ObjectClassManager.avgFusionLinePattern) :
            ClassManager.UsedVirtualClasses;


        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Persists the chosen tab in settings so the next Load can restore it.
            settings.SelectedMainTab = tabControl1.SelectedIndex;
        }

        internal void UpdateUI()
        {
            // Only the SQL export view takes part in the periodic UI refresh.
            sqlExportControl1.UpdateUI();
        }
    }
}
