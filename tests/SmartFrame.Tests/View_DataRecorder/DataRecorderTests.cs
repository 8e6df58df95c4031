using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.WPF.Controls;
using Xunit;

namespace SmartFrame.Tests.View_DataRecorder
{
    /// <summary>
    /// The parts of View_DataRecorder that run here. Its window hosts the WPF recorder control,
    /// which Mono cannot load, so the module itself cannot be made: the status handling the view
    /// (and the configurator's wizard) runs on each interpreted recorder message, the recorder
    /// filters and the settings in a desktop are tested as the view uses them.
    /// </summary>
    [Collection("App")]
    public class DataRecorderTests
    {
        public DataRecorderTests()
        {
            App.Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        static InterpretedCANData Message(uint ident, int bus, params Signal[] signals)
        {
            var sensor = new Sensor { SensorName = "DataRec", InterpretationType = (int)InterpretationTypes.DataRecorderState };
            sensor.ControlSignals.AddRange(signals);
            return new InterpretedCANData { SensorList = new List<Sensor> { sensor }, TriggeredSensorID = 0, TriggerdCANFrame = new CANData { Ident = ident, CAN = bus } };
        }

        static ObservableDictionary<int, DataRecorderDevice> Devices(params DataRecorderDevice[] devices)
        {
            var dict = new ObservableDictionary<int, DataRecorderDevice>();
            foreach (var d in devices)
                dict.Add(d.Key, d);
            return dict;
        }

        /// <summary>
        /// A co-processor's status message (ident 1843 = co-processor 51) and a TMIB's (ident
        /// 1075 = 51) reach the recorder with that ID on the message's bus: fill level, state
        /// colour, recording/playing, a pending record cleared, the flags sent; the timestamp
        /// message sets its clock.
        /// </summary>
        [Fact]
        public void StatusMessagesSetFillLevelStateAndTimeOfTheirRecorder()
        {
            var onBus1 = new DataRecorderDevice(1) { BusNr = 1, CoProcessorID = 51, IsRecordingPending = true };
            var onBus2 = new DataRecorderDevice(2) { BusNr = 2, CoProcessorID = 51, IsPlayingPending = true };
            var devices = Devices(onBus1, onBus2);

            Modules.View.DataRecorder.View_DataRecorder.handleDataRecorderStatus(Message(1843, 1,
                new Signal("CoPro_DataRec_FillLevel", 42), new Signal("CoPro_DataRec_State", 1),
                new Signal("CoPro_DataRec_SaveBlockIndex", 3), new Signal("CoPro_DataRec_AutoSave", 1)), devices);
            Assert.Equal(42, onBus1.FillLevel);
            Assert.Equal(RectangleStates.Red, onBus1.CurrentState);
            Assert.True(onBus1.IsRecording && !onBus1.IsRecordingPending && onBus1.IsRecorderAlive);
            Assert.Equal(3, onBus1.SaveBlockIndex);
            Assert.True(onBus1.IsAutostartSet);
            Assert.Null(onBus1.IsEndlessLoopSet);
            Assert.Equal(0, onBus2.FillLevel);

            Modules.View.DataRecorder.View_DataRecorder.handleDataRecorderStatus(Message(1075, 2,
                new Signal("TMIB_DataRec_FillLevel", 7), new Signal("TMIB_DataRec_State", 2), new Signal("TMIB_DataRec_SaveBlockIndex", 1)), devices);
            Assert.Equal(RectangleStates.DarkGreen, onBus2.CurrentState);
            Assert.True(onBus2.IsPlaying && !onBus2.IsPlayingPending);
            Assert.Equal(7, onBus2.FillLevel);

            Modules.View.DataRecorder.View_DataRecorder.handleDataRecorderTimestamp(Message(1843, 1, new Signal("CoPro_DataRec_Timestamp", 86400)), devices);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), onBus1.CurrentTime);
        }

        /// <summary>
        /// A message whose ident maps to no co-processor, or whose bus and ID fit two recorders,
        /// changes none.
        /// </summary>
        [Fact]
        public void StatusOfAnUnknownOrAmbiguousRecorderIsIgnored()
        {
            var first = new DataRecorderDevice(1) { BusNr = 1, CoProcessorID = 52 };
            var devices = Devices(first);
            Modules.View.DataRecorder.View_DataRecorder.handleDataRecorderStatus(Message(1848, 1, new Signal("CoPro_DataRec_FillLevel", 10)), devices);
            Assert.Equal(0, first.FillLevel);

            devices.Add(2, new DataRecorderDevice(2) { BusNr = 1, CoProcessorID = 52 });
            Modules.View.DataRecorder.View_DataRecorder.handleDataRecorderStatus(Message(1844, 1, new Signal("CoPro_DataRec_FillLevel", 10)), devices);
            Assert.True(devices.Values.All(d => d.FillLevel == 0 && !d.IsRecorderAlive));
        }

        /// <summary>
        /// Every unit with a recorder gets filter ranges; a CrossDomain unit the wider object range,
        /// a unit without a recorder none.
        /// </summary>
        [Fact]
        public void FilterRangesExistPerRecorderUnit()
        {
            var filters = FilterSettings.CreateFiltersDictionary();
            Assert.Equal(DataRecorderDevice.GetUnitTypesWithDataRecorder(), filters.Keys.ToList());
            Assert.Equal(new uint[] { 0x502, 0x7D }, new[] { filters[UnitType.CrossDomain].ObjectStartID, filters[UnitType.CrossDomain].ObjectIDContinue });
            Assert.Equal(new uint[] { 0x510, 0x3F }, new[] { filters[UnitType.UMRR_11].ObjectStartID, filters[UnitType.UMRR_11].ObjectIDContinue });
            Assert.Null(FilterSettings.Create(UnitType.Bumper));
        }

        [Fact]
        public void TheDesktopKeepsTheRecordersAndTheirFilters()
        {
            var own = new DataRecorderSettings();
            own.Devices.Add(3, new DataRecorderDevice(3) { BusNr = 1, CoProcessorID = 52, FilterStatistics = true, EndlessLoop = true });
            own.FiltersPerUnit[UnitType.UMRR_11].ObjectStartID = 0x520;
            ModuleSettings loaded = DesktopRoundTrip.SaveAndLoad(own);

            Assert.Equal("View_DataRecorder.dll", Path.GetFileName(loaded.AssemblyName.Replace('\\', '/')));
            var restored = new DataRecorderSettings(loaded);
            var device = restored.Devices[3];
            Assert.Equal(new[] { 1, 52 }, new[] { device.BusNr, device.CoProcessorID });
            Assert.True(device.FilterStatistics && device.EndlessLoop);
            Assert.Equal(0x520u, restored.FiltersPerUnit[UnitType.UMRR_11].ObjectStartID);
        }
    }
}
