/*
 * Plots chosen interpreted bus signals over time in a StructExplorerForm, or against one chosen
 * signal when the X axis mode is Value. Data and SetSingleValueHelper events arrive on one sink,
 * and commands arrive on a second sink. A helper event swaps the SingleValueHelper whose events
 * add single signals to the plot, and all other data goes to the base handler. UpdateData works
 * out one X value per sample and adds scaled values and that X to each matching row's plot lists
 * under viewDataLock; it then sets doRedraw, and RedrawCustom draws unless HoldPlot is on. The
 * handlers read settings without a null check, so Settings must be assigned before data or
 * commands come in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module.View;
using System.Drawing.Imaging;
using System.ComponentModel;
using SmartFrame.Modules.View.StructExplorer;
using SmartFrame.App.View;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.ICANDataOsci
{
    /// <summary>
    /// Oscilloscope view that plots interpreted bus values against elapsed time, or against a
    /// chosen signal when the X axis mode is Value.
    /// </summary>
    public class View_ICANDataOsci : InterpretedCANDataViewModule
    {
        #region Data members
        private TDataSink<InterpretedCANData> dataInput;      
        private TDataSink<SFCommand> commandInput;
        /// <summary>
        /// Epoch reference: UTC now minus this gives a TimeSpan since 1970, and form.StartTime is
        /// subtracted from that as a TimeSpan offset from the same epoch.
        /// </summary>
        private DateTime timeBase = new DateTime(1970, 1, 1);
        
        StructExplorerForm form;

        /// <summary>
        /// The delegates are kept in fields so that the same instances can be removed from an old
        /// helper later.
        /// </summary>
        OsciAvailableCheckEventHandler osciAvailableCheck;
        SingleValueEventHandler addSingleValueToOsci;

        /// <summary>
        /// Holds the last X value between calls; in Value mode a sample that yields no X value
        /// reuses the previous one unless it is still double.MaxValue.
        /// </summary>
        private double xValue;

        private ICANDataOsciSettings settings;
        #endregion

        #region Construction
        public View_ICANDataOsci()
            :base(new StructExplorerForm())
        {
            // The base constructor keeps the form as window; this typed copy avoids casting on
            // every use.
            form = (StructExplorerForm)window;

            osciAvailableCheck = singleValueHelper_OsciAvailableCheck;
            addSingleValueToOsci = singleValueHelper_AddSingleValueToOsci;

            form.MakeICANDataOsci();            
        }

        public override void CreateDataInterfaces()
        {
            dataInput = new TDataSink<InterpretedCANData>();
            commandInput = new TDataSink<SFCommand>();
            // The data sink buffers up to 10 items and accepts up to 2 sources; the command sink
            // accepts up to 5.
            dataInput.MaxBufferSize = 10;
            dataInput.GotNewDataEvent += new NewDataEventHandler(dataInterface_GotNewDataEvent);
            dataInput.MaxNrDataSources = 2;
            dataInterfaces.Add(dataInput);   
            
            commandInput.MaxNrDataSources = 5;
            commandInput.GotNewDataEvent += new NewDataEventHandler(commandInput_GotNewDataEvent);
            dataInterfaces.Add(commandInput);             
        }

        /// <summary>
        /// Only Start commands are handled. Outside Value mode, the elapsed seconds at that moment
        /// become the last X value of the array curves, so they go on from the current time and not
        /// from an old X value. The plot array data is then updated from the command and a redraw
        /// is flagged.
        /// </summary>
        void commandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.NewData is SFCommand
                && ((SFCommand)e.NewData).Command == SFCommandSwitch.Start)
            {
                if (settings.X_axis_Plot != StructExplorerForm.XAxisPlot.Value)
                {
                    TimeSpan _timeDiff = DateTime.Now.ToUniversalTime() - timeBase - form.StartTime;

                    form.DiffTime = _timeDiff.TotalSeconds;

                    form.SetLastXValueForArrayOfCurves(_timeDiff.TotalSeconds);
                }

                form.UpdatePlotArrayData((SFCommand)e.NewData);
                
                doRedraw = true;                                                
            }            
        }

        protected override void CreateMenuItemList()
        {
            //create view plot items
            tsmiList = new List<ToolStripMenuItem>();
            //plot view
            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            // The single menu item carries only a tag that routes it to the interpreted view
            // entries.
            tsmi.Tag = new MenuItemHandling(MenuSwitch.View, MenuSwitch.ViewInterpreted, 0);
            tsmiList.Add(tsmi);
        }
        #endregion

        #region DataHandling
        protected override void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Helper events are handled here and never reach the base handler; everything else
            // does.
            if (e.SyncType == SyncType.SetSingleValueHelper)
            {
                SingleValueHelper tmpHelper = e.NewData as SingleValueHelper;
                if (tmpHelper == null)
                {
                    return;
                }

                // The same helper arriving again changes nothing. For a new helper, the old one is
                // unsubscribed first so that its events stop feeding this view, and then the new
                // one is subscribed.
                if (!tmpHelper.Equals(singleValueHelper))
                {
                    if (singleValueHelper != null)
                    {
                        singleValueHelper.OsciAvailableCheck -= osciAvailableCheck;
                        singleValueHelper.AddSingleValueToOsci -= addSingleValueToOsci;
                    }

                    singleValueHelper = tmpHelper;
                    singleValueHelper.OsciAvailableCheck += osciAvailableCheck;
                    singleValueHelper.AddSingleValueToOsci += addSingleValueToOsci;
                    return;
                }
            }
            else
            {
                base.dataInterface_GotNewDataEvent(sender, e);
            }
        }

        protected override void RedrawCustom()
        {
            // HoldPlot freezes only the display; UpdateData still appends points while it is on.
            if (settings.HoldPlot || !doRedraw)
            {
                return;
            }

            form.Redraw();
        }

        protected override void UpdateData(object newData)
        {
            InterpretedCANData curCANData = newData as InterpretedCANData;

            // In Value mode the X value comes from the row named by settings.X_axis rather than
            // from the clock.
            if (settings.X_axis_Plot == StructExplorerForm.XAxisPlot.Value)
            {
                // The first pass looks for the row whose key equals settings.X_axis. For a channel
                // row (SensorID -1) the "Channel." prefix is removed, so "Channel.Speed" is looked
                // up as "Speed", and a failed lookup drops the whole sample. A sensor row supplies
                // X only when this data is a completed list triggered by that row's sensor;
                // otherwise xValue keeps its previous value.
                lock (viewDataLock)
                {
                    // Get XValue from StructRowList
                    foreach (string key in form.StructRowList.Keys)
                    {
                        if (key == settings.X_axis)
                        {
                            StructFieldRow structRow = form.StructRowList[key];
                            if (structRow.SensorID == -1)
                            {
                                // it is Channel value
                                if (!GetChannelValue(newData as List<Signal>, key.Replace("Channel.", ""), ref xValue))
                                {
                                    return;
                                }
                                break;
                            }
                            else if (structRow.SensorID >= 0 && curCANData != null &&
                                curCANData.IsCompletedSensorList && 
                                curCANData.TriggeredSensorID == structRow.SensorID)
                            {
                                Sensor curSensor = curCANData.SensorList[curCANData.TriggeredSensorID];
                                // A valid target index reads from that target's signals, and
                                // anything else reads from the control signals; if the read fails,
                                // xValue is left unchanged.
                                if (structRow.TargetID >= 0 && curSensor.TargetSignals != null &&
                                        curSensor.TargetSignals.Count > structRow.TargetID)
                                {                                    
                                    GetSignalValue(curSensor.TargetSignals[structRow.TargetID], structRow.SignalID, ref xValue); 
                                }
                                else
                                {                                    
                                    GetSignalValue(curSensor.ControlSignals, structRow.SignalID, ref xValue); 
                                }
                                break;
                            }
                        }
                    }                    
                }

                // An X value of double.MaxValue stops the sample before any row is touched.
                if (xValue == double.MaxValue)
                {
                    return;
                }
                form.XValue = xValue;
            }
            else
            {
                // Example: with now at epoch + 1000.5 s and StartTime at 1000 s, X becomes 0.5.
                TimeSpan _timeDiff = DateTime.Now.ToUniversalTime() - timeBase -form.StartTime;

                form.DiffTime = _timeDiff.TotalSeconds;

                xValue = _timeDiff.TotalSeconds;
            }
            
            // prepare plot data array
            lock (viewDataLock)
            {
                // The second pass appends one point to every row this sample feeds, all with the
                // same xValue.
                double value = 0;
                foreach (string key in form.StructRowList.Keys)
                {
                    StructFieldRow structRow = form.StructRowList[key];
                    // Rows flagged as target list arrays are not appended per sample here.
                    if (structRow.IsTargetListArray)
                    {
                        continue;
                    }
                    // The && binds tighter than ||. When newData is InterpretedCANData, the cast
                    // gives null and GetChannelValue falls back to interpretedCANData.ChannelList.
                    if (structRow.SensorID == -1 && (newData is List<Signal> || curCANData != null && curCANData.IsCompletedSensorList))
                    {
                        // it is Channel value
                        if (GetChannelValue(newData as List<Signal>, key.Replace("Channel.", ""), ref value)) 
                        {
                            structRow.ValueText = value.ToString();
                            // ValueText keeps the raw value, and the plot uses value * Division +
                            // Offset; for example 2.5 with Division 4 and Offset 10 plots 20.
                            structRow.PlotValueList.Add(((value) * structRow.Division + structRow.Offset));                            
                            structRow.PlotTimeList.Add(xValue);
                        }
                    }
                    else if (structRow.SensorID >= 0 && curCANData != null &&
                        curCANData.IsCompletedSensorList && curCANData.TriggeredSensorID == structRow.SensorID)
                    {
                        Sensor curSensor = curCANData.SensorList[curCANData.TriggeredSensorID];
                        // TargetID -1 selects the control signals, and an in-range TargetID
                        // selects that target's signals; any other TargetID adds nothing for this
                        // row.
                        if (structRow.TargetID == -1)
                        {
                            UpdateSignalValue(structRow, curSensor.ControlSignals, structRow.SignalID, xValue);                            
                        }
                        else if (curSensor.TargetSignals != null && 
                                structRow.TargetID >= 0 && structRow.TargetID < curSensor.TargetSignals.Count)
                        {                            
                            UpdateSignalValue(structRow, curSensor.TargetSignals[structRow.TargetID], structRow.SignalID, xValue); 
                        }
                    }
                }
            }                                    

            doRedraw = true;
        }

        /// <summary>
        /// Tries the given list first and falls back to the base's ChannelList when the list is
        /// null or lacks the key. Returns false when neither list has the key or the value does not
        /// convert, and leaves the ref untouched in that case. The parameter hides the xValue
        /// field, so it writes only to whatever variable the caller passes.
        /// </summary>
        private bool GetChannelValue(List<Signal> newChannelSignals, string sfrKey, ref double xValue)
        {
            object newValue;
            if (newChannelSignals == null || (newValue = InterpretedCANData.GetSignalValue(newChannelSignals, sfrKey)) == null)
            {
                newChannelSignals = interpretedCANData.ChannelList;
                if ((newValue = InterpretedCANData.GetSignalValue(newChannelSignals, sfrKey)) == null)
                {
                    return false; 
                }
            }

            try
            {
                xValue = Convert.ToDouble(newValue);
            }
            catch
            {
                return false;
            }
            return true;
        }     
        
        protected override void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber)
        { }
       
        private void singleValueHelper_AddSingleValueToOsci(object sender, SingleValueEventArgs e)
        {
            // Before any interpreted data has arrived, there is nothing to look signals up in, so
            // the request is ignored.
            if (interpretedCANData == null)
            {
                return;
            }

            int sensorID = e.SensorID;
            int targetID = e.TargetID;
            int signalID = e.SignalID;

            string fieldName = "";

            // The field name is a prefix plus the signal name: "Channel.Dist" for a channel,
            // "Radar.Dist" for a control signal, or "Radar.T2.Dist" for target 2 of a sensor named
            // Radar. Out-of-range sensor or target IDs return with nothing changed.
            if (sensorID == -1)
            {
                fieldName = AddSignalValue("Channel.", interpretedCANData.ChannelList, signalID);
            }
            else if(interpretedCANData.SensorList != null && sensorID >= 0 && sensorID < interpretedCANData.SensorList.Count)
            {
                Sensor curSensor = interpretedCANData.SensorList[sensorID];
                if (targetID == -1)
                {
                    fieldName = AddSignalValue(curSensor.SensorName + ".", curSensor.ControlSignals, signalID);
                }
                else if(curSensor.TargetSignals != null && targetID >= 0 && targetID < curSensor.TargetSignals.Count)
                {
                    fieldName = AddSignalValue(curSensor.SensorName + ".T" + targetID.ToString() + ".",
                        curSensor.TargetSignals[targetID], signalID);
                }
                else return;
            }
            else return;

            // The IDs are copied only if the form already has a row under that name; the row is
            // then set to plot, and UpdateData adds a first point straight away from the current
            // data.
            if (form.StructRowList.ContainsKey(fieldName))
            {
                form.StructRowList[fieldName].SensorID = sensorID;
                form.StructRowList[fieldName].TargetID = targetID;
                form.StructRowList[fieldName].SignalID = signalID;
                form.StructRowList[fieldName].Plot = true;
            }            
            UpdateData(interpretedCANData);
        }

        /// <summary>
        /// Adds the name to ChoosenFieldList only once and rebuilds the form's field controls under
        /// the view lock. The name is returned either way, so the caller can find the row.
        /// </summary>
        private string AddSignalValue(string sensorName, List<Signal> signalList, int signalID)
        {
            string fieldName = sensorName + signalList[signalID].Name;

            if (!settings.ChoosenFieldList.Contains(fieldName))
            {
                lock (viewDataLock)
                {
                    settings.ChoosenFieldList.Add(fieldName);

                    form.UpdateFieldControlList(settings.ChoosenFieldList); 
                }
            }
            return fieldName;
        }

        /// <summary>
        /// Out-of-range IDs add nothing. A value that cannot be read as a number is plotted as 0,
        /// so the value and time lists always grow together.
        /// </summary>
        private void UpdateSignalValue(StructFieldRow sfr, List<Signal> signalList, int signalID, double xValue)
        {
            if (signalList == null || signalID < 0 || signalID >= signalList.Count)
            {
                return;
            }
            sfr.ValueText = signalList[signalID].Value.ToString();
            double value = 0;
            if (!GetSignalValue(signalList, signalID, ref value))
            {
                sfr.PlotValueList.Add(0);
            }
            else
            {
                sfr.PlotValueList.Add((value * sfr.Division + sfr.Offset));
            }
            sfr.PlotTimeList.Add(xValue);
        }

        private bool GetSignalValue(List<Signal> signalList, int signalID, ref double signalValue)
        {
            if (signalID < 0 || signalID >= signalList.Count)
            {
                return false;
            }

            Signal curSignal = signalList[signalID];

            // Strings are rejected even when they hold numeric text, so "3.5" returns false.
            if (curSignal.Value is string)
            {
                return false;
            }

            try
            {
                signalValue = Convert.ToDouble(curSignal.Value);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private void singleValueHelper_OsciAvailableCheck(object sender, ref bool osciIsAvailable)
        {
            // ORing with true always reports the oscilloscope as available.
            bool selectedByCaseFilter = true;

            osciIsAvailable |= selectedByCaseFilter;
        }
        #endregion

        #region Settings
        public override object Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                // A value of any other type throws InvalidCastException here. The same object is
                // handed to the form, so the view and the form share one settings instance.
                settings = (ICANDataOsciSettings)value;

                ((StructExplorerForm)window).Settings = settings;

                settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);

                InitExplorer();
            }
        }

        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "PlotType")
            {
                InitExplorer();
            }
        }

        private void InitExplorer()
        {
            
        }

        protected override void InitView(InterpretedCANData newInterpretedCANData)
        {
            // Clears the reinit request without rebuilding anything; the rows come from the form's
            // field list instead.
            doViewReinit = false;
        }
        #endregion
    }
}
