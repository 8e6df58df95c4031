/*
 * Runs HW_CAN as the module manager creates it and checks what it writes to each adapter and what
 * it raises on its output. The constructor resets the static adapter lists and write logs, builds
 * and opens the module from one settings object, then wires two test sources to its frame and
 * command sinks and copies every CANData from its output into a blocking queue. Frames go in
 * through InsertData, commands through RaiseNewDataEvent, and a command's Results are read as soon
 * as the call returns. Settings changed inside a test act on the running module. The class shares
 * the "App" xunit collection, so it never runs in parallel with other tests that use the same
 * singletons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lawicel;
using Peak.Can.Basic;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.CAN;
using Xunit;
using PredefinedTimings = SmartFrame.App.Module.HW.CAN.PredefinedTimings;

namespace SmartFrame.Tests.HW_CAN
{
    /// <summary>
    /// HW_CAN as the module manager creates and starts it, headless, with two Lawicel CANUSB
    /// adapters (buses 1 and 2) and one PCAN-USB channel (bus 3) attached to the driver stand-ins.
    /// </summary>
    [Collection("App")]
    public class HWCANTests : IDisposable
    {
        /// <summary>
        /// The module keeps reading this object while it runs, which is how tests switch playback,
        /// FD, classic-only sending and the channel offset after start-up.
        /// </summary>
        readonly CANSettings settings = new CANSettings();
        readonly Modules.HW.CAN.HW_CAN module;
        readonly TDataSource<SFDataItem> frameSource = new TDataSource<SFDataItem>();
        readonly TDataSource<SFCommand> commandSource = new TDataSource<SFCommand>();
        /// <summary>
        /// Filled from the output event; a blocking queue so that Receive can wait for a frame with
        /// a timeout.
        /// </summary>
        readonly BlockingCollection<CANData> received = new BlockingCollection<CANData>();

        public HWCANTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // These lists and logs are static and outlive a test, so each test clears and refills
            // them before the module opens the adapters.
            CANUSB.Adapters.Clear();
            CANUSB.Adapters.AddRange(new[] { "LW01", "LW02" });
            CANUSB.Written.Clear();
            PCANBasic.AttachedChannels = 1;
            PCANBasic.Written.Clear();
            // Only one timing is added here, yet the FD test indexes ChannelTimings[2], so the
            // list gains further entries while the module opens its channels.
            settings.ChannelTimings.Add(new App.Module.HW.CAN.CANTiming());

            // Loads the module assemblies from the folder of HW_CAN's assembly so that
            // CreateModule can build the module for these settings.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.CAN.HW_CAN).Assembly.Location));
            module = (Modules.HW.CAN.HW_CAN)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            module.InitHWStatus();
            module.OpenHW();
            module.StartMonitoring();

            // DataInterfaces is used by position: 0 is the output source, 1 the frame sink, 2 the
            // command sink, as the casts require.
            frameSource.NewDataEvent += ((DataSink)module.DataInterfaces[1]).OnNewDataEvent;
            commandSource.NewDataEvent += ((DataSink)module.DataInterfaces[2]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                // Only CANData is queued; CANFDData passes too, since the FD test receives one.
                // Other items raised on the output are dropped.
                if (e.NewData is CANData frame)
                {
                    received.Add(frame);
                }
            };
        }

        public void Dispose()
        {
            // Undoes the constructor's start-up steps in reverse order.
            module.StopMonitoring();
            module.CloseHW();
            module.Dispose();
        }

        CANData Frame(int bus, uint ident, params byte[] data)
        {
            var frame = new CANData(data.Length) { CAN = bus, Ident = ident };
            frame.Data = data;
            return frame;
        }

        List<object> Command(params object[] parameters)
        {
            var command = new SFCommand(SFCommandSwitch.HW_CAN);
            // The answer is read straight after raising, so the tests rely on the command being
            // handled within the event call.
            command.Parameters.AddRange(parameters);
            commandSource.RaiseNewDataEvent(new DataEventArgs(command, SyncType.SFCommand));
            return command.Results;
        }

        CANData Receive()
        {
            CANData frame;
            // The five-second limit makes a lost frame fail the test instead of blocking it.
            Assert.True(received.TryTake(out frame, 5000), "no frame came back on the output");
            return frame;
        }

        [Fact]
        public void FramesOfTheInputGoToTheirBusAndComeBackOnTheOutput()
        {
            frameSource.InsertData(Frame(2, 0x123, 1, 2, 3));
            var back = Receive();
            Assert.Equal(new[] { 2, 0x123 }, new[] { back.CAN, (int)back.Ident });
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Data.Take(back.DataLength));
            var written = Assert.Single(CANUSB.Written);
            Assert.Equal("LW02", written.Key);
            // The payload bytes 1, 2, 3 are packed into one integer with the first byte lowest:
            // 0x030201.
            Assert.Equal(0x030201ul, written.Value.data);

            // The extended identifier goes to the PCAN channel and comes back unchanged.
            frameSource.InsertData(Frame(3, 0x18FF0001, 0xAA));
            back = Receive();
            Assert.Equal(3, back.CAN);
            Assert.Equal(0x18FF0001u, back.Ident);
            Assert.Equal(PCANBasic.PCAN_USBBUS1, Assert.Single(PCANBasic.Written).Key);
        }

        [Fact]
        public void CANFDFramesTravelOnAChannelSwitchedToFD()
        {
            // The flag takes effect at once: the PCAN channel is initialised again, now with an FD
            // bit-timing string instead of the BTR0BTR1 string of the classic setup.
            settings.ChannelTimings[2].IsFDEnabled = true;
            Assert.StartsWith("f_clock=8000000,nom_brp=1,nom_tseg1=8,nom_tseg2=7", PCANBasic.Initialized[PCANBasic.PCAN_USBBUS1]);

            // Only with OnlySendClassicCan off does the FD frame go out as CANFDData; once it is
            // set back to true, the next frame returns as classic CANData.
            settings.OnlySendClassicCan = false;
            var frame = new CANFDData(13) { CAN = 3, Ident = 0x321 };
            frame.Data = Enumerable.Range(1, 13).Select(i => (byte)i).ToArray();
            frameSource.InsertData(frame);
            var back = Assert.IsType<CANFDData>(Receive());
            // 13 bytes go out in the next CAN FD frame size, 16.
            Assert.Equal(16, back.DataLength);
            Assert.Equal(frame.Data.Take(13), back.Data.Take(13));

            settings.OnlySendClassicCan = true;
            frameSource.InsertData(Frame(3, 0x322, 5, 6));
            Assert.IsType<CANData>(Receive());
        }

        [Fact]
        public void OnlyLiveFramesOrEnabledPlaybackAreSentAndOnlyToOpenBuses()
        {
            var played = Frame(1, 0x100, 1);
            // A frame with a FileTime counts as played back and goes out only while EnablePlayback
            // is set; bus 9 has no open adapter, so nothing is written for either frame.
            played.FileTime = 0;
            frameSource.InsertData(played);
            frameSource.InsertData(Frame(9, 0x101, 1));
            Assert.Empty(CANUSB.Written);

            settings.EnablePlayback = true;
            frameSource.InsertData(played);
            Assert.Equal(0x100u, Assert.Single(CANUSB.Written).Value.id);
            // Sending leaves the frame's bus number as it was.
            Assert.Equal(1, played.CAN);
        }

        [Fact]
        public void BaudratesAreReadAndSetByCommand()
        {
            // The answer is a success flag, the channel count, then a bus number and bit rate for
            // each channel; all three start at 500000.
            Assert.Equal(new object[] { true, 3, 1, 500000u, 2, 500000u, 3, 500000u }, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates));
            Assert.Equal("BTR0BTR1=0x4067", PCANBasic.Initialized[PCANBasic.PCAN_USBBUS1]);

            // SetDirectBaudrate takes a bus number and a timing given either as PredefinedTimings
            // or as CANBase.AutoBaudrateConfigEnum.
            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.SetDirectBaudrate, 2, PredefinedTimings.baud250k_2_3_8_7));
            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.SetDirectBaudrate, 3, CANBase.AutoBaudrateConfigEnum.baud1000k_1_2_4_3));
            Assert.Equal(new object[] { true, 3, 1, 500000u, 2, 250000u, 3, 1000000u }, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates));
            // The adapters were set up again with the new bit rates.
            Assert.Equal("250", CANUSB.Opened["LW02"]);
            // Both adapter kinds were opened again: the Lawicel one with its new rate, the PCAN
            // one with a new register string.
            Assert.Equal("BTR0BTR1=0x4023", PCANBasic.Initialized[PCANBasic.PCAN_USBBUS1]);
        }

        [Fact]
        public void BadBaudrateCommandsAreAnsweredWithTheReason()
        {
            // A timing with no fixed registers (Custom) and a bus outside the open channels both
            // fail, and the last result is the reason text.
            Assert.Equal("Timing could not be set, unkown predefined timing.", Command(SFCommandSwitchHWCAN.SetDirectBaudrate, 1, PredefinedTimings.Custom).Last());
            Assert.Equal("SetBaudrate() CAN 7 is no valid number.", Command(SFCommandSwitchHWCAN.SetDirectBaudrate, 7, PredefinedTimings.baud250k_2_3_8_7).Last());
            // The bus must be an int, and Clear takes no parameters; either mistake returns false
            // with the same parameter message.
            Assert.Equal(new object[] { false, "Command parameters not correct" }, Command(SFCommandSwitchHWCAN.SetDirectBaudrate, "1", PredefinedTimings.baud250k_2_3_8_7));
            Assert.Equal(new object[] { false, "Command parameters not correct" }, Command(SFCommandSwitchHWCAN.ClearSpecialAutoDetectBaudrates, 1));

            // A command for another switch is ignored and its Results stay empty.
            var other = new SFCommand(SFCommandSwitch.DataReceived);
            other.Parameters.Add(SFCommandSwitchHWCAN.GetCurrentBaudrates);
            commandSource.RaiseNewDataEvent(new DataEventArgs(other, SyncType.SFCommand));
            Assert.Empty(other.Results);
        }

        [Fact]
        public void AutoDetectBaudratesAreLimitedToTheKnownTimings()
        {
            // Baud500k is not allowed for auto-detection: the answer starts with false and ends
            // with its name, but the allowed entry in the same list is still stored.
            var results = Command(SFCommandSwitchHWCAN.SetSpecialAutoDetectBaudrates, new List<PredefinedTimings> { PredefinedTimings.baud250k_2_3_8_7, PredefinedTimings.Baud500k });
            Assert.Equal(false, results[0]);
            Assert.Equal(nameof(PredefinedTimings.Baud500k), results.Last());
            Assert.Equal(new List<PredefinedTimings> { PredefinedTimings.baud250k_2_3_8_7 }, CANBase.SpecialAutoTimings);

            // CANBase.AutoBaudrateConfigEnum values are accepted too and stored as the
            // PredefinedTimings of the same name; the stored list is replaced, not extended.
            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.SetSpecialAutoDetectBaudrates,
                new List<CANBase.AutoBaudrateConfigEnum> { CANBase.AutoBaudrateConfigEnum.baud125k_4_2_8_7 }));
            Assert.Equal(new List<PredefinedTimings> { PredefinedTimings.baud125k_4_2_8_7 }, CANBase.SpecialAutoTimings);

            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.ClearSpecialAutoDetectBaudrates));
            Assert.Empty(CANBase.SpecialAutoTimings);
        }

        [Fact]
        public void CloseReInitAndUSBPlugEventsReopenTheAdapters()
        {
            // After one close, a second close and the rate query both fail because nothing is
            // open; ReInitHW brings back all three channels.
            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.CloseHW));
            Assert.Equal(new object[] { false, "No HW interfaces closed" }, Command(SFCommandSwitchHWCAN.CloseHW));
            Assert.Equal(new object[] { false, "No HW interfaces initialized" }, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates));

            Assert.Equal(new object[] { true }, Command(SFCommandSwitchHWCAN.ReInitHW));
            Assert.Equal(3, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates)[1]);

            // A third adapter is plugged in: a device change of another USB device does nothing,
            // one of the CAN adapter's IDs opens it.
            CANUSB.Adapters.Add("LW03");
            // The third Lawicel adapter needs its own channel timing before the plug event opens
            // it.
            settings.ChannelTimings.Add(new App.Module.HW.CAN.CANTiming());
            // Only a device change carrying the Lawicel adapter's VID and PID reopens the
            // adapters; an unrelated device leaves the count at 3.
            module.OnUSBDeviceChange(this, new USBDeviceChangeDetectionEventArgs { VID = "1234", PID = "0001" });
            Assert.Equal(3, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates)[1]);
            module.OnUSBDeviceChange(this, new USBDeviceChangeDetectionEventArgs { VID = "077E", PID = "000A" });
            Assert.Equal(new object[] { true, 4, 1, 500000u, 2, 500000u, 3, 500000u, 4, 500000u }, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates));
        }

        [Fact]
        public void ChannelNumbersFollowTheOffset()
        {
            // With offset 4 the channels are numbered 5, 6 and 7; bus 6 is the second Lawicel
            // adapter, and the frame comes back under bus 6.
            settings.ChannelNrOffset = 4;
            Assert.Equal(new object[] { true, 3, 5, 500000u, 6, 500000u, 7, 500000u }, Command(SFCommandSwitchHWCAN.GetCurrentBaudrates));

            frameSource.InsertData(Frame(6, 0x7FF, 9));
            Assert.Equal("LW02", Assert.Single(CANUSB.Written).Key);
            Assert.Equal(6, Receive().CAN);
        }

        [Fact]
        public void PCANTimestampsPastThe71stMinuteKeepTheirMilliseconds()
        {
            // 5,000,000 ms (about 83 minutes) times 1000 no longer fits into 32 bits.
            var time = new TPCANTimestamp { millis = 5000000, micros = 7 };
            // 5,000,000 ms * 1000 = 5,000,000,000 µs, above 2^32 = 4,294,967,296, a limit reached
            // after 4,294,967 ms, about 71.6 minutes; adding the 7 µs gives 5,000,000,007.
            Assert.Equal(5000000007ul, time.TotalMicroseconds);
        }
    }
}
