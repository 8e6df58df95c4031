/*
 * Shows one sensor's info box: a header with the sensor name or number, and labels for the next
 * statistic update countdown, firmware version, model number and serial number. Callers set the
 * header through UpdateHeader and push values through UpdateLabels with a DataToDisplayInInfoRect.
 * UpdateLabels also compares the expected and detected unit and beam types; on a mismatch it turns
 * the model-number label red and attaches a tooltip that describes the mismatch. The deserializing
 * constructor rebuilds the child controls while keeping the position and size restored by the base
 * class.
 */
using System;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using System.Drawing;
using SmartFrameConfigurator.Properties;
using System.Runtime.Serialization;
using Properties = SmartFrameConfigurator.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    /// <summary>
    /// Carries the values for one UpdateLabels call; the countdown, version and number strings are
    /// appended to the label prefixes as given.
    /// </summary>
    public class DataToDisplayInInfoRect
    {
        public string CountDownValue { get; set; }
        public string FWVersion { get; set; }
        public string SerialNo { get; set; }
        public string ModelNo { get; set; }
        public SensorBeamTypes ExpectedBeamType { get; set; }
        public SensorBeamTypes DetectedBeamType { get; set; }
        /// <summary>
        /// Both unit types start as UnitType.Unknown; UpdateLabels skips the unit check only when
        /// the detected value casts to -1.
        /// </summary>
        public UnitType ExpectedUnitType { get; set; } = UnitType.Unknown;
        public UnitType DetectedUnitType { get; set; } = UnitType.Unknown;
    }



    [Serializable]
    public partial class SensorInfoRectControl : TableRectControl, ISerializable
    {
        /// <summary>
        /// Shared by every instance; UpdateLabels sets its beam field and then reads ToString, so
        /// each pair runs under a lock to keep two calls from interleaving.
        /// </summary>
        private static SensorHMIType BeamTypeConverter = new SensorHMIType();

        /// <summary>
        /// Recomputed on each UpdateLabels call from the tooltip text currently on lblModelNr.
        /// </summary>
        private bool isToolTipSet = false;

        public SensorInfoRectControl()
        {
            InitializeComponent();

            // Replaces the designer's location; SetDefaultSize then replaces the designer's 204x82
            // with 220x90.
            this.Location = new Point(10, 30);
            this.SetDefaultSize();
        }

        public override void SetDefaultSize()
        {
            this.Size = new System.Drawing.Size(220, 90);
            base.SetDefaultSize();
        }

        public SensorInfoRectControl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                // InitializeComponent resets Location to (0,0), so the position restored by the
                // base constructor is saved and put back; the size comes from the base class's
                // sizeToStore.
                System.Drawing.Point pnt = this.Location;

                this.InitializeComponent();

                this.Location = pnt;
                this.Size = sizeToStore;
            }
            catch { }
        }

        new public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public int SensorID { get; set; }



        public void UpdateHeader(int sensor, bool hideStatisticItems, string sensorName)
        {
            this.SensorID = sensor;

            // Only an exactly empty name falls back to the resource text plus the ID, e.g. sensor
            // 3 gives the stringSensor text followed by " 3".
            this.lblHeader.Text = sensorName == string.Empty ? Properties.Resources.stringSensor + " " + this.SensorID.ToString() : sensorName;
            // Only the countdown label is hidden; the other labels stay visible.
            this.lblNextUpdate.Visible = !hideStatisticItems;
        }

        public void UpdateLabels(DataToDisplayInInfoRect dataToDisplayInInfoRect)
        {
            this.lblNextUpdate.Text = Resources.lblNextUpdate + " " + dataToDisplayInInfoRect.CountDownValue;
            this.lblFirmwareVer.Text = Resources.lblFirmwareVer + " " + dataToDisplayInInfoRect.FWVersion;
            this.lblSerialNumber.Text = Resources.lblSerialNumber + " " + dataToDisplayInInfoRect.SerialNo;
            this.lblModelNr.Text = Resources.lblModelNr + " " + dataToDisplayInInfoRect.ModelNo;

            string toolTipString = string.Empty;

            if ((int)dataToDisplayInInfoRect.DetectedUnitType != -1 && dataToDisplayInInfoRect.ExpectedUnitType != dataToDisplayInInfoRect.DetectedUnitType) 
            {
                toolTipString = string.Format(Resources.stringUnitTypeDoesNotMatch, LocalizationUtil.GetLocalizedString(dataToDisplayInInfoRect.ExpectedUnitType), LocalizationUtil.GetLocalizedString(dataToDisplayInInfoRect.DetectedUnitType));
            }

            // A detected beam type of 0 skips the beam check; when both checks find a mismatch,
            // the two messages are joined by a line break.
            if (dataToDisplayInInfoRect.DetectedBeamType != 0 && dataToDisplayInInfoRect.ExpectedBeamType != dataToDisplayInInfoRect.DetectedBeamType)
            {
                if(toolTipString != string.Empty)
                {
                    toolTipString += Environment.NewLine;
                }

                lock (BeamTypeConverter)
                {
                    BeamTypeConverter.beam = dataToDisplayInInfoRect.ExpectedBeamType;
                    string strExpBeamType = BeamTypeConverter.ToString();

                    BeamTypeConverter.beam = dataToDisplayInInfoRect.DetectedBeamType;
                    string strDetBeamType = BeamTypeConverter.ToString();

                    toolTipString += string.Format(Resources.stringBeamTypeDoesNotMatch, strExpBeamType, strDetBeamType);
                }
            }

            //Check if tool tip is already set
            isToolTipSet = toolTipString == toolTip.GetToolTip(lblModelNr);

            // Red colour and a new tooltip are applied only when the text differs from the one
            // already set, so repeated identical updates leave the tooltip as it is.
            if (toolTipString != string.Empty)
            {
                if (!isToolTipSet)
                {
                    this.lblModelNr.ForeColor = Color.Red;
                    toolTip.SetToolTip(lblModelNr, toolTipString);
                    isToolTipSet = true;
                }
            }
            else
            {
                // Clearing hides the tooltip and removes its text, so a later identical
                // mismatch is shown again in red.
                this.lblModelNr.ForeColor = Color.White;
                toolTip.Hide(lblModelNr);
                toolTip.SetToolTip(lblModelNr, string.Empty);
            }
        }

        private void SensorInfoRectControl_Load(object sender, EventArgs e)
        {
            // Resets the labels to their bare resource prefixes; values appear after the next
            // UpdateLabels call.
            this.lblNextUpdate.Text = Properties.Resources.lblNextUpdate;
            this.lblFirmwareVer.Text = Properties.Resources.lblFirmwareVer;
            this.lblSerialNumber.Text = Properties.Resources.lblSerialNumber;
            this.lblModelNr.Text = Properties.Resources.lblModelNr;
        }
    }
}
