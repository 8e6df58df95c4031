using System.IO;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.Sensor3DPosition;
using Xunit;

namespace SmartFrame.Tests.View_Sensor3DPosition
{
    /// <summary>
    /// The parts of View_Sensor3DPosition that run here: its window hosts the WPF compass control,
    /// which Mono cannot load, so the module itself cannot be made. The co-processor's status word
    /// and address rules the calibration rests on, and the settings in a desktop, are tested as
    /// the view uses them.
    /// </summary>
    [Collection("App")]
    public class Sensor3DPositionTests
    {
        public Sensor3DPositionTests()
        {
            App.Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        /// <summary>
        /// The status flags tell which parts are calibrated (0x2000 compass, 0x4000 acceleration,
        /// 0x8000 gyro; no word at all: no co-processor); the co-processor of sensor 2 is 0x36;
        /// the sensor's key is the number after "ID" in its message name.
        /// </summary>
        [Fact]
        public void StatusFlagsAddressAndKeyOfASensor()
        {
            var position = new Sensor3DPosition { SensorID = 2, CoProcessorStatusFlags = 0x4000 | 0x0001 };
            Assert.True(position.HasStellaris && position.IsACCCalibrated);
            Assert.False(position.IsCompassCalibrated || position.IsGyroCalibrated);
            position.CoProcessorStatusFlags |= 0x2000 | 0x8000;
            Assert.True(position.IsCompassCalibrated && position.IsGyroCalibrated);
            Assert.False(new Sensor3DPosition().HasStellaris);
            Assert.Equal(0x36, position.CoProcessorID);

            Assert.Equal(12, Helper.getSensorKeyFormMessageName("Bumper_Status_ID12"));
            Assert.Equal(-1, Helper.getSensorKeyFormMessageName("Compass"));
        }

        [Fact]
        public void TheDesktopKeepsTheView()
        {
            var own = new Sensor3DPositionSettings();
            ModuleSettings loaded = DesktopRoundTrip.SaveAndLoad(own);
            Assert.Equal("View_Sensor3DPosition.dll", Path.GetFileName(loaded.AssemblyName.Replace('\\', '/')));
            // interpreted data in, commands out
            var restored = new Sensor3DPositionSettings(loaded);
            Assert.Equal(new[] { (int)DataInterfaceInfo.InterfaceType.Input, (int)DataInterfaceInfo.InterfaceType.Output }, restored.InterfaceInfoList.Select(i => (int)i.Type).ToArray());
        }
    }
}
