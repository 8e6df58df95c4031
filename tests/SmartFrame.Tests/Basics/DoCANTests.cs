/*
 * Checks a tester DoCANController against an ECU DoCANController, both set to normal addressing
 * with the default CAN identifier mapping. The tester turns a UDS WriteDataByIdentifier into CAN
 * frames, and their raw bytes are fed one by one into the ECU's HandleFrameData. The tests cover
 * single-frame and multi-frame transfer, a gap in the consecutive frames, and refusal of a
 * functional request that needs more than one frame. Warnings the ECU raises are gathered in a
 * list that the tests inspect.
 */
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic.Protocol;
using SmartFrame.Basic.Protocol.DoCAN;
using SmartFrame.Basic.Protocol.UDS;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class DoCANTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so both controllers and the warning list
        /// start fresh every time.
        /// </summary>
        readonly DoCANController tester = Controller(), ecu = Controller();
        readonly List<string> warnings = new List<string>();
        const uint RequestIdent = 2016;

        public DoCANTests()
        {
            ecu.Warning += (s, w) => warnings.Add(w);
        }

        static DoCANController Controller() =>
            new DoCANController { AddressingType = DoCANAddressingTypes.Normal, CANIdentMapping = Helper.CreateDefaultCANIdentMapping() };

        /// <summary>
        /// The data record holds the bytes 1..recordLength; for example, Write(2) carries {1, 2}.
        /// </summary>
        static WriteDataByIdentifier Write(int recordLength) =>
            new WriteDataByIdentifier { DataIdentifier = DataIdentifier.ECU_SerialNumber, DataRecord = Enumerable.Range(1, recordLength).Select(i => (byte)i).ToArray(), TargetAddress = 1, Bus = 1 };

        /// <summary>
        /// The raw CAN frames the tester sends for a service, in bus order.
        /// </summary>
        List<byte[]> Frames(IUDSService service)
        {
            var frame = tester.CreateFrame(service);
            var multi = frame as CANMultiFrame;
            // A multi-frame message is flattened as its first frame followed by its consecutive
            // frames, so the list is in send order.
            return (multi == null ? new[] { frame } : new ICANFrame[] { multi.FirstFrame }.Concat(multi.ConsecutiveFrames)).Select(f => f.GetData()).ToList();
        }

        /// <summary>
        /// The ECU takes the frames from the identifier the default mapping gives tester 0 to ECU 1.
        /// </summary>
        ICANFrame Receive(IEnumerable<byte[]> frames)
        {
            ICANFrame received = null;
            foreach (var frame in frames)
            {
                // Each call overwrites the result, so only the result of the last frame is
                // returned.
                received = ecu.HandleFrameData(RequestIdent, 1, frame);
            }
            return received;
        }

        [Fact]
        public void CarriesSingleAndMultiFramePayloads()
        {
            int flowControls = 0;
            // Both services go through this one controller, so the count covers the single-frame
            // write and the three-frame write together.
            ecu.TriggerFlowControl += (s, ff) => flowControls++;
            foreach (var (service, frameCount) in new[] { (Write(2), 1), (Write(17), 3) })
            {
                var frames = Frames(service);
                var received = Receive(frames);

                Assert.Equal(RequestIdent, tester.GetCANIdent(tester.CreateFrame(service)));
                Assert.Equal(service.GetData(), received.GetPayload());
                // This is source 0 and target 1: tester 0 to ECU 1, as the mapping resolves the
                // request identifier.
                Assert.Equal(new byte[] { 0, 1 }, new[] { received.SourceAddress, received.TargetAddress });
                Assert.Equal(frameCount, frames.Count);
            }
            Assert.Equal(1, flowControls);
            Assert.Empty(warnings);
        }

        [Fact]
        public void ReportsConsecutiveFramesOutOfSequence()
        {
            var frames = Frames(Write(24));

            // A consecutive frame alone, without its first frame, completes nothing. The next feed
            // drops index 2, which is the second consecutive frame, so the message ends with a
            // missing frame. Between them these two feeds must raise exactly two warnings.
            Assert.Null(Receive(frames.Skip(1).Take(1)));
            var received = (CANMultiFrame)Receive(frames.Where((f, i) => i != 2));

            Assert.True(received.IsFrameMissing);
            Assert.Equal(2, warnings.Count);
        }

        [Fact]
        public void RefusesFunctionalRequestsLongerThanOneFrame()
        {
            var write = Write(17);
            write.TargetAddressType = TargetAddressTypes.Functional;

            // Write(17) takes three frames under physical addressing, so with functional
            // addressing CreateFrame must throw.
            Assert.Throws<DoCANFrameException>(() => tester.CreateFrame(write));
        }
    }
}
