using System.Collections.Generic;
using System.IO;
using System.Linq;
using CANSpecReader.NORVOLINHandling;
using CANSpecReader.ViewModel;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Tests.CANSpecReader
{
    /// <summary>
    /// A .norvolin written by NORVOLINFile itself: sensor ID3, sensor ID1 (two channels), two channels
    /// without ID at one place, and a diagnostic channel (usage type 10) that belongs to no sensor.
    /// </summary>
    class SpecFile : NORVOLINFile
    {
        SpecFile()
        {
            Version = CUR_SUPPORTED_VERSION;
            Interfaces[0] = new NORVOLINFileInterface { Type = InterfaceType.CAN, Subtype = CANSpecInterfaceSubType.ANY };
            Add("ObjID3", 1, 4f);
            Add("ObjID1", 1, 1.5f);
            Add("TgtID1", 2, 1.5f);
            Add("Left", 1, 5f);
            Add("LeftTgt", 2, 5.05f);
            Add("Diag", 10, 0f);
        }

        void Add(string name, int usage, float x)
        {
            Channels[name] = new NORVOLINFileChannel { ChannelName = name, ChannelAliasName = name, UsageType = usage, X_Offset = x, Y_Offset = -0.25f, IDOffset = new NORVOLINFileChannelIDOffset(0, 0) };
        }

        public static string Write(string dir)
        {
            string path = Path.Combine(dir, "spec.norvolin");
            File.WriteAllBytes(path, new SpecFile().WriteNORVOLIN2Byte());
            return path;
        }

        /// <summary>
        /// Opens the file as MainWindow does when its tab is shown.
        /// </summary>
        public static FileViewModel Open(string path)
        {
            var view = new FileViewModel(new HandleNORVOLINData().CreateNORVOLINDic(new List<string> { path }).Single());
            view.Channels = view.NORVOLINFile.Value.Channels;
            return view;
        }

        /// <summary>
        /// Picks a sensor as NORVOLINView does: the ComboBox sets SelectedSensor, then
        /// Sensor_SelectionChanged shows its first channel's offsets without recording them.
        /// </summary>
        public static void Pick(FileViewModel view, int sensor)
        {
            view.SelectedSensor = view.Sensors.Single(s => s.Key == sensor);
            NORVOLINFileChannel ch = view.SelectedSensor.Value.Values.First();
            view.trackStack = false;
            view.X_Offset = ch.X_Offset.ToString("F2");
            view.YZ_Ori_Offset = ch.YZ_Ori_Offset.ToString("F0");
            view.trackStack = true;
        }
    }
}
