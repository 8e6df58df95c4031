/*
 * Checks that HandleNORVOLINData writes a view's edited offsets back to its file and reads them
 * again on reopening. It also checks that CreateNORVOLINDic accepts only complete files it can
 * read. Each test writes the generated spec file into its own temporary directory, which Dispose
 * removes together with every derived file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CANSpecReader.NORVOLINHandling;
using CANSpecReader.ViewModel;
using Xunit;

namespace SmartFrame.Tests.CANSpecReader
{
    public class HandleNORVOLINDataTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void SavedOffsetsComeBackOnReload()
        {
            string path = SpecFile.Write(dir);
            var view = SpecFile.Open(path);
            SpecFile.Pick(view, 1);
            view.X_Offset = "2.5";
            view.YZ_Ori_Offset = "12";

            // The test expects false from this save, and the view's Changed flag cleared, before
            // reopening the file from disk.
            Assert.False(new HandleNORVOLINData().SaveNORVOLINFile(new List<FileViewModel> { view }));
            Assert.False(view.Changed);

            var ch = SpecFile.Open(path).Channels;
            // Both channels of sensor 1 come back with the edits, while ObjID3 keeps its own X of
            // 4 and a YZ of 0.
            Assert.Equal(new[] { 2.5f, 2.5f, 4f }, new[] { ch["ObjID1"].X_Offset, ch["TgtID1"].X_Offset, ch["ObjID3"].X_Offset });
            Assert.Equal(new[] { 12f, 12f, 0f }, new[] { ch["ObjID1"].YZ_Ori_Offset, ch["TgtID1"].YZ_Ori_Offset, ch["ObjID3"].YZ_Ori_Offset });
        }

        [Fact]
        public void ReadsOnlyWholeNORVOLINFilesOfKnownVersion()
        {
            string good = SpecFile.Write(dir);
            byte[] bytes = File.ReadAllBytes(good);
            // The file "missing" is never written, so its path does not exist.
            var files = new List<string> { "short", "old", "newer", "cut", "missing" }.Select(n => Path.Combine(dir, n)).ToList();
            File.WriteAllBytes(files[0], new byte[] { 0xE0, 0x07 });
            // The "old" and "newer" files keep the good file's bytes except the leading Int32,
            // which is replaced by 1999 and 2019.
            File.WriteAllBytes(files[1], BitConverter.GetBytes(1999).Concat(bytes.Skip(4)).ToArray());
            File.WriteAllBytes(files[2], BitConverter.GetBytes(2019).Concat(bytes.Skip(4)).ToArray());
            File.WriteAllBytes(files[3], bytes.Take(bytes.Length / 2).ToArray());
            var hcd = new HandleNORVOLINData();

            // None of the five paths can be read, so the result is null rather than an empty
            // dictionary.
            Assert.Null(hcd.CreateNORVOLINDic(files));
            files.Add(good);
            // Once the good file is added, it is the only entry, keyed by its path.
            Assert.Equal(new[] { good }, hcd.CreateNORVOLINDic(files).Keys);
        }
    }
}
