/*
 * Four buttons each step one selection index when clicked: chirp, antenna, frequency and chip. The
 * host sets each count through the nof_ properties and can read or set each index. A click
 * advances the index and wraps it once it reaches the count. It then rewrites the clicked button's
 * caption and raises ButtonPressedEvent. Only the chirp index has an extra -1 state between its
 * last value and 0. Setting an index property changes no caption.
 */
using System;
using System.Windows.Forms;

namespace SmartFrame.App.Controls.Plot
{
    public partial class DataSelectorBar : UserControl
    {
        /// <summary>
        /// Raised at the end of every click handler, after the index and caption are updated, so a
        /// handler reading Chirp, Antenna, Freq or Chip sees the new value; the args carry the
        /// clicked Button.
        /// </summary>
        public event EventHandler<SelectorButtonPressedEventArgs> ButtonPressedEvent;

        /// <summary>
        /// Chirp index; -1 marks the all-chirps state that ChirpString and btnChirp_Click treat
        /// specially.
        /// </summary>
        private int chirp;
        /// <summary>
        /// The nof_ counts stay 0 until the host sets them; with a count of 0 the chirp index
        /// sticks at -1 and the other indices stick at 0, because the index is never below count -
        /// 1.
        /// </summary>
        private int nof_chirp;
        private int antenna;
        private int nof_antenna;
        private int freq;
        private int nof_freq;
        private int chip;
        private int nof_chip;
        public DataSelectorBar()
        {
            // Captions and indices are reset after the designer setup; chip keeps the field
            // default of 0.
            InitializeComponent();
            btnChirp.Text = "Chirp 0";
            this.chirp = 0;
            btnAntenna.Text = "Antenna 0";
            this.antenna = 0;
            btnFreq.Text = "Freq 0";
            this.freq = 0;

        }

        #region Property Chirp
        public string ChirpString
        {
            get
            {
                // Returns " All", with a leading space, for the -1 state and the plain number
                // otherwise.
                if (this.chirp == -1) return " All" ;
                return this.chirp.ToString();
            }
        }
        public int Chirp
        {
            get
            {
                return this.chirp;
            }
            set
            {
                // Stores the value only; the button caption keeps its old text until the next
                // click, which increments from the stored value.
                this.chirp = value;
            }
        }
        public int nof_Chirp
        {
            set
            {
                this.nof_chirp = value;
            }
            get
            {
                return this.nof_chirp;
            }
        }
        #endregion

        #region Property Antenna
        public int Antenna
        {
            get
            {
                return this.antenna;
            }
            set
            {
                this.antenna = value;
            }
        }
        public int nof_Antenna
        {
            set
            {
                this.nof_antenna = value;
            }
            get
            {
                return this.nof_antenna;
            }
        }
        #endregion

        #region Property Freq
        public int Freq
        {
            get
            {
                return this.freq;
            }
            set
            {
                this.freq = value;
            }
        }
        public int nof_Freq
        {
            set
            {
                this.nof_freq = value;
            }
            get
            {
                return this.nof_freq;
            }
        }
        #endregion

        #region Property Chip
        public int Chip
        {
            get
            {
                return this.chip;
            }
            set
            {
                this.chip = value;
            }
        }
        public int nof_Chip
        {
            set
            {
                this.nof_chip = value;
            }
            get
            {
                return this.nof_chip;
            }
        }
        #endregion

        #region Button Events
        //---------------------------------
        // Button Click Events
        // in each event, 
        // it incements the corresponding data element
        // it check to see if it's greater than number of data elements it has available.  
        //     if so, rewind to 0 (the chirp goes to -1, meaning all chirps)
        private void btnChirp_Click(object sender, EventArgs e)
        {
            Button buttonPress = (Button)sender;
            // With nof_chirp = 3 the index runs 0, 1, 2, -1, 0: at 2 the test 2 < 2 fails, giving
            // -1, and at -1 the test -1 < 2 passes, giving 0.
            if (this.chirp < this.nof_chirp - 1)
            {
                this.chirp++;
            }
            else
            {
                this.chirp = -1;
            }
            if ((this.chirp == -1))
            {
                // The caption for the -1 state is "Every", while ChirpString reports the same
                // state as " All".
                buttonPress.Text = "Every" ;
            }
            else
            {
                buttonPress.Text = "Chirp " + this.chirp.ToString();
            }
            // The null-conditional call skips the event when nothing is subscribed.
            this.ButtonPressedEvent?.Invoke(this, new SelectorButtonPressedEventArgs(buttonPress));
        }

        private void btnAntenna_Click(object sender, EventArgs e)
        {
            Button buttonPress = (Button)sender;
            // With nof_antenna = 4 the index runs 0, 1, 2, 3, 0; an index set above the count goes
            // straight back to 0 on the next click.
            if (this.antenna < this.nof_antenna - 1)
            {
                this.antenna++;
            }
            else
            {
                this.antenna = 0;
            }
            buttonPress.Text = "Antenna " + this.antenna.ToString();
            this.ButtonPressedEvent?.Invoke(this, new SelectorButtonPressedEventArgs(buttonPress));
        }

        private void btnFreq_Click(object sender, EventArgs e)
        {
            Button buttonPress = (Button)sender;
            // Same wrap as the antenna button: the index runs 0 to nof_freq - 1 and then returns
            // to 0.
            if (this.freq < this.nof_freq - 1)
            {
                this.freq++;
            }
            else
            {
                this.freq = 0;
            }
            buttonPress.Text = "Freq " + this.freq.ToString();
            this.ButtonPressedEvent?.Invoke(this, new SelectorButtonPressedEventArgs(buttonPress));
        }

        private void btnChip_Click(object sender, EventArgs e) {
            Button buttonPress = (Button)sender;
            // Same wrap as the antenna button, bounded by nof_chip.
            if (this.chip < this.nof_chip - 1) {
                this.chip++;
            } else {
                this.chip = 0;
            }
            buttonPress.Text = "Chip " + this.chip.ToString();
            this.ButtonPressedEvent?.Invoke(this, new SelectorButtonPressedEventArgs(buttonPress));

        }
        #endregion
    }   // end DataSelectorBar user control class

}       // end namespace
