/*
 * Checks how a FileViewModel opened on a generated spec file groups its channels into sensors, and
 * how offset edits made through its string properties reach every channel of the selected sensor.
 * Each test writes into its own temporary directory, which Dispose deletes recursively. Pick
 * selects a sensor without recording that on the undo stack, but the selection change itself is
 * undoable.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SmartFrame.Tests.CANSpecReader
{
    public class FileViewModelTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void GroupsChannelsIntoSensorsByIDElseByPlace()
        {
            var view = SpecFile.Open(SpecFile.Write(dir));

            // Sensor keys follow the order in which channels were added. Channels without an ID
            // share key 0, and the usage-type-10 channel appears under no sensor.
            Assert.Equal(new[] { 3, 1, 0 }, view.Sensors.Keys);
            Assert.Equal(new[] { "ObjID3" }, view.Sensors[3].Keys);
            Assert.Equal(new[] { "ObjID1", "TgtID1" }, view.Sensors[1].Keys);
            Assert.Equal(new[] { "Left", "LeftTgt" }, view.Sensors[0].Keys);
            Assert.Same(view.Sensors[3], view.SelectedSensor.Value);
        }

        [Fact]
        public void EditsOneSensorsOffsetsWithUndoAndRedo()
        {
            var view = SpecFile.Open(SpecFile.Write(dir));
            var ch = view.Channels;
            SpecFile.Pick(view, 1);

            view.X_Offset = "2.5";
            view.YZ_Ori_Offset = "12";
            // Only the two channels of sensor 1 take the new X offset; ObjID3 keeps 4 and Left
            // keeps 5.
            Assert.Equal(new[] { 2.5f, 2.5f, 4f, 5f }, new[] { ch["ObjID1"], ch["TgtID1"], ch["ObjID3"], ch["Left"] }.Select(c => c.X_Offset));
            Assert.Equal(12f, ch["TgtID1"].YZ_Ori_Offset);
            Assert.True(view.Changed);

            view.Undo();
            view.Undo();
            Assert.Equal(new[] { 1.5f, 1.5f }, new[] { ch["ObjID1"].X_Offset, ch["TgtID1"].X_Offset });
            Assert.Equal(0f, ch["TgtID1"].YZ_Ori_Offset);
            Assert.False(view.Changed);
            // The two undos above revert the YZ edit and then the X edit, and this third undo
            // reverts the selection of sensor 1.
            view.Undo();
            Assert.Same(view.Sensors[3], view.SelectedSensor.Value);
            Assert.False(view.UndoStackAny);

            view.Redo();
            view.Redo();
            Assert.Same(view.Sensors[1], view.SelectedSensor.Value);
            // The offset comes back formatted with two decimals.
            Assert.Equal("2.50", view.X_Offset);
            Assert.Equal(2.5f, ch["TgtID1"].X_Offset);
            // The YZ edit has not been redone yet, so it stays on the redo stack.
            Assert.True(view.Changed && view.RedoStackAny);
        }
    }
}
