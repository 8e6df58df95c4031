/*
 * Drives the bit rate dialog as a real form: it is shown without a message loop, the register
 * boxes are filled by name, the computed rate is read back as text, and OK writes the registers
 * into the CANTiming given to the constructor. The expected rates follow from the 16 MHz clock
 * used in the first test, e.g. 16 MHz / (2 * 2 * (1 + 8 + 7)) = 250000.
 */
using System.Windows.Forms;
using SmartFrame.Modules.HW.CAN;
using Xunit;

namespace SmartFrame.Tests.HW_CAN
{
    /// <summary>
    /// The bit rate dialog of the (older) per-channel timing, as its property-grid editor opens it.
    /// </summary>
    public class BaudrateGeneratorTests
    {
        /// <summary>
        /// Searches nested controls and takes the first match; an unknown name gives an empty
        /// array, so indexing it throws.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        [Fact]
        public void EditedRegistersGiveTheBaudrateAndOKWritesThemBack()
        {
            var timing = new CANTiming();
            using (var dialog = new BaudrateGenerator(timing))
            {
                dialog.Show();
                Assert.Equal("500000", Find<TextBox>(dialog, "txtGeneratedBaudrate").Text);

                Find<TextBox>(dialog, "txtPrescaler").Text = "2";
                Find<TextBox>(dialog, "txtTSeg1").Text = "12";
                // The non-numeric TSeg2 is not taken: the recomputed rate still uses the default
                // 7.
                Find<TextBox>(dialog, "txtTSeg2").Text = "abc";
                // 16 MHz / (2 * 2 * (1 + 12 + 7))
                Assert.Equal("200000", Find<TextBox>(dialog, "txtGeneratedBaudrate").Text);

                Find<Button>(dialog, "btnOK").PerformClick();
            }
            // OK writes back TSeg2 as 7 as well, so the rejected text never reached the timing.
            Assert.Equal(new[] { 2, 12, 7 }, new[] { (int)timing.TimingParameter.Prescaler, timing.TimingParameter.TSeg1, timing.TimingParameter.TSeg2 });
            Assert.Equal(200000u, timing.TimingParameter.Baudrate);
        }

        [Fact]
        public void TheMatchingPresetIsSelectedElseTheFirstWithTheTimingsOwnRegisters()
        {
            var timing = new CANTiming();
            // These registers give 16 MHz / (2 * 2 * (1 + 8 + 7)) = 250000, the rate of a listed
            // preset, so that entry is selected.
            timing.TimingParameter = new CANTimingParameter(2, 3, 8, 7);
            using (var dialog = new BaudrateGenerator(timing))
            {
                dialog.Show();
                Assert.Equal("250000", Find<ComboBox>(dialog, "cmbPredefinedTimings").SelectedItem);
            }

            // 16 MHz / (2 * 3 * (1 + 10 + 5)) = 166666.67, shown truncated as 166666; no preset
            // has these registers, so index 0 is selected while the boxes keep the timing's own
            // values.
            timing.TimingParameter = new CANTimingParameter(3, 1, 10, 5);
            using (var dialog = new BaudrateGenerator(timing))
            {
                dialog.Show();
                Assert.Equal(0, Find<ComboBox>(dialog, "cmbPredefinedTimings").SelectedIndex);
                Assert.Equal("3", Find<TextBox>(dialog, "txtPrescaler").Text);
                Assert.Equal("166666", Find<TextBox>(dialog, "txtGeneratedBaudrate").Text);
            }
        }

        [Fact]
        public void AnFDTimingOfNoPresetKeepsItsOwnRegisters()
        {
            var timing = new CANTiming();
            timing.TimingParameterFD = new CANTimingParameter(3, 1, 10, 5);
            using (var dialog = new BaudrateGenerator(timing))
            {
                dialog.Show();
                Assert.Equal(0, Find<ComboBox>(dialog, "cmbPredefinedTimingsFD").SelectedIndex);
                Assert.Equal("3", Find<TextBox>(dialog, "txtPrescalerFD").Text);
                Find<Button>(dialog, "btnOK").PerformClick();
            }
            // OK keeps all four FD registers, SJW included, rather than taking those of the entry
            // at index 0.
            Assert.Equal(new[] { 3, 1, 10, 5 }, new[] { (int)timing.TimingParameterFD.Prescaler, timing.TimingParameterFD.SJW, timing.TimingParameterFD.TSeg1, timing.TimingParameterFD.TSeg2 });
        }
    }
}
