using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Modules.View.Beams3D;
using Xunit;

namespace SmartFrame.Tests.View_Beams3D
{
    /// <summary>
    /// The levels the beam view's ISO-SNR surfaces are computed from, read from pattern (PTU) files;
    /// the view itself is WPF/DirectX.
    /// </summary>
    public class Beams3DTests
    {
        [Fact]
        public void PatternFilesGiveTheLevelsOfTheBeam()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string azimuth = Path.Combine(dir, "azimuth_PTU2.txt"), fine = Path.Combine(dir, "fine.txt"), coarse = Path.Combine(dir, "coarse.txt");
            Func<double, string> f = v => v.ToString(CultureInfo.InvariantCulture);
            // PTU2: 21 header lines, then angle and both antennas of two cycles (dB); cycle 1 is
            // 10 dB below cycle 0, 0.5 dB less per degree
            var rows = Enumerable.Range(-60, 121).Select(a =>
            {
                double l = -Math.Abs(a) * 0.5;
                return string.Join(";", f(a), f(l), "0", f(l), "0", "0", "0", f(l - 10), "0", f(l - 10));
            });
            File.WriteAllLines(azimuth, Enumerable.Repeat("header", 21).Concat(rows));
            // angle;level lines: the level equals the angle; a second file 4 dB higher on a 2-degree grid
            File.WriteAllText(fine, string.Join("\r\n", Enumerable.Range(-20, 41).Select(a => a + ";" + a)));
            File.WriteAllText(coarse, string.Join("\r\n", Enumerable.Range(-10, 21).Select(a => 2 * a + ";" + (2 * a + 4))));
            try
            {
                var reader = new PTUFileReader(new ObservableList<string> { azimuth });
                Assert.True(reader.CreatePTUTable(2.5f));
                Assert.Equal(121, reader.Angles.Length);
                int at0 = Array.IndexOf(reader.Angles, -2.5f);
                // the four antenna values are averaged in linear power: 10*log10((1 + 1 + 0.1 + 0.1) / 4)
                Assert.Equal(-2.596, reader.Levels[at0], 2);
                Assert.Equal(-12.596, reader.Levels[at0 + 20], 2);

                // several files are averaged on the grid of the longest one
                reader = new PTUFileReader(new ObservableList<string> { fine, coarse });
                Assert.True(reader.CreatePTUTable(0f));
                Assert.Equal(41, reader.Angles.Length);
                Assert.Equal(7.0, reader.Levels[Array.IndexOf(reader.Angles, 5f)], 3);
                Assert.Equal(-18.0, reader.Levels[0], 3);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
