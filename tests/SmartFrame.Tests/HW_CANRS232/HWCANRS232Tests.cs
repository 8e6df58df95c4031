/*
 * Runs HW_CANRS232 as the module manager creates it, with a COM port that cannot be opened, so the
 * tests check module state and the byte buffers it fills instead of a wire. The module's serial
 * interface is read from its hwInterface field, and its methods are reached by reflection:
 * SendMessage is invoked and the buffer it wrote is read back, and CheckForCommandReply is invoked
 * with an out argument. Commands go to the command sink and are answered in Results during the
 * call; frames go to the frame sink and end up in the module's send queue. Under offset 2 the
 * command answers give the channel as 2, while frames must carry bus 3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SmartFrame.App;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.HW_CANRS232
{
    /// <summary>
    /// HW_CANRS232 as the module manager creates it, headless, on a COM port that is not there
    /// (Mono cannot open a pseudo-terminal as a serial port, so the wire is read from the bytes the
    /// module framed). Internals are reached by reflection.
    /// </summary>
    [Collection("App")]
    public class HWCANRS232Tests : IDisposable
    {
        /// <summary>
        /// Public and non-public instance members, so every private field and method used below is
        /// found.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        readonly CANRS232Settings settings = new CANRS232Settings();
        readonly Modules.HW.CANRS232.HW_CANRS232 module;
        readonly TDataSource<SFCommand> commandSource = new TDataSource<SFCommand>();
        readonly TDataSource<SFDataItem> frameSource = new TDataSource<SFDataItem>();

        public HWCANRS232Tests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // A device path that does not exist, so opening the port fails and initSuccessfull
            // stays false.
            settings.ComPorts = "/dev/ttyNOPORT14";
            settings.ChannelNrOffset = 2;
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.CANRS232.HW_CANRS232).Assembly.Location));
            module = (Modules.HW.CANRS232.HW_CANRS232)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            module.OpenHW();
            frameSource.NewDataEvent += ((DataSink)module.DataInterfaces[1]).OnNewDataEvent;
            commandSource.NewDataEvent += ((DataSink)module.DataInterfaces[2]).OnNewDataEvent;
        }

        public void Dispose()
        {
            module.CloseHW();
            module.Dispose();
        }

        /// <summary>
        /// Looked up again on each use, so it always returns the module's current interface object.
        /// </summary>
        object Interface => module.GetType().GetField("hwInterface", Any).GetValue(module);

        List<object> Command(params object[] parameters)
        {
            var command = new SFCommand(SFCommandSwitch.HWCANRS232);
            command.Parameters.AddRange(parameters);
            // Results is read straight away, so the command must be answered within InsertData.
            commandSource.InsertData(command, SyncType.SFCommand);
            return command.Results;
        }

        static byte[] Framed(object api, CANData data, bool block, int blockLength, bool repeater)
        {
            api.GetType().GetMethod("SendMessage", Any).Invoke(api, new object[] { data, block, blockLength, repeater });
            // A block that is not for repeater mode lands in sendMessageBlockBuffer; single frames
            // and all repeater sends land in sendMessageBuffer.
            return (byte[])api.GetType().GetField(block && !repeater ? "sendMessageBlockBuffer" : "sendMessageBuffer", Any).GetValue(api);
        }

        static CANData Frame(int bus, uint ident, params byte[] data)
        {
            var frame = new CANData(data.Length) { CAN = bus, Ident = ident };
            frame.Data = data;
            return frame;
        }

        [Fact]
        public void MissingComPortLeavesTheConnectionInError()
        {
            // The failed open leaves the connection registered with ConnectionManager but in
            // ERROR, and no CAN bus is listed.
            Assert.False((bool)module.GetType().GetField("initSuccessfull", Any).GetValue(module));
            var connection = (IRS485Connection)Interface;
            Assert.Equal(ConnectionState.ERROR, connection.ConnectionStates[0]);
            Assert.Equal(3, connection.ChannelIndex);
            Assert.Contains(connection, ConnectionManager.Instance.Connections);
            Assert.Empty(module.HWStatus.CANBusNumberList);
        }

        [Fact]
        public void BaudrateCommands()
        {
            // Success flag, one channel, the channel as a byte 2, and the default 115200 baud.
            Assert.Equal(new object[] { true, 1, (byte)2, 115200u }, Command(SFCommandSwitchHWCANRS232.GetCurrentBaudrate));

            // Channel 1 is not this module's, so the command fails and the setting stays at
            // 115200.
            List<object> wrongChannel = Command(SFCommandSwitchHWCANRS232.SetBaudrate_directly, 1, CANRS232Settings.RS232Timing.Baud_460800);
            Assert.Equal(false, wrongChannel[0]);
            Assert.Equal(CANRS232Settings.RS232Timing.Baud_115200, settings.Baudrate);

            // The new rate is kept although the port does not open; the answer says it failed.
            List<object> set = Command(SFCommandSwitchHWCANRS232.SetBaudrate_directly, 2, CANRS232Settings.RS232Timing.Baud_460800);
            Assert.Equal(false, set[0]);
            Assert.Equal(CANRS232Settings.RS232Timing.Baud_460800, settings.Baudrate);
            // Without a timing the command is refused with the parameter message.
            Assert.Equal(new object[] { false, "Command parameters are not correct" }, Command(SFCommandSwitchHWCANRS232.SetBaudrate_directly, 2));
        }

        [Fact]
        public void FramesGoOutSinglyOrAsABlock()
        {
            object api = Interface;
            // FF x 8, start, ident, length, data from the highest index down, XOR, end
            byte[] single = Framed(api, Frame(3, 0x3F4, 0x11, 0x22), false, 0, false);
            // The identifier goes high byte first, and the check byte is the XOR of identifier,
            // length and data; in all 8 + 4 + 2 + 1 + 2 + 1 + 4 = 22 bytes.
            byte[] expected = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xAB, 0xAC, 0xAD, 0x03, 0xF4, 0x02, 0x22, 0x11, 0x03 ^ 0xF4 ^ 0x02 ^ 0x22 ^ 0x11, 0xDA, 0xDB, 0xDC, 0xDD };
            Assert.Equal(expected, single.Take(expected.Length));

            // 10 ms at the port's 115200 baud are 115 bytes: six copies of the 22-byte frame
            var portSettings = (Modules.HW.Helper.RS232.SerialPortSettings)typeof(Modules.HW.Helper.RS232.RS232Instrument).GetField("settings", Any).GetValue(api);
            // The field is declared on RS232Instrument, so it is looked up on that type; the block
            // length is computed from this rate.
            portSettings.BaudRate = 115200;
            byte[] block = Framed(api, Frame(3, 0x3F4, 0x11, 0x22), true, 10, false);
            Assert.Equal(6 * 22, block.Length);
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(expected, block.Skip(i * 22).Take(22));
            }

            // repeater mode sends with the sensor's own start and end patterns
            object repeater = Activator.CreateInstance(api.GetType(), true);
            byte[] repeated = Framed(repeater, Frame(3, 0x500, 0x7F), true, 10, true);
            Assert.Equal(new byte[] { 0xCA, 0xCB, 0xCC, 0xCD, 0x05, 0x00, 0x01, 0x7F, 0x05 ^ 0x01 ^ 0x7F, 0xEA, 0xEB, 0xEC, 0xED }, repeated.Skip(8).Take(13));
        }

        [Fact]
        public void AFrameAfterASwitchToRepeaterModeStartsWithTheRepeaterPattern()
        {
            object api = Interface;
            Framed(api, Frame(3, 0x3F4, 0x11), false, 0, false);
            // The repeater pattern is chosen on each call, so a normal frame sent just before on
            // the same object does not carry its pattern over.
            byte[] repeated = Framed(api, Frame(3, 0x500, 0x7F), false, 0, true);
            Assert.Equal(new byte[] { 0xCA, 0xCB, 0xCC, 0xCD, 0x05, 0x00, 0x01, 0x7F, 0x05 ^ 0x01 ^ 0x7F, 0xEA, 0xEB, 0xEC, 0xED }, repeated.Skip(8).Take(13));
        }

        [Fact]
        public void RepliesOfTheSensorAreChecked()
        {
            object api = Interface;
            MethodInfo check = api.GetType().GetMethod("CheckForCommandReply", Any);
            Func<byte[], string> reply = bytes =>
            {
                object[] args = { bytes.ToList(), null };
                // Invoke writes the out argument back into args[1]; the result is compared by its
                // enum name.
                check.Invoke(api, args);
                return args[1].ToString();
            };
            // Each later case changes one byte of, or drops one byte from, the reply that is
            // accepted here.
            Assert.Equal("ReplyOK", reply(new byte[] { 0x03, 0xF0, 0x00, 0x00, 0x00 }));
            Assert.Equal("ReplyWrongCRC", reply(new byte[] { 0x03, 0xF0, 0x00, 0x01, 0x00 }));
            Assert.Equal("ReplyWrongNumberOfData", reply(new byte[] { 0x03, 0xF0, 0x00, 0x03, 0x00 }));
            Assert.Equal("NoReplyFound", reply(new byte[] { 0x03, 0xF1, 0x00, 0x00, 0x00 }));
            Assert.Equal("NoReplyFound", reply(new byte[] { 0x03, 0xF0, 0x00, 0x00 }));
        }

        [Fact]
        public void OnlyClassicFramesOfTheOwnChannelAreQueued()
        {
            // The port never opens in these tests, so the flag is set by hand before frames are
            // fed.
            module.GetType().GetField("initSuccessfull", Any).SetValue(module, true);
            Func<List<CANData>> queue = () => (List<CANData>)module.GetType().GetField("sendCANDataBuffer", Any).GetValue(module);

            CANData own = Frame(3, 0x500, 1);
            frameSource.InsertData(own);
            frameSource.InsertData(Frame(1, 0x501, 2));
            var fd = new CANFDData(1) { CAN = 3, Ident = 0x502 };
            frameSource.InsertData(fd);
            frameSource.InsertData(Frame(3, 0x500, 1));
            // Of four frames two are queued: the frame for bus 1 and the CANFDData are dropped,
            // and the repeated bus 3 frame is kept.
            Assert.Equal(2, queue().Count);
            // The queue holds a copy, not the frame that was inserted.
            Assert.NotSame(own, queue()[0]);

            // a statistics recalc drops duplicates, a flashing message clears the queue first
            frameSource.InsertData(null, SyncType.StatisticsRecalc);
            Assert.Single(queue());
            frameSource.InsertData(new CANData(0) { CAN = 3, Ident = 0x3F4, CanMessageType = CANMessageType.SetToDownload });
            Assert.Equal(0x3F4u, queue().Single().Ident);
            // Clearing the statistics empties the send queue.
            frameSource.InsertData(null, SyncType.ClearingStatisticsData);
            Assert.Empty(queue());
        }
    }
}
