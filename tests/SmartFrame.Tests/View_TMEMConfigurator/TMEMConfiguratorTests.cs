using System.Collections.Generic;
using System.Linq;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Controls.Lanes;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using Xunit;
using Limits = SmartFrame.App.Settings.Module.View.MountingHighCoverageTest.MountingHeightLimits;

namespace SmartFrame.Tests.View_TMEMConfigurator
{
    /// <summary>
    /// The traffic site configurator below its view. Its site model (TISF sensors,
    /// lanes, zones) and its settings' serialisation need WPF assemblies Mono lacks, so only the
    /// rules that stay clear of them run here.
    /// </summary>
    [Collection("App")]
    public class TMEMConfiguratorTests
    {
        public TMEMConfiguratorTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        /// <summary>
        /// A settings list of the older configurator (a sensor with lanes, no site data) handed to
        /// the import is refused: the module's own settings come back.
        /// </summary>
        [Fact]
        public void ALegacyConfiguratorListWithoutSiteDataIsRefusedOnImport()
        {
            var legacy = new TMConfiguratorSettings();
            var sensor = new SpecificSensorSettings(1) { SensorID = 3, UnitType = UnitType.UMRR_11 };
            sensor.LaneSettings.LaneList.Add(new Lane(5, 1.5f, 3.5f, 120));
            legacy.SensorSettings.Add(1, sensor);
            var settings = new TMEMConfiguratorSettings { TISFFile = "site.tisf" };

            var merged = settings.OnImportMerge(new Dictionary<string, object>(legacy.SettingsList));

            Assert.Same(settings.SettingsList, merged);
            Assert.Equal("site.tisf", merged["TISFFile"]);
        }

        /// <summary>
        /// The mounting height check gets the limits set for a sensor type and 1/2/8/10 for every
        /// other supported type.
        /// </summary>
        [Fact]
        public void TheMountingHeightCheckGetsSetLimitsAndDefaultsForTheOtherTypes()
        {
            var own = new Limits(3, 4, 7, 8);
            var test = new MountingHighCoverageTest(new Dictionary<SensorBeamTypes, Limits> { { SensorBeamTypes.SFS77_SensorRadom, own } });

            Assert.Equal("CheckMountingHeight", test.GetMethodName());
            var limits = (Dictionary<SensorBeamTypes, Limits>)test.GetMethodParameters().Single();
            Assert.Same(own, limits[SensorBeamTypes.SFS77_SensorRadom]);
            Assert.Equal(TMEMConfiguratorSettings.SupportedAntennaTypes.OrderBy(t => t), limits.Keys.OrderBy(t => t));
            var other = limits[SensorBeamTypes.SFS05_Radom];
            Assert.Equal(new[] { 1d, 2d, 8d, 10d }, new[] { other.MinLimit, other.MinLimitWarning, other.MaxLimitWarning, other.MaxLimit });
        }

        /// <summary>
        /// The auto-detect's server test gives up on a device that connects in and stays silent.
        /// </summary>
        [Fact]
        public void TheServerTestGivesUpOnADeviceThatConnectsAndStaysSilent()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var test = ProtocolUtils.TestServerAsync(new SmartFrame.Basic.NetworkAddress("127.0.0.1"), (ushort)port);
            using (var device = new System.Net.Sockets.TcpClient("127.0.0.1", port))
            {
                Assert.True(test.Wait(5000));
                Assert.Null(test.Result);
            }
        }

        /// <summary>
        /// A check that throws (no site loaded) does not skip the checks after it: with nothing
        /// detected, the all-dead flag is still worked out.
        /// </summary>
        [Fact]
        public void AThrowingValidationCheckDoesNotSkipTheLaterChecks()
        {
            var validator = new SmartFrame.Modules.View.TMEMConfigurator.TestProtocolWrapperValidator(null);

            var result = validator.CheckForErrors(new Dictionary<uint, SmartFrame.Modules.View.TMEMConfigurator.SensorTestProtocolWrapper>(), new Dictionary<uint, SmartFrame.Modules.View.TMEMConfigurator.TMIBTestProtocolWrapper>());

            Assert.True(result.AllDevicesAreDead);
        }

        /// <summary>
        /// An older sensor (not of the UMRR RR family) that answers two polygons: its polygon
        /// status takes the states from that answer and keeps the polygon limits of 8.
        /// </summary>
        [Fact]
        public void AnOlderSensorsPolygonStatusTakesItsAnswerAndThePolygonLimits()
        {
            var batch = new SmartFrame.Modules.DataPro.Commander.ParameterBatchHelper();
            batch.ParameterReceived(2, 5, 70, 0, 4, 2, 0f, 1);
            var request = new StatusRequest(new OlderSensor(), InterpretationTypes.PolygonInfo, null, 0, 0);

            var result = (StatusResult<NamedValues>)new SmartFrame.Modules.View.TMEMConfigurator.Helper.StatusBatchHelper(batch)
                .GetResultFunction(InterpretationTypes.PolygonInfo)(request);

            Assert.Equal(new object[] { 0xfffu, 8u, 8u }, new[] { "Status_0_7", "MaxNumber", "MaxNumberOfCtrlPoints" }.Select(n => result.Parameter.GetValue(n)));
        }

        /// <summary>A UMRR-0C on bus 2 with ID 5, its interface versions unknown.</summary>
        class OlderSensor : IDeviceSWInfo
        {
            public string Name => "0C";
            public int Key => 1;
            public int DeviceID => 5;
            public int BusNr => 2;
            public int CoProcessorID => 0;
            public UnitType UnitType => UnitType.UMRR_0C;
            public CommunicationType CommunicationType => CommunicationType.UNDEFINED;
            public bool IsCoProcessorPossible => false;
            public bool isTMIBSensor => false;
            public bool ValidBaseDevice => false;
            public bool ValidUserDevice => false;
            public IDefinedValue<int> BaseIfcMajorVersion => null;
            public IDefinedValue<int> BaseIfcMinorVersion => null;
            public IDefinedValue<int> UserIfcID => null;
            public IDefinedValue<int> UserIfcMajorVersion => null;
            public IDefinedValue<int> UserIfcMinorVersion => null;
        }
    }
}
