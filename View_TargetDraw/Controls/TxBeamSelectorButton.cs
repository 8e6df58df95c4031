/*
 * A WinForms button that steps through transmit-beam selections on each click and shows the
 * current one as its caption. Setting either property refreshes the caption only when the value
 * actually changes, while clicks and visibility changes always refresh it.
 */
using System;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TargetDraw.Controls
{
    public class TxBeamSelectorButton : System.Windows.Forms.Button
    {
        public TxBeamSelectorButton()
        {
        }

        public ushort NofTXBeams
        {
            get
            {
                return (nofTXBeams);
            }
            set
            {
                if (nofTXBeams != value)
                {
                    nofTXBeams = value;
                    SetupButton();
                }
            }
        }

        public TxBeamSelection SelectedTXBeam
        {
            get
            {
                return (selectedTXBeam);
            }
            set
            {
                if (selectedTXBeam != value)
                {
                    selectedTXBeam = value;
                    SetupButton();
                }
            }
        }


        /// <summary>
        /// Values other than the two named selections are shown by their integer value as a beam
        /// index; a negative value matching neither leaves the previous text unchanged.
        /// </summary>
        void SetupButton()
        {
            if (selectedTXBeam == TxBeamSelection.AllTxAND)
            {
                this.Text = "All Tx AND";
            }
            else if (selectedTXBeam == TxBeamSelection.AllTxOR)
            {
                this.Text = "All Tx OR";
            }
            else if ((int)selectedTXBeam >= 0)
            {
                 this.Text = "Tx" + ((int)selectedTXBeam).ToString() + " only";
            }
        }

        protected override void OnClick(System.EventArgs e)
        {
            // Advances by integer value and wraps to AllTxAND once the next value would reach the
            // beam count: with two beams, value 1 gives 1+1=2>=2, so it wraps.
            if (((int)selectedTXBeam+1) >= nofTXBeams)
            {
                selectedTXBeam = TxBeamSelection.AllTxAND;
            }
            else 
            {
                selectedTXBeam = (TxBeamSelection)((int)selectedTXBeam + 1);
            }
            // The field is set directly rather than through the property, so the caption must be
            // refreshed here, before base.OnClick raises Click.
            SetupButton();
            base.OnClick(e);
        }
       
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            SetupButton();
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Defaults to two beams starting at AllTxOR; the caption is not derived from these until a
        /// property change, click or visibility change.
        /// </summary>
        ushort nofTXBeams = 2;
        TxBeamSelection selectedTXBeam = TxBeamSelection.AllTxOR;
    }
}
