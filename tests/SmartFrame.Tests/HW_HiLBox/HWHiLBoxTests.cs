using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.HW_HiLBox
{
    /// <summary>
    /// HW_HiLBox as the module manager creates and opens it, on the driver stand-in with a box
    /// answering at 127.0.0.1:30.
    /// </summary>
    [Collection("App")]
    public class HWHiLBoxTests : IDisposable
    {
        /// <summary>
        /// Port 30 matches the address in the environment variable; the failure test moves it to 31
        /// before Open.
        /// </summary>
        readonly HiLBoxSettings settings = new HiLBoxSettings { IPAddress = "127.0.0.1", Port = 30, Delay = 0 };
        readonly TDataSource<SFDataItem> frameSource = new TDataSource<SFDataItem>();
        readonly BlockingCollection<CANData> received = new BlockingCollection<CANData>();
        /// <summary>
        /// Stays null until Open runs, which Dispose checks.
        /// </summary>
        Modules.HW.HiLBox.HW_HiLBox module;

        public HWHiLBoxTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // Set before the module assemblies are loaded and before any module is created.
            Environment.SetEnvironmentVariable("HILBOX_STANDIN_BOX", "127.0.0.1:30");
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.HiLBox.HW_HiLBox).Assembly.Location));
        }

        void Open()
        {
            // The worker, started when the module gets its settings, runs until CloseHW; under xunit's
            // context the test would wait for its end.
            SynchronizationContext.SetSynchronizationContext(null);
            module = (Modules.HW.HiLBox.HW_HiLBox)ModuleManager.Instance.CreateModule(settings);
            module.InitModule();
            module.OpenHW();
            frameSource.NewDataEvent += ((DataSink)module.DataInterfaces[1]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is CANData frame)
                    received.Add(frame);
            };
        }

        /// <summary>
        /// Opens the module, waits until the box is connected (its buses are listed) and starts
        /// monitoring.
        /// </summary>
        void OpenConnected()
        {
            Open();
            // The bus list fills once both box channels are known; the five-second limit fails the
            // test instead of hanging. The fixed pauses around StartMonitoring are plain waits,
            // not checks of a condition.
            Assert.True(SpinWait.SpinUntil(() => module.HWStatus.CANBusNumberList.Count == 2, 5000), "the box did not connect");
            Thread.Sleep(300);
            module.StartMonitoring();
            Thread.Sleep(300);
        }

        public void Dispose()
        {
            // A test that fails before calling Open leaves module null.
            if (module != null)
            {
                module.StopMonitoring();
                module.CloseHW();
                module.Dispose();
            }
        }

        static CANData Frame(int bus, uint ident, params byte[] data)
        {
            var frame = new CANData(data.Length) { CAN = bus, Ident = ident };
            frame.Data = data;
            return frame;
        }

        CANData Receive()
        {
            Assert.True(received.TryTake(out CANData frame, 5000), "no frame came back on the output");
            return frame;
        }

        /// <summary>
        /// HWStatusLines holds rows of controls; these tests read row 0 item 0 for the connection
        /// colour and row 1 items 2 and 5 for the two channels' rates.
        /// </summary>
        Label StatusLabel(int line, int index) => (Label)module.HWStatus.HWStatusLines[line][index];

        [Fact]
        public void ConnectsSetsTheBaudRatesAndPassesFramesThroughTheBox()
        {
            // Channel 1 is set to 250k; channel 2 keeps 500k.
            settings.CANTimingCH1 = HiLBoxSettings.HiLBoxCANTiming.Baud_250k;
            OpenConnected();
            Assert.Equal(new uint[] { 1, 2 }, module.HWStatus.CANBusNumberList);
            Assert.Equal("250k", StatusLabel(1, 2).Text);
            Assert.Equal("500k", StatusLabel(1, 5).Text);
            // UpdateHWStatus runs before the colour is read; YellowGreen goes with a connected
            // box, Red with the failed connection in the last test.
            module.UpdateHWStatus();
            Assert.Equal(Color.YellowGreen, StatusLabel(0, 0).BackColor);

            // The stand-in box carries a frame back on its channel only once the module has set
            // the channel's baud rate.
            frameSource.InsertData(Frame(1, 0x123, 0xA1, 0xB2, 0xC3));
            // The frame comes back with its bus, identifier and length of 3 intact.
            var back = Receive();
            Assert.Equal(new[] { 1, 0x123, 3 }, new[] { back.CAN, (int)back.Ident, back.DataLength });
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3 }, back.Data.Take(back.DataLength));

            frameSource.InsertData(Frame(2, 0x7FF, 9));
            back = Receive();
            Assert.Equal(new[] { 2, 0x7FF }, new[] { back.CAN, (int)back.Ident });
        }

        [Fact]
        public void PlaybackFramesGoOutOnlyWithEnablePlaybackAndCANFDNever()
        {
            OpenConnected();
            var played = Frame(1, 0x100, 1);
            played.FileTime = 0;
            // A played-back frame without EnablePlayback and a CANFDData are both held back, so
            // nothing arrives within 500 ms.
            frameSource.InsertData(played);
            var fd = new CANFDData { CAN = 1, Ident = 0x101 };
            frameSource.InsertData(fd);
            Assert.False(received.TryTake(out _, 500));

            settings.EnablePlayback = true;
            frameSource.InsertData(played);
            // With playback enabled, the same frame makes the round trip.
            Assert.Equal(0x100u, Receive().Ident);
        }

        [Fact]
        public void TheChannelOffsetShiftsTheBusNumbersBothWays()
        {
            settings.ChannelNrOffset = 2;
            OpenConnected();
            // Offset 2 lists the box buses as 3 and 4; the offset is taken off a frame going out
            // and added to one coming in, so bus 3 returns as 3.
            Assert.Equal(new uint[] { 3, 4 }, module.HWStatus.CANBusNumberList);
            var frame = Frame(3, 0x200, 7);
            frameSource.InsertData(frame);
            Assert.Equal(3, Receive().CAN);
            // The module sends a copy: the frame other sinks hold keeps its bus number.
            Assert.Equal(3, frame.CAN);
        }

        [Fact]
        public void WithoutABoxAtTheAddressItKeepsTryingAndShowsTheFailure()
        {
            // No box answers on this port.
            settings.Port = 31;
            Open();
            // The module has tried for 500 ms when the status is checked.
            Thread.Sleep(500);
            module.UpdateHWStatus();
            Assert.Empty(module.HWStatus.CANBusNumberList);
            Assert.Equal(Color.Red, StatusLabel(0, 0).BackColor);

            module.StartMonitoring();
            // Even with monitoring started, a frame sent while unconnected never comes back.
            frameSource.InsertData(Frame(1, 0x123, 1));
            Assert.False(received.TryTake(out _, 500));
        }
    }
}
