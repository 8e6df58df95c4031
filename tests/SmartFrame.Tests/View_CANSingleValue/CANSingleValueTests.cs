/*
 * Drives View_CANSingleValue windows with raw CAN frames and with interpreted radar data, and
 * checks the shown value and min/max text, the bit-state commands and the consistency warnings.
 * Each test adds window settings to the shared settings object and then calls Start, which builds
 * the view through the RadarFeed helper and wires the test's frame source and bit-state recorder.
 * Shown then forces a view update and reads every window's labels. Log entries are caught through
 * the LogManager singleton, so Dispose removes the handler again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.View.CANSingleValue;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;

namespace SmartFrame.Tests.View_CANSingleValue
{
    /// <summary>
    /// View_CANSingleValue made by the module manager, fed with CAN frames on its raw input and
    /// joined to DataPro_Interpretation on its interpreted input.
    /// </summary>
    [Collection("App")]
    public class CANSingleValueTests : IDisposable
    {
        /// <summary>
        /// Disposed with the test; the interpreted tests drive the view through its Cycle and Push
        /// calls.
        /// </summary>
        readonly RadarFeed feed = new RadarFeed();
        /// <summary>
        /// Every test fills this window list before Start, because Start builds the view from these
        /// settings.
        /// </summary>
        readonly CANSingleValueSettings settings = new CANSingleValueSettings();
        /// <summary>
        /// Start subscribes the view's input 0 to this source, so a frame raised before Start
        /// reaches no one.
        /// </summary>
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        /// <summary>
        /// Each bit-state command becomes one array: the command switch, then the value, then the
        /// window index.
        /// </summary>
        readonly List<object[]> bitStates = new List<object[]>();
        readonly List<ILogEntry> log = new List<ILogEntry>();
        Modules.View.CANSingleValue.View_CANSingleValue view;

        public CANSingleValueTests()
        {
            LogManager.Instance.NewLogEntry += OnLog;
        }

        public void Dispose()
        {
            LogManager.Instance.NewLogEntry -= OnLog;
            feed.Dispose();
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry);

        /// <summary>
        /// A window for bytes 0-1 of 0x123 on bus 1 in 0.1 steps, with min/max.
        /// </summary>
        CANSingleValueFormSettings Raw(DataFormat format = DataFormat.INTEL, byte startByte = 0, byte endByte = 1)
        {
            // Each call appends one more window, so a test that calls it twice gets windows 0 and
            // 1 in that order, and Shown returns them in that order.
            var window = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.CAN, ShowMinMax = true };
            window.MiniCANSpecSettings.Identifier = "0x123";
            window.MiniCANSpecSettings.StartByte = startByte;
            window.MiniCANSpecSettings.EndByte = endByte;
            window.MiniCANSpecSettings.EndBit = 7;
            window.MiniCANSpecSettings.MessageFormat = format;
            window.MiniCANSpecSettings.Resolution = 0.1f;
            settings.CANSingleValueFormSettingsList.Add(window);
            return window;
        }

        void Start()
        {
            view = feed.View<Modules.View.CANSingleValue.View_CANSingleValue>(settings, 2);
            frames.NewDataEvent += ((DataSink)view.DataInterfaces[0]).OnNewDataEvent;
            // the view sends the one command object again and again
            ((DataSource)view.DataInterfaces[1]).NewDataEvent += (s, e) => bitStates.Add(new object[] { ((SFCommand)e.NewData).Command }.Concat(((SFCommand)e.NewData).Parameters).ToArray());
            feed.Start();
        }

        void Frame(int bus, uint ident, params byte[] data)
        {
            // The length comes from data.Length, which lets a test build a frame shorter than the
            // window's bytes.
            var frame = new CANData(data.Length) { CAN = bus, Ident = ident };
            frame.Data = data;
            frames.RaiseNewDataEvent(new DataEventArgs(frame));
        }

        /// <summary>
        /// Value and min/max text of the windows after the controller's view update timer ran.
        /// </summary>
        List<string> Shown()
        {
            // Calls directly what the view update timer would run, so the labels carry the latest
            // values before they are read.
            view.UpdateView();
            // Finds each window through the tags of the first menu's drop-down items, then joins
            // the value and min/max labels with spaces and flattens line breaks, giving strings
            // such as "17.5 Min 10 Max 25".
            return view.TSMIList[0].DropDownItems.Cast<ToolStripItem>().Select(i => i.Tag).OfType<CANSingleValueForm>()
                .Select(f => string.Join(" ", f.Controls.Find("lblValue", true).Concat(f.Controls.Find("lblMinMax", true)).Select(l => l.Text.Replace(Environment.NewLine, " ")))).ToList();
        }

        [Fact]
        public void ARawSignalWithMinMaxIsShownAndSentAsBitState()
        {
            // Intel order reads FA 00 as 0x00FA = 250, shown as 25.0; the next frames give 100 →
            // 10 and 175 → 17.5, and the third frame's extra byte lies outside bytes 0-1. Each
            // frame sends one bit-state command, and the last one carries 17.5 as 18 with window
            // index 2.
            Raw().BitStateWindowIndex = 2;
            Start();
            Frame(1, 0x123, 0xFA, 0x00);
            Frame(1, 0x123, 0x64, 0x00);
            Frame(1, 0x123, 0xAF, 0x00, 0xFF);
            Assert.Equal(new[] { "17.5 Min 10 Max 25" }, Shown());
            Assert.Equal(3, bitStates.Count);
            Assert.Equal(new object[] { SFCommandSwitch.BitStateOutput, 18L, 2 }, bitStates.Last());
        }

        [Fact]
        public void OtherBusesIdentifiersShortFramesAndOtherModesAreLeftOut()
        {
            Raw();
            var gated = Raw(DataFormat.MOTOROLA, 1, 0);
            gated.MiniCANSpecSettings.CheckModeSignal = true;
            gated.MiniCANSpecSettings.ModeSignalStartByte = 2;
            gated.MiniCANSpecSettings.ModeSignalEndByte = 2;
            gated.MiniCANSpecSettings.ModeSignalEndBit = 7;
            gated.MiniCANSpecSettings.ModeSignalValue = 1;
            Start();
            // Byte 2 is 1, which matches the mode value. The Motorola window reads byte 0 as the
            // high byte, 0x0102 = 258 → 25.8, and the Intel window reads 0x0201 = 513 → 51.3.
            Frame(1, 0x123, 0x01, 0x02, 0x01);
            Assert.Equal(new[] { "51.3 Min 51.3 Max 51.3", "25.8 Min 25.8 Max 25.8" }, Shown());

            // Bus 2, ident 0x124 and the one-byte frame are all skipped. Only the last frame
            // counts: Intel 0x0100 = 256 gives 25.6 and a new minimum, while its mode byte 2 ≠ 1
            // leaves the Motorola window at 25.8.
            Frame(2, 0x123, 0x00, 0x00, 0x01);
            Frame(1, 0x124, 0x00, 0x00, 0x01);
            Frame(1, 0x123, 0x00);
            Frame(1, 0x123, 0x00, 0x01, 0x02);
            Assert.Equal(new[] { "25.6 Min 25.6 Max 51.3", "25.8 Min 25.8 Max 25.8" }, Shown());
        }

        [Fact]
        public void InterpretedSignalsOfTheSensorAndOfATarget()
        {
            // With no target or signal chosen, the window takes the sensor's first signal, the
            // object count of 2. Target 1's signal 3 is its probability of 90, and each window's
            // Title is set from the signal it picked.
            var count = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN };
            var probability = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN };
            probability.InterpretedCANDataChoiceSettings.TargetID = 1;
            probability.InterpretedCANDataChoiceSettings.SignalID = 3;
            settings.CANSingleValueFormSettingsList.Add(count);
            settings.CANSingleValueFormSettingsList.Add(probability);
            Start();
            // Two cycles are fed because the interpretation hands a cycle's values on only when
            // the next cycle begins.
            feed.Cycle(1);
            feed.Cycle(2);
            Assert.Equal(new[] { "2", "90" }, Shown());
            Assert.Equal(new[] { "Object_Number_Of_Objects", "Probability" }, new[] { count.Title, probability.Title });
        }

        /// <summary>
        /// Range of target 1 is scaled (0.01 m), so the interpretation hands it on as a double; the
        /// sensor's cycle is an unscaled 16-bit signal (UInt16). The cycle window also took the 0 the
        /// loaded specification starts its control signals with.
        /// </summary>
        [Fact]
        public void TheFirstSignalOfATargetIsShownAndSentAsBitState()
        {
            // Signal 0 of target 1 is its object number; the value 1 is shown and also sent as a
            // bit state for window 4.
            var number = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN, BitStateWindowIndex = 4 };
            number.InterpretedCANDataChoiceSettings.TargetID = 1;
            number.InterpretedCANDataChoiceSettings.SignalID = 0;
            settings.CANSingleValueFormSettingsList.Add(number);
            Start();
            feed.Cycle(1);
            feed.Cycle(2);
            Assert.Equal(new[] { "1" }, Shown());
            Assert.Equal("Object_Number", number.Title);
            Assert.Equal(new object[] { SFCommandSwitch.BitStateOutput, 1L, 4 }, bitStates.Last());
        }

        [Fact]
        public void AScaledAndA16BitSignalAreShownWithTheirMinAndMax()
        {
            var range = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN, ShowMinMax = true };
            range.InterpretedCANDataChoiceSettings.TargetID = 1;
            range.InterpretedCANDataChoiceSettings.SignalID = 1;
            var cycle = new CANSingleValueFormSettings { InputSwitch = CANSingleValueFormSettings.InputSwitches.InterpretedCAN, ShowMinMax = true };
            cycle.InterpretedCANDataChoiceSettings.SignalID = 1;
            settings.CANSingleValueFormSettingsList.Add(range);
            settings.CANSingleValueFormSettingsList.Add(cycle);
            Start();
            feed.Cycle(1);
            // Cycle 9 carries target 1 at 0x3A98 = 15000 × 0.01 = 150 m between two cycles where
            // it stands at 20 m.
            feed.Push(0x500, 2, 9, 0, 3);
            feed.Push(0x510, 0, 0xE8, 0x03, 0x0A, 0x00, 80);
            feed.Push(0x510, 1, 0x98, 0x3A, 0xF6, 0xFF, 90);
            feed.Cycle(3);
            feed.Cycle(4);
            // Range went 20, 150, 20, so it shows 20 with min 20 and max 150. The cycle window saw
            // 0, 1, 9 and 3, because cycle 4 is not yet handed on.
            Assert.Equal(new[] { "20 Min 20 Max 150", "3 Min 0 Max 9" }, Shown());
        }

        [Fact]
        public void AGapInACountedSignalIsLogged()
        {
            // Resolution 1 keeps the counter's raw values: going from 1 to 2 is one step, and
            // going from 2 to 4 skips 3 and gives exactly one warning.
            Raw().CheckConsistency = true;
            settings.CANSingleValueFormSettingsList[0].MiniCANSpecSettings.Resolution = 1;
            Start();
            Frame(1, 0x123, 1, 0);
            Frame(1, 0x123, 2, 0);
            Assert.DoesNotContain(log, l => l.Level == SwitchLevel.Warning);
            Frame(1, 0x123, 4, 0);
            Assert.Single(log, l => l.Level == SwitchLevel.Warning);
        }
    }
}
