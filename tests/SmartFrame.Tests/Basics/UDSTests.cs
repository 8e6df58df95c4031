/*
 * A tester and a simulated ECU, both UDSController, are wired back to back through their events.
 * The tester's NewRequest handler confirms the request and hands the ECU a copy rebuilt from its
 * bytes. The ECU's NewResponse handler hands the tester such a copy of the answer. RequestService
 * on the tester therefore gets its answer without any transport. Each test drives a write and
 * read-back, a negative answer, a spawned request, a busy ECU, a timeout or a byte conversion
 * through that loop.
 */
using System;
using System.Linq;
using System.Text;
using SmartFrame.Basic.Protocol;
using SmartFrame.Basic.Protocol.UDS;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class UDSTests : IDisposable
    {
        /// <summary>
        /// A tester and a simulated ECU (address 1) that pass each other the raw bytes of every
        /// request and response, with the addressing the transport would carry.
        /// </summary>
        readonly UDSController tester = new UDSController(), ecu = new UDSController();

        public UDSTests()
        {
            // The tester waits up to 2000 ms for an answer; SilentEcuTimesOut lowers this to 100
            // ms so its timeout comes quickly.
            tester.Timing = new TimingParameters { P2_Client = 2000 };
            // Key 1 equals both the bus and the target address that Read sets on each request.
            tester.Factory.RequestExecutor.IsRequestCanceled[1] = false;
            ecu.Timing = new TimingParameters();
            ecu.ServerAddress = 1;
            // With the server disabled the ECU no longer answers, which is how SilentEcuTimesOut
            // gets its timeout.
            ecu.IsServerEnabled = true;
            tester.NewRequest += (s, request) =>
            {
                // The request is confirmed on the tester before the ECU receives it.
                tester.ConfirmRequest(request);
                ecu.ReceiveService(Pass(request, ecu));
            };
            ecu.NewResponse += (s, response) => tester.ReceiveService(Pass(response, tester));
        }

        public void Dispose()
        {
            tester.Dispose();
            ecu.Dispose();
        }

        /// <summary>
        /// The receiver parses the sender's encoded bytes with its own factory, so each test
        /// exercises encoding on one side and decoding on the other. Addressing is copied over
        /// afterwards because it travels beside the bytes rather than in them.
        /// </summary>
        static IUDSService Pass(IUDSService sent, UDSController to)
        {
            var received = to.Factory.CreateService(sent.GetData());
            Helper.CopyAddressing(sent, received);
            return received;
        }

        static ReadDataByIdentifier Read(DataIdentifier identifier)
        {
            var read = new ReadDataByIdentifier { TargetAddress = 1, Bus = 1 };
            read.DataIdentifier.Add(identifier);
            return read;
        }

        /// <summary>
        /// Data.Single() requires the response to hold exactly one identifier entry; Item2 is that
        /// entry's bytes.
        /// </summary>
        byte[] ReadSerialNumber() =>
            ((IReadDataByIdentifierPositiveResponse)tester.RequestService(Read(DataIdentifier.ECU_SerialNumber), null)).Data.Single().Item2;

        [Fact]
        public void WritesAndReadsBackADataIdentifier()
        {
            // This is 17 ASCII bytes, the same length the ECU's serial is asserted to have in the
            // negative-response test.
            byte[] serial = Encoding.ASCII.GetBytes("SF-00000000004711");
            var write = new WriteDataByIdentifier { DataIdentifier = DataIdentifier.ECU_SerialNumber, DataRecord = serial, TargetAddress = 1, Bus = 1 };

            Assert.Equal(ServiceIDs.WriteDataByIdentifierPositiveResponse, tester.RequestService(write, null).ServiceID);
            Assert.Equal(serial, ReadSerialNumber());
        }

        [Fact]
        public void NegativeResponseThrowsAndFreesTheEcuForTheNextRequest()
        {
            var e = Assert.Throws<NegativeResponseException>(() => tester.RequestService(Read(DataIdentifier.VIN), null));

            Assert.Equal(ServiceIDs.ReadDataByIdentifier, e.NegativeResponse.RequestID);
            Assert.Equal(NegativeResponseCodes.RequestOutOfRange, e.NegativeResponse.ResponseCode);
            // A normal read right after the negative answer shows the ECU is free for the next
            // request.
            Assert.Equal(17, ReadSerialNumber().Length);
        }

        [Fact]
        public void SpawnedRequestReportsTheNegativeResponse()
        {
            var received = new System.Collections.Concurrent.BlockingCollection<IUDSResponse>();
            tester.ResponseReceived += (s, response) => received.Add(response);

            tester.SpawnRequest(Read(DataIdentifier.VIN));

            Assert.True(received.TryTake(out var answer, 5000));
            Assert.Equal(NegativeResponseCodes.RequestOutOfRange, ((INegativeResponse)answer).ResponseCode);
        }

        [Fact]
        public void EcuStillHandlingARequestAnswersBusy()
        {
            // The first read goes straight into the ECU on bus 2, bypassing the tester, and the
            // ECU holds it for 500 ms. After the 100 ms sleep the tester's read on bus 1 arrives
            // while that first one is still pending, so the ECU answers BusyRepeatRequest.
            ecu.SimulatedServerDelay = 500;
            var first = Read(DataIdentifier.ECU_SerialNumber);
            first.Bus = 2;
            ecu.ReceiveService(Pass(first, ecu));
            System.Threading.Thread.Sleep(100);

            var e = Assert.Throws<NegativeResponseException>(() => tester.RequestService(Read(DataIdentifier.ECU_SerialNumber), null));
            Assert.Equal(NegativeResponseCodes.BusyRepeatRequest, e.NegativeResponse.ResponseCode);
        }

        [Fact]
        public void SilentEcuTimesOut()
        {
            tester.Timing.P2_Client = 100;
            ecu.IsServerEnabled = false;

            Assert.Throws<RequestTimeoutException>(() => tester.RequestService(Read(DataIdentifier.ECU_SerialNumber), null));
        }

        [Fact]
        public void ShortLittleEndianBytesConvertToTheirValue()
        {
            // With false the bytes are taken low byte first: 0x34 + 0x12 × 256 = 0x1234.
            Assert.Equal(0x1234UL, Helper.ConvertToUInt64(new byte[] { 0x34, 0x12 }, false));
        }
    }
}
