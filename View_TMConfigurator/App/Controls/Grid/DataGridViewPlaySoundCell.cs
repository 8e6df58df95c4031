using SmartFrame.Modules.View.TMConfigurator.MDXControl;

namespace SmartFrame.App.Controls.Grid
{
    /// <summary>
    /// Text and image cell that plays a tone of its frequency while its count is not zero; the
    /// image (a speaker) shows that the cell can sound.
    /// </summary>
    public class DataGridViewPlaySoundCell : DataGridViewTextAndImageCell
    {
        private readonly MDXPlayToneHelper toneHelper = new MDXPlayToneHelper();

        /// <summary>
        /// Tone frequency in Hz; 0 keeps the cell silent.
        /// </summary>
        public int SoundPlayingFrequency { get; set; }

        public bool ShowImage
        {
            get { return (Image ?? (OwningColumn as DataGridViewTextAndImageColumn)?.Image) != null; }
        }

        public void PlaySound()
        {
            if (DataGridView != null)
            {
                toneHelper.PlaySound(DataGridView, SoundPlayingFrequency);
            }
        }

        public void StopSound()
        {
            toneHelper.StopSound();
        }

        public override object Clone()
        {
            DataGridViewPlaySoundCell cell = (DataGridViewPlaySoundCell)base.Clone();
            cell.SoundPlayingFrequency = SoundPlayingFrequency;
            return cell;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toneHelper.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
