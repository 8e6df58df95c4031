/*
 * Each test builds its own instrument or helper; the only shared state is the static
 * ErrorManager.IsHeadless flag. The serial tests read from a settable simulation buffer instead of
 * a port. The GPIB test starts a background task on a loopback listener that plays the LAN-GPIB
 * converter: it records every line the instrument sends and answers the read command with an
 * identity line. The TCP and UDP tests bind to port 0 or probe a free port so that parallel runs
 * do not collide.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SmartFrame.App.Manager;
using SmartFrame.Modules.HW.Helper;
using SmartFrame.Modules.HW.Helper.Ethernet;
using SmartFrame.Modules.HW.Helper.RS232;
using Xunit;

namespace SmartFrame.Tests.HWHelper
{
    /// <summary>
    /// The HW helper library: a serial instrument in simulation mode, a GPIB instrument behind a
    /// LAN-GPIB converter (a TCP peer on 127.0.0.1), the UDP helper and the unit conversions.
    /// </summary>
    public class HWHelperTests
    {
        /// <summary>
        /// Subclass that makes the protected read and identity parsing callable; the later
        /// SimulationActive = false check shows that base(true) leaves simulation active.
        /// </summary>
        class SimulatedInstrument : RS232Instrument
        {
            public SimulatedInstrument() : base(true)
            {
                settings.PortName = "COM7";
                OpenPort();
            }

            public bool ReadLine(ref string data, int maxBytes)
            {
                // Reads up to and including the first '\n', or at most maxBytes characters; the
                // tests show that the terminator stays in the result and the unread rest stays in
                // the simulation buffer.
                return ReadStringOrg(ref data, new[] { '\n' }, maxBytes, 500);
            }

            public void Identify(string identity)
            {
                // Splits on ','; the tests show that the first field becomes Manufacturer and the
                // second becomes Model.
                ProcessIdentity(identity, ',');
            }
        }

        [Fact]
        public void SimulatedSerialInstrumentAnswersFromItsBuffer()
        {
            var instrument = new SimulatedInstrument();
            instrument.SimulationBufferString = "ACME,DMM100,OPT1\nNEXT";
            string line = null;

            Assert.True(instrument.ReadLine(ref line, 256));
            Assert.Equal("ACME,DMM100,OPT1\n", line);
            Assert.Equal("NEXT", instrument.SimulationBufferString);
            // The '\n' is trimmed so that the last field, OPT1, carries no newline.
            instrument.Identify(line.TrimEnd('\n'));
            Assert.Equal("ACME", instrument.Manufacturer);
            Assert.Equal("DMM100", instrument.Model);
        }

        [Fact]
        public void SimulatedReadStopsAtMaxBytesAndFailsOnAnEmptyBuffer()
        {
            var instrument = new SimulatedInstrument();
            instrument.SimulationBufferString = "123456789";
            string data = null;

            // With maxBytes 5 and no '\n' in "123456789", the read still succeeds and returns
            // "12345".
            Assert.True(instrument.ReadLine(ref data, 5));
            Assert.Equal("12345", data);

            instrument.SimulationBufferString = "";
            Assert.False(instrument.ReadLine(ref data, 5));
            // An empty buffer makes the read fail and leaves this reason in ErrorString.
            Assert.Contains("retbytes was 0", instrument.ErrorString);

            instrument.SimulationActive = false;
            // Once simulation is off, the getter returns this message instead of the buffer.
            Assert.Equal("Simulation not active!", instrument.SimulationBufferString);
        }

        [Fact]
        public void GPIBInstrumentTalksThroughTheLanConverter()
        {
            ErrorManager.IsHeadless = true;
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var received = new System.Collections.Generic.List<string>();
            // The converter stops after its one reply, so the instrument's Read gets exactly that
            // identity line.
            Task converter = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        received.Add(line);
                        if (line == "++read eoi")
                        {
                            byte[] reply = System.Text.Encoding.ASCII.GetBytes("ACME,SG100,1234,OPTX\n");
                            client.GetStream().Write(reply, 0, reply.Length);
                            break;
                        }
                    }
                }
            });

            var helper = new EthernetCommon.TCPIPHelper("127.0.0.1", port, 2000);
            Assert.True(helper.OpenTcp());
            var instrument = new TCPGPIBInstrument(5) { GPIBTCPConverter = helper };
            instrument.Write("*IDN?");
            string identity = instrument.Read();
            // Waits for the converter task so that received is complete before the assertions read
            // it.
            converter.Wait(5000);
            helper.CloseTcp();
            listener.Stop();

            // Before the command, the instrument sends the address and auto settings; "++read eoi"
            // is sent only by Read.
            Assert.Equal(new[] { "++addr 5", "++auto 0", "*IDN?", "++read eoi" }, received);
            Assert.Equal("ACME,SG100,1234,OPTX\n", identity);
            instrument.ProcessIdentity(identity, new[] { ',' });
            // ToString joins manufacturer and model with a space, and HasOption matches whole
            // fields only, so "OPT" is not found in "OPTX".
            Assert.Equal("ACME SG100", instrument.ToString());
            Assert.True(instrument.HasOption("OPTX"));
            Assert.False(instrument.HasOption("OPT"));
        }

        [Fact]
        public void ASocketShutdownWorksOnAReopenedConnection()
        {
            ErrorManager.IsHeadless = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var helper = new EthernetCommon.TCPIPHelper("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 2000);
            Assert.True(helper.OpenTcp());
            Assert.True(helper.TcpClientSocketShutdown());
            Assert.True(helper.CloseTcp());
            // The second open after CloseTcp must give a socket that can be shut down again.
            Assert.True(helper.OpenTcp());
            Assert.True(helper.TcpClientSocketShutdown());
            helper.CloseTcp();
            listener.Stop();
        }

        class InstrumentWithUnits : TCPGPIBInstrument
        {
            public InstrumentWithUnits()
            {
                // The terminators live in the protected commandTerminators, so only a subclass can
                // set them.
                commandTerminators.Minute = "MIN";
                commandTerminators.Second = "S";
            }
        }

        [Fact]
        public void MinutesGetTheMinuteTerminator()
        {
            var instrument = new InstrumentWithUnits();
            Assert.Equal("MIN", instrument.GetTimeTerminator(TimeEnum.Minutes));
            Assert.Equal("S", instrument.GetTimeTerminator(TimeEnum.Seconds));
        }

        [Fact]
        public void GPIBInstrumentWithoutConverterReadsNothing()
        {
            // With the parameterless constructor there is no converter: Write has no visible
            // effect, Read returns null and the address stays 0.
            var instrument = new TCPGPIBInstrument();
            instrument.Write("*RST");
            Assert.Null(instrument.Read());
            Assert.Equal(0, instrument.PrimaryAddress);
        }

        [Fact]
        public void UdpHelperReceivesWhatItSent()
        {
            // The probe only finds a free port and releases it; the test expects the helper to
            // receive its own datagram on that port.
            int port;
            using (var probe = new UdpClient(0))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            var udp = new EthernetCommon.UDP("127.0.0.1", port, 2000);
            Assert.True(udp.OpenUdp());
            Assert.True(udp.SendData("ping 14"));
            string answer = null;
            Assert.True(udp.ReadData(ref answer));
            Assert.Equal("ping 14", answer);
            Assert.True(udp.CloseUdp());
        }

        [Fact]
        public void UnitConversions()
        {
            // 2.5 MHz × 1000 = 2500 kHz.
            Assert.Equal(2500f, GlobalFcts.ConvertFrequency(2.5f, FrequencyEnum.MHz, FrequencyEnum.KHz));
            // power levels in dB and linear power both ways
            Assert.Equal(30f, GlobalFcts.ConvertAmplitude(0f, AmplitudeEnum.dBW, AmplitudeEnum.dBm), 3);
            Assert.Equal(0f, GlobalFcts.ConvertAmplitude(30f, AmplitudeEnum.dBm, AmplitudeEnum.dBW), 3);
            Assert.Equal(100f, GlobalFcts.ConvertAmplitude(20f, AmplitudeEnum.dBm, AmplitudeEnum.mW), 3);
            Assert.Equal(0.1f, GlobalFcts.ConvertAmplitude(100f, AmplitudeEnum.mW, AmplitudeEnum.W), 5);
            Assert.Equal(20f, GlobalFcts.ConvertAmplitude(0.1f, AmplitudeEnum.W, AmplitudeEnum.dBm), 3);
            Assert.Equal(-10f, GlobalFcts.ConvertAmplitude(0.1f, AmplitudeEnum.mW, AmplitudeEnum.dBm), 3);
        }
    }
}
