/*
 * Edits the settings of a 3D view's background image and can also build that image from online map
 * tiles. The image-setup tab writes file path, position, rotation and pixel resolution into
 * BGISettings as soon as a control changes. A snapshot taken each time the form becomes visible
 * lets Discard restore those values. The online tab turns coordinates, zoom, provider or a place
 * name into a MapQuery, and RestartBGW hands it to a single BackgroundWorker that either geocodes
 * the place or loads the tiles covering the area visible in the assigned MDX control. Results
 * return on the UI thread, where the bitmap and its pixels per metre are stored and
 * NewBGILoadedFromWeb is raised; public RestartBGW overloads and UTM helpers let the hosting view
 * request images and convert between latitude/longitude and metre offsets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using SmartFrame.App.Controls;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.Manager;
using Microsoft.DirectX;
using SmartFrame.App.Controls.Selectors;
using SmartFrame.Generic.Interfaces.DX3D;


namespace SmartFrame.Modules.View.TargetDraw.BackGroundImage {
	/// <summary>
	/// Owns a BackgroundWorker and, while markers are in use, a marker dialog, and releases both in
	/// Dispose. Values are stored in metres in BGISettings, while the numeric box and the step
	/// selectors show them in display units derived with UnitFactor and UnitFactorBig.
	/// </summary>
	public class BGImageDialog : Form {
		/// <summary>
		/// Divisor between stored metres and display units for the resolution box, the marker
		/// distance and the position step. A zero is stored as 1 so those divisions never divide by
		/// zero. Example: with UnitFactor 2, a stored 10 px/m shows as 5.
		/// </summary>
		public float UnitFactor {
			get { return unitFactor; }
			set {
				if (value == 0) { unitFactor = 1; }
				else { unitFactor = value; }
			}
		}

		/// <summary>
		/// Follows the same zero-to-1 rule as UnitFactor and is used by the online navigation step,
		/// whose selected value is scaled by 1000 / UnitFactorBig.
		/// </summary>
		public float UnitFactorBig {
			get { return unitFactorBig; }
			set {
				if (value == 0) { unitFactorBig = 1; }
				else { unitFactorBig = value; }
			}
		}
		/// <summary>
		/// Besides storing the text, pushes the unit to the resolution label, to the position step
		/// selector and, if a marker dialog exists, to that dialog, so all of them show one unit.
		/// </summary>
		public string UnitString {
			get { return unitString; }
			set { 
				unitString = value;
				lblBGIResolutionUnti.Text = "[px/" + value + "]";
				bgiPosChangeSelector.Unit = value;
				if (resolutionByMarkersDlg != null) {
					resolutionByMarkersDlg.changeUnitLabel(value);
				}
			}
		}

		/// <summary>
		/// Only the online navigation selector shows this unit.
		/// </summary>
		public string UnitStringBig {
			get { return unitStringBig; }
			set {
				unitStringBig = value;
				onlineBGIPosChangeSelector.Unit = value;
			}
		}
		/// <summary>
		/// Sets the caption of the pixel-resolution group, replacing the localized caption set by
		/// LocalizeDialog.
		/// </summary>
		public string UnitStringText {
			get { return unitStringText; }
			set {
				unitStringText = value;
				grpBGIPixelResolution.Text = value;
			}
		}

		/// <summary>
		/// The order matters: controls must exist before LocalizeDialog and InitializeBGITabPage
		/// touch them, and InitializeBGITabPage wires the worker handlers before selecting the
		/// first provider, whose SelectedIndexChanged already calls RestartBGW. That first query
		/// still has latitude -1 and an empty place, so the worker takes the geocoding path,
		/// GetLocation returns null and nothing is loaded. SetDefaultLatLon then fills the
		/// coordinate boxes.
		/// </summary>
		public BGImageDialog() {
			this.InitializeComponent();
            this.VisibleChanged += BGImageDialog_VisibleChanged;
            this.fileSelectionBar1.SelectedFileChanged += new EventHandler(this.fileSelectionBar1_SelectedFileChanged);
			this.LocalizeDialog();
            this.InitializeBGITabPage();
            this.SetDefaultLatLon(52.310248f, 10.537949f);
        }

        /// <summary>
        /// Takes a new snapshot each time the form becomes visible, not only the first time,
        /// because OK and Discard hide the form instead of closing it.
        /// </summary>
        private void BGImageDialog_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible == true)
            {
                this.BGImageDialog_Shown(sender, (EventArgs)e);
            }
        }

        /// <summary>
        /// Dialog captions come from the module's resources, while the file filter and the OK,
        /// Discard and Cancel buttons use the application's shared resources.
        /// </summary>
        private void LocalizeDialog() {
			this.Text = Modules.View.TargetDraw.Properties.Resources.title_BGImageDlg;
			this.tpImageSetup.Text = Modules.View.TargetDraw.Properties.Resources.tpImageSetup;
			this.fileSelectionBar1.Filter = SmartFrame.App.Properties.Resources.Image_File;
			this.chkRelativeBGImagePath.Text = Modules.View.TargetDraw.Properties.Resources.disp_RelativeImagePath;
			this.grpBGImageFile.Text = Modules.View.TargetDraw.Properties.Resources.disp_ImageFile;
			this.grpBGIPixelResolution.Text = Modules.View.TargetDraw.Properties.Resources.disp_PixelPerMeter;
			this.grpBGIPosition.Text = Modules.View.TargetDraw.Properties.Resources.disp_Position;
			this.grpBGIRotation.Text = Modules.View.TargetDraw.Properties.Resources.disp_RotationAngle;
			this.btnUseMarkers.Text = Modules.View.TargetDraw.Properties.Resources.btnUseMarkers;
            this.tpBGIFromWeb.Text = Modules.View.TargetDraw.Properties.Resources.tpBGIFromWeb;
            this.grpMapProvider.Text = Modules.View.TargetDraw.Properties.Resources.grpMapProvider;
            this.grpZoom.Text = Modules.View.TargetDraw.Properties.Resources.grpZoom;
            this.grpOnlineBGINavigation.Text = Modules.View.TargetDraw.Properties.Resources.grpOnlineBGINavigation;
            this.grpGoToCoords.Text = Modules.View.TargetDraw.Properties.Resources.grpGoToCoords;
            this.lblPlace.Text = Modules.View.TargetDraw.Properties.Resources.lblPlace;
            this.lblLat.Text = Modules.View.TargetDraw.Properties.Resources.lblLat;
            this.lblLong.Text = Modules.View.TargetDraw.Properties.Resources.lblLong;
            this.btnFindPlace.Text = Modules.View.TargetDraw.Properties.Resources.btnFindPlace;
            this.btnGo.Text = Modules.View.TargetDraw.Properties.Resources.btnGo;
            this.btnUseOnlineBGI.Text = Modules.View.TargetDraw.Properties.Resources.btnUseOnlineBGI;


            this.btnOK.Text = SmartFrame.App.Properties.Resources.btnOK;
			this.btnDiscard.Text = SmartFrame.App.Properties.Resources.Discard;
            this.btnCancelBGILoading.Text = SmartFrame.App.Properties.Resources.btnCancel;

		}

		/// <summary>
		/// Clones BGISettings so that btnDiscard_Click can restore the values the user saw on
		/// opening; BGISettings must be assigned before the form is shown, since Clone is called on
		/// it. The resolution box keeps its default range, so PixelPerMeter / UnitFactor must lie
		/// between 0 and 100 or setting Value throws.
		/// </summary>
		private void BGImageDialog_Shown(object sender, EventArgs e) {
			this.bgiSettingsDlgShown = BGISettings.Clone() as BackGroundImageSettings;
			this.fileSelectionBar1.SelectedFile = this.bgiSettingsDlgShown.ImageFile;
			// The handlers are taken off while the controls are loaded, so loading the snapshot
			// does not write back into BGISettings or multiply by UnitFactor.
			this.chkRelativeBGImagePath.CheckedChanged -= new System.EventHandler(this.chkRelativeBGImagePath_CheckedChanged);
			this.chkRelativeBGImagePath.Checked = this.bgiSettingsDlgShown.RelativeImagePath;
			this.chkRelativeBGImagePath.CheckedChanged += new System.EventHandler(this.chkRelativeBGImagePath_CheckedChanged);
			this.nudBGIPixelResolution.ValueChanged -= new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
			this.nudBGIPixelResolution.Value = (decimal)(this.bgiSettingsDlgShown.PixelPerMeter / this.UnitFactor);
			this.nudBGIPixelResolution.ValueChanged += new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
		}

		/// <summary>
		/// The live settings object: every handler writes to it immediately, so the caller sees
		/// changes before OK is pressed.
		/// </summary>
		public BackGroundImageSettings BGISettings { get; set; }

		/// <summary>
		/// Snapshot cloned on each show; only Discard reads it.
		/// </summary>
		private BackGroundImageSettings bgiSettingsDlgShown;
		private float unitFactor = 1;
		private float unitFactorBig;
		private string unitString;
		private string unitStringBig;
		private string unitStringText;
		/// <summary>
		/// Created anew by each Use Markers click and kept afterwards, so SetMarkerPos and
		/// GetMarkerPos can read its MarkerMode.
		/// </summary>
		private ResolutionByMarkersDlg resolutionByMarkersDlg;
        /// <summary>
        /// One converter shared by every latitude/longitude and UTM step in this class.
        /// </summary>
        private UTM2WGS84Transformation UTM2WGS84 = new UTM2WGS84Transformation();
		/// <summary>
		/// Restores image file, both positions, rotation and resolution from the snapshot, writing
		/// only the fields that differ. If an online image was active, onlineMode is cleared and
		/// NewBGILoadedFromWeb is raised again so listeners that read OnlineMode see false. The
		/// form is then hidden, and the next show takes a new snapshot.
		/// </summary>
		private void btnDiscard_Click(object sender, EventArgs e) {
			if (this.BGISettings.ImageFile != this.bgiSettingsDlgShown.ImageFile) {
				this.BGISettings.ImageFile = this.bgiSettingsDlgShown.ImageFile;
			}

			if (this.BGISettings.PositionX != this.bgiSettingsDlgShown.PositionX) {
				this.BGISettings.PositionX = this.bgiSettingsDlgShown.PositionX;
			}

			if (this.BGISettings.PositionY != this.bgiSettingsDlgShown.PositionY) {
				this.BGISettings.PositionY = this.bgiSettingsDlgShown.PositionY;
			}

			if (this.BGISettings.RotationAngle != this.bgiSettingsDlgShown.RotationAngle) {
				this.BGISettings.RotationAngle = this.bgiSettingsDlgShown.RotationAngle;
			}

			if (this.BGISettings.PixelPerMeter != this.bgiSettingsDlgShown.PixelPerMeter) {
				this.BGISettings.PixelPerMeter = this.bgiSettingsDlgShown.PixelPerMeter;
			}
            if (onlineMode)
            {
                onlineMode = false;
                NewBGILoadedFromWeb?.Invoke(sender, e);
            }
            this.Hide();
        }


        /// <summary>
        /// Changes are already in BGISettings, so OK only hides the form.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e) {
			this.Hide();
		}

		/// <summary>
		/// Choosing a file leaves online mode. The path is written to BGISettings and read back, so
		/// the bar shows the path as the settings return it.
		/// </summary>
		private void fileSelectionBar1_SelectedFileChanged(object sender, EventArgs e) {
            onlineMode = false;
            this.BGISettings.ImageFile = this.fileSelectionBar1.SelectedFile;
			this.fileSelectionBar1.SelectedFile = this.BGISettings.ImageFile;
		}


		/// <summary>
		/// The relative flag is stored first, and then the current path is written again, so
		/// BGISettings receives the path after the flag has changed; the bar then shows the value
		/// read back.
		/// </summary>
		private void chkRelativeBGImagePath_CheckedChanged(object sender, EventArgs e) {
			this.BGISettings.RelativeImagePath = this.chkRelativeBGImagePath.Checked;
			this.BGISettings.ImageFile = this.fileSelectionBar1.SelectedFile;
			this.fileSelectionBar1.SelectedFile = this.BGISettings.ImageFile;
		}

		/// <summary>
		/// All eight position buttons share this handler and are told apart by reference. The step
		/// is the selector value divided by UnitFactor. E moves PositionY down, W moves it up, N
		/// moves PositionX up and S moves it down, and a diagonal applies both. Example: NE with
		/// step 5 and factor 1 gives PositionX +5 and PositionY −5.
		/// </summary>
		private void arcBtnPos_Click(object sender, EventArgs e) {
			float diff = this.bgiPosChangeSelector.SelectedValue / this.UnitFactor;
			if (sender == this.arcBtnE || sender == this.arcBtnSE || sender == this.arcBtnNE) {
				this.BGISettings.PositionY -= diff;
			}

			if (sender == this.arcBtnN || sender == this.arcBtnNE || sender == this.arcBtnNW) {
				this.BGISettings.PositionX += diff;
			}

			if (sender == this.arcBtnW || sender == this.arcBtnSW || sender == this.arcBtnNW) {
				this.BGISettings.PositionY += diff;
			}

			if (sender == this.arcBtnS || sender == this.arcBtnSW || sender == this.arcBtnSE) {
				this.BGISettings.PositionX -= diff;
			}
		}

		/// <summary>
		/// Clockwise adds the selected step to RotationAngle and counterclockwise subtracts it;
		/// nothing here wraps the angle into a fixed range.
		/// </summary>
		private void arcBtnRot_Click(object sender, EventArgs e) {
			float angle = this.bgiRotChangeSelector.SelectedValue;
			if (sender == this.arcBtnRotClock) {
				this.BGISettings.RotationAngle += angle;
			} else if (sender == this.arcBtnRotCounterClock) {
				this.BGISettings.RotationAngle -= angle;
			}
		}

		/// <summary>
		/// Example: a box value of 2.5 with UnitFactor 4 stores 10 px/m. Code that sets the box
		/// itself detaches this handler first, so the value is not multiplied again.
		/// </summary>
		private void nudBGIPixelResolution_ValueChanged(object sender, EventArgs e) {
			// The box holds px per display unit, and multiplying by UnitFactor stores px per metre.
			this.BGISettings.PixelPerMeter = (float)(float)this.nudBGIPixelResolution.Value * this.UnitFactor;
		}

		/// <summary>
		/// Each click creates a new marker dialog that starts by choosing marker A. The button
		/// stays disabled until that dialog reports accept or discard, which keeps to one marker
		/// session at a time. The dialog is modeless with this form as owner, so the user can still
		/// click in the view.
		/// </summary>
		private void btnUseMarkers_Click(object sender, EventArgs e) {
			resolutionByMarkersDlg = new ResolutionByMarkersDlg();
			resolutionByMarkersDlg.MarkerMode = ResolutionByMarkersDlg.MarkerModes.ChooseMarkerA;
			resolutionByMarkersDlg.SettingsAccepted += new EventHandler(resolutionByMarkersDlg_SettingsAccepted);
			resolutionByMarkersDlg.SettingsDiscarded += new EventHandler(resolutionByMarkersDlg_SettingsDiscarded);
			resolutionByMarkersDlg.changeUnitLabel(unitString);
			btnUseMarkers.Enabled = false;
			resolutionByMarkersDlg.Show(this);
		}

		/// <summary>
		/// Ends the session without changing the resolution.
		/// </summary>
		private void resolutionByMarkersDlg_SettingsDiscarded(object sender, EventArgs e) {
			this.resolutionByMarkersDlg.MarkerMode = ResolutionByMarkersDlg.MarkerModes.Inactive;
			btnUseMarkers.Enabled = true;
		}

		/// <summary>
		/// The mode is set to Inactive before computing, so later view clicks are no longer taken
		/// as markers by SetMarkerPos.
		/// </summary>
		private void resolutionByMarkersDlg_SettingsAccepted(object sender, EventArgs e) {
			this.resolutionByMarkersDlg.MarkerMode = ResolutionByMarkersDlg.MarkerModes.Inactive;
			CalculatePixelPerMeter();
			btnUseMarkers.Enabled = true;
		}

		/// <summary>
		/// Scales the current PixelPerMeter by the ratio of the world distance between the markers
		/// to the distance the user typed, converted from display units with UnitFactor. Example:
		/// PixelPerMeter 2, markers 50 apart, typed 100 with UnitFactor 1 gives 2 × 50 / 100 = 1. A
		/// typed distance of 0 makes the float ratio infinite or NaN.
		/// </summary>
		private void CalculatePixelPerMeter() {
			float distance = (float)Math.Sqrt((markerAPosWorld.X - markerBPosWorld.X) * (markerAPosWorld.X - markerBPosWorld.X) + (markerAPosWorld.Y - markerBPosWorld.Y) * (markerAPosWorld.Y - markerBPosWorld.Y));
			this.BGISettings.PixelPerMeter *= distance / (this.resolutionByMarkersDlg.DistanceBetweenMarkers / this.UnitFactor);

			// The handler is taken off while the box is set, so the value is not multiplied by
			// UnitFactor again. The box shows the value in display units.
			this.nudBGIPixelResolution.ValueChanged -= new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
			this.nudBGIPixelResolution.Value = (decimal)(this.BGISettings.PixelPerMeter / this.UnitFactor);
			this.nudBGIPixelResolution.ValueChanged += new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
		}

		/// <summary>
		/// World and screen positions of the two picked markers, filled in order by SetMarkerPos.
		/// </summary>
		private Vector3 markerAPosWorld;
		private Vector3 markerBPosWorld;
		private System.Drawing.Point markerAPosScreen;
		private System.Drawing.Point markerBPosScreen;
		/// <summary>
		/// Called by the view for a click. Returns false when no marker dialog exists or the dialog
		/// is not choosing a marker, so the caller can handle the click itself. Otherwise it stores
		/// the point and advances from A to B, then from B to SetDistance. Z is zeroed so the
		/// marker distance is measured in the XY plane only.
		/// </summary>
		internal bool SetMarkerPos(Vector3 markerPosWorld, System.Drawing.Point markerPosScreen) {
			if (this.resolutionByMarkersDlg == null) {
				return false;
			}

			markerPosWorld.Z = 0;
			switch (this.resolutionByMarkersDlg.MarkerMode) {
				case ResolutionByMarkersDlg.MarkerModes.ChooseMarkerA:
					this.markerAPosWorld = markerPosWorld;
					this.markerAPosScreen = markerPosScreen;
					this.resolutionByMarkersDlg.MarkerMode = ResolutionByMarkersDlg.MarkerModes.ChooseMarkerB;
					return true;
				case ResolutionByMarkersDlg.MarkerModes.ChooseMarkerB:
					this.markerBPosWorld = markerPosWorld;
					this.markerBPosScreen = markerPosScreen;
					this.resolutionByMarkersDlg.MarkerMode = ResolutionByMarkersDlg.MarkerModes.SetDistance;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns copies of the stored marker positions scaled per axis, for example X 10 with
		/// xScaling 0.5 gives 5. It also returns the current marker mode, or Inactive if no marker
		/// dialog has been opened. The stored fields stay unscaled.
		/// </summary>
		internal ResolutionByMarkersDlg.MarkerModes GetMarkerPos(out Vector3 markerAPos, out Vector3 markerBPos, float xScaling, float yScaling) {
			markerAPos = this.markerAPosWorld;
			markerBPos = this.markerBPosWorld;
			markerAPos.X = markerAPos.X * xScaling;
			markerBPos.X = markerBPos.X * xScaling;
			markerAPos.Y = markerAPos.Y * yScaling;
			markerBPos.Y = markerBPos.Y * yScaling;
			if (this.resolutionByMarkersDlg != null) {
				return this.resolutionByMarkersDlg.MarkerMode;
			}
			return ResolutionByMarkersDlg.MarkerModes.Inactive;
		}


		/// <summary>
		/// Cancels the worker and sleeps in 30 ms steps for up to about a second while it reports
		/// busy, then disposes it either way and unhooks its handlers. Settings, providers, bitmap
		/// and view control are only dereferenced here, not disposed.
		/// </summary>
		protected override void Dispose(bool disposing) {
            if (disposing) {
                if (bgw != null) {
                    bgw.CancelAsync();
                    int timeout = 1000;
                    while (0 < timeout && bgw.IsBusy) {
                        System.Threading.Thread.Sleep(30);
                        timeout -= 30;
                    }
                    bgw.Dispose();
                    bgw.DoWork -= bg_DoWork;
                    bgw.ProgressChanged -= bg_ProgressChanged;
                    bgw.RunWorkerCompleted -= bg_RunWorkerCompleted;
                    bgw = null;
                } if (resolutionByMarkersDlg != null) {
                    resolutionByMarkersDlg.Dispose();
                    resolutionByMarkersDlg = null;
                }
                BGISettings = null;
                Provider = null;
                lastProvider = null;
                loadedBitmap = null;
                mdxControl = null;

                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BGImageDialog));
			this.grpBGImageFile = new System.Windows.Forms.GroupBox();
			this.chkRelativeBGImagePath = new System.Windows.Forms.CheckBox();
			this.fileSelectionBar1 = new SmartFrame.App.Controls.Selectors.FileSelectionBar();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpImageSetup = new System.Windows.Forms.TabPage();
			this.grpBGIRotation = new System.Windows.Forms.GroupBox();
			this.bgiRotChangeSelector = new SmartFrame.App.Controls.Selectors.StepWidthSelector();
			this.arcBtnRotCounterClock = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnRotClock = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.grpBGIPosition = new System.Windows.Forms.GroupBox();
			this.bgiPosChangeSelector = new SmartFrame.App.Controls.Selectors.StepWidthSelector();
			this.arcBtnE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnSE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnS = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnSW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnNW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnN = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnNE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.grpBGIPixelResolution = new System.Windows.Forms.GroupBox();
			this.btnUseMarkers = new System.Windows.Forms.Button();
			this.lblBGIResolutionUnti = new System.Windows.Forms.Label();
			this.nudBGIPixelResolution = new System.Windows.Forms.NumericUpDown();
			this.tpBGIFromWeb = new System.Windows.Forms.TabPage();
			this.btnCancelBGILoading = new System.Windows.Forms.Button();
			this.btnUseOnlineBGI = new System.Windows.Forms.Button();
			this.grpMapProvider = new System.Windows.Forms.GroupBox();
			this.cmbProvider = new System.Windows.Forms.ComboBox();
			this.grpOnlineBGINavigation = new System.Windows.Forms.GroupBox();
			this.onlineBGIPosChangeSelector = new SmartFrame.App.Controls.Selectors.StepWidthSelector();
			this.arcBtnOnlineBgiE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiSE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiS = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiSW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiNW = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiN = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.arcBtnOnlineBgiNE = new SmartFrame.App.Controls.Selectors.ArcButton();
			this.grpZoom = new System.Windows.Forms.GroupBox();
			this.nudZoom = new System.Windows.Forms.NumericUpDown();
			this.grpGoToCoords = new System.Windows.Forms.GroupBox();
			this.btnFindPlace = new System.Windows.Forms.Button();
			this.txtPlace = new System.Windows.Forms.TextBox();
			this.lblPlace = new System.Windows.Forms.Label();
			this.txtLat = new System.Windows.Forms.TextBox();
			this.txtLon = new System.Windows.Forms.TextBox();
			this.lblLong = new System.Windows.Forms.Label();
			this.lblLat = new System.Windows.Forms.Label();
			this.btnGo = new System.Windows.Forms.Button();
			this.progressBar1 = new SmartFrame.App.Controls.SFProgressBar();
			this.btnDiscard = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.grpBGImageFile.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tpImageSetup.SuspendLayout();
			this.grpBGIRotation.SuspendLayout();
			this.grpBGIPosition.SuspendLayout();
			this.grpBGIPixelResolution.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudBGIPixelResolution)).BeginInit();
			this.tpBGIFromWeb.SuspendLayout();
			this.grpMapProvider.SuspendLayout();
			this.grpOnlineBGINavigation.SuspendLayout();
			this.grpZoom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudZoom)).BeginInit();
			this.grpGoToCoords.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpBGImageFile
			// 
			this.grpBGImageFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grpBGImageFile.Controls.Add(this.chkRelativeBGImagePath);
			this.grpBGImageFile.Controls.Add(this.fileSelectionBar1);
			this.grpBGImageFile.Location = new System.Drawing.Point(3, 6);
			this.grpBGImageFile.Name = "grpBGImageFile";
			this.grpBGImageFile.Size = new System.Drawing.Size(387, 72);
			this.grpBGImageFile.TabIndex = 0;
			this.grpBGImageFile.TabStop = false;
			this.grpBGImageFile.Text = "Image File";
			// 
			// chkRelativeBGImagePath
			// 
			this.chkRelativeBGImagePath.AutoSize = true;
			this.chkRelativeBGImagePath.Location = new System.Drawing.Point(6, 49);
			this.chkRelativeBGImagePath.Name = "chkRelativeBGImagePath";
			this.chkRelativeBGImagePath.Size = new System.Drawing.Size(115, 17);
			this.chkRelativeBGImagePath.TabIndex = 1;
			this.chkRelativeBGImagePath.Text = "relative image path";
			this.chkRelativeBGImagePath.UseVisualStyleBackColor = true;
			this.chkRelativeBGImagePath.CheckedChanged += new System.EventHandler(this.chkRelativeBGImagePath_CheckedChanged);
			// 
			// fileSelectionBar1
			// 
			this.fileSelectionBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.fileSelectionBar1.Filter = null;
			this.fileSelectionBar1.Location = new System.Drawing.Point(5, 19);
			this.fileSelectionBar1.Name = "fileSelectionBar1";
			this.fileSelectionBar1.Size = new System.Drawing.Size(374, 31);
			this.fileSelectionBar1.TabIndex = 0;
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpImageSetup);
			this.tabControl1.Controls.Add(this.tpBGIFromWeb);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(404, 231);
			this.tabControl1.TabIndex = 1;
			// 
			// tpImageSetup
			// 
			this.tpImageSetup.Controls.Add(this.grpBGIRotation);
			this.tpImageSetup.Controls.Add(this.grpBGIPosition);
			this.tpImageSetup.Controls.Add(this.grpBGIPixelResolution);
			this.tpImageSetup.Controls.Add(this.grpBGImageFile);
			this.tpImageSetup.Location = new System.Drawing.Point(4, 22);
			this.tpImageSetup.Name = "tpImageSetup";
			this.tpImageSetup.Padding = new System.Windows.Forms.Padding(3);
			this.tpImageSetup.Size = new System.Drawing.Size(396, 205);
			this.tpImageSetup.TabIndex = 0;
			this.tpImageSetup.Text = "Image Setup";
			this.tpImageSetup.UseVisualStyleBackColor = true;
			// 
			// grpBGIRotation
			// 
			this.grpBGIRotation.Controls.Add(this.bgiRotChangeSelector);
			this.grpBGIRotation.Controls.Add(this.arcBtnRotCounterClock);
			this.grpBGIRotation.Controls.Add(this.arcBtnRotClock);
			this.grpBGIRotation.Location = new System.Drawing.Point(121, 84);
			this.grpBGIRotation.Name = "grpBGIRotation";
			this.grpBGIRotation.Size = new System.Drawing.Size(111, 120);
			this.grpBGIRotation.TabIndex = 3;
			this.grpBGIRotation.TabStop = false;
			this.grpBGIRotation.Text = "Rotation";
			// 
			// bgiRotChangeSelector
			// 
			this.bgiRotChangeSelector.HoverColor = System.Drawing.Color.Orange;
			this.bgiRotChangeSelector.LabelAlignment = SmartFrame.App.Controls.Selectors.StepWidthSelector.LabelHeightAligments.Center;
			this.bgiRotChangeSelector.Location = new System.Drawing.Point(35, 42);
			this.bgiRotChangeSelector.Name = "bgiRotChangeSelector";
			this.bgiRotChangeSelector.SelectedColor = System.Drawing.Color.OrangeRed;
			this.bgiRotChangeSelector.SelectedValueIndex = 2;
			this.bgiRotChangeSelector.Size = new System.Drawing.Size(41, 34);
			this.bgiRotChangeSelector.TabIndex = 9;
			this.bgiRotChangeSelector.Unit = "°";
			this.bgiRotChangeSelector.UnSelectedColor = System.Drawing.Color.YellowGreen;
			this.bgiRotChangeSelector.Values = ((System.Collections.Generic.List<float>)(resources.GetObject("bgiRotChangeSelector.Values")));
			// 
			// arcBtnRotCounterClock
			// 
			this.arcBtnRotCounterClock.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnRotCounterClock.CircleDiameter = 100F;
			this.arcBtnRotCounterClock.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnRotCounterClock.GapAngle = 4F;
			this.arcBtnRotCounterClock.InnerRingWidth = 16F;
			this.arcBtnRotCounterClock.Location = new System.Drawing.Point(5, 13);
			this.arcBtnRotCounterClock.Name = "arcBtnRotCounterClock";
			this.arcBtnRotCounterClock.OuterRingWidth = 20F;
			this.arcBtnRotCounterClock.Size = new System.Drawing.Size(104, 104);
			this.arcBtnRotCounterClock.StartAngle = -90F;
			this.arcBtnRotCounterClock.SweepAngle = 180F;
			this.arcBtnRotCounterClock.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.pointLeft;
			this.arcBtnRotCounterClock.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnRotCounterClock.SymbolHeight = 8F;
			this.arcBtnRotCounterClock.SymbolWidth = 9F;
			this.arcBtnRotCounterClock.TabIndex = 9;
			this.arcBtnRotCounterClock.Click += new System.EventHandler(this.arcBtnRot_Click);
			// 
			// arcBtnRotClock
			// 
			this.arcBtnRotClock.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnRotClock.CircleDiameter = 100F;
			this.arcBtnRotClock.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnRotClock.GapAngle = 4F;
			this.arcBtnRotClock.InnerRingWidth = 16F;
			this.arcBtnRotClock.Location = new System.Drawing.Point(5, 13);
			this.arcBtnRotClock.Name = "arcBtnRotClock";
			this.arcBtnRotClock.OuterRingWidth = 20F;
			this.arcBtnRotClock.Size = new System.Drawing.Size(104, 104);
			this.arcBtnRotClock.StartAngle = 90F;
			this.arcBtnRotClock.SweepAngle = 180F;
			this.arcBtnRotClock.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.pointRight;
			this.arcBtnRotClock.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnRotClock.SymbolHeight = 8F;
			this.arcBtnRotClock.SymbolWidth = 9F;
			this.arcBtnRotClock.TabIndex = 8;
			this.arcBtnRotClock.Click += new System.EventHandler(this.arcBtnRot_Click);
			// 
			// grpBGIPosition
			// 
			this.grpBGIPosition.Controls.Add(this.bgiPosChangeSelector);
			this.grpBGIPosition.Controls.Add(this.arcBtnE);
			this.grpBGIPosition.Controls.Add(this.arcBtnSE);
			this.grpBGIPosition.Controls.Add(this.arcBtnS);
			this.grpBGIPosition.Controls.Add(this.arcBtnSW);
			this.grpBGIPosition.Controls.Add(this.arcBtnW);
			this.grpBGIPosition.Controls.Add(this.arcBtnNW);
			this.grpBGIPosition.Controls.Add(this.arcBtnN);
			this.grpBGIPosition.Controls.Add(this.arcBtnNE);
			this.grpBGIPosition.Location = new System.Drawing.Point(4, 84);
			this.grpBGIPosition.Name = "grpBGIPosition";
			this.grpBGIPosition.Size = new System.Drawing.Size(111, 120);
			this.grpBGIPosition.TabIndex = 2;
			this.grpBGIPosition.TabStop = false;
			this.grpBGIPosition.Text = "Position";
			// 
			// bgiPosChangeSelector
			// 
			this.bgiPosChangeSelector.HoverColor = System.Drawing.Color.Orange;
			this.bgiPosChangeSelector.LabelAlignment = SmartFrame.App.Controls.Selectors.StepWidthSelector.LabelHeightAligments.Center;
			this.bgiPosChangeSelector.Location = new System.Drawing.Point(35, 42);
			this.bgiPosChangeSelector.Name = "bgiPosChangeSelector";
			this.bgiPosChangeSelector.SelectedColor = System.Drawing.Color.OrangeRed;
			this.bgiPosChangeSelector.SelectedValueIndex = 2;
			this.bgiPosChangeSelector.Size = new System.Drawing.Size(41, 34);
			this.bgiPosChangeSelector.TabIndex = 8;
			this.bgiPosChangeSelector.Unit = "m";
			this.bgiPosChangeSelector.UnSelectedColor = System.Drawing.Color.YellowGreen;
			this.bgiPosChangeSelector.Values = ((System.Collections.Generic.List<float>)(resources.GetObject("bgiPosChangeSelector.Values")));
			// 
			// arcBtnE
			// 
			this.arcBtnE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnE.CircleDiameter = 100F;
			this.arcBtnE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnE.GapAngle = 3F;
			this.arcBtnE.InnerRingWidth = 16F;
			this.arcBtnE.Location = new System.Drawing.Point(5, 13);
			this.arcBtnE.Name = "arcBtnE";
			this.arcBtnE.OuterRingWidth = 20F;
			this.arcBtnE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnE.StartAngle = -30F;
			this.arcBtnE.SweepAngle = 60F;
			this.arcBtnE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnE.SymbolHeight = 8F;
			this.arcBtnE.SymbolWidth = 10F;
			this.arcBtnE.TabIndex = 7;
			this.arcBtnE.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnSE
			// 
			this.arcBtnSE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnSE.CircleDiameter = 100F;
			this.arcBtnSE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnSE.GapAngle = 3F;
			this.arcBtnSE.InnerRingWidth = 16F;
			this.arcBtnSE.Location = new System.Drawing.Point(5, 13);
			this.arcBtnSE.Name = "arcBtnSE";
			this.arcBtnSE.OuterRingWidth = 20F;
			this.arcBtnSE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnSE.StartAngle = 30F;
			this.arcBtnSE.SweepAngle = 30F;
			this.arcBtnSE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnSE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnSE.SymbolHeight = 8F;
			this.arcBtnSE.SymbolWidth = 10F;
			this.arcBtnSE.TabIndex = 6;
			this.arcBtnSE.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnS
			// 
			this.arcBtnS.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnS.CircleDiameter = 100F;
			this.arcBtnS.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnS.GapAngle = 3F;
			this.arcBtnS.InnerRingWidth = 16F;
			this.arcBtnS.Location = new System.Drawing.Point(5, 13);
			this.arcBtnS.Name = "arcBtnS";
			this.arcBtnS.OuterRingWidth = 20F;
			this.arcBtnS.Size = new System.Drawing.Size(104, 104);
			this.arcBtnS.StartAngle = 60F;
			this.arcBtnS.SweepAngle = 60F;
			this.arcBtnS.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnS.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnS.SymbolHeight = 8F;
			this.arcBtnS.SymbolWidth = 10F;
			this.arcBtnS.TabIndex = 5;
			this.arcBtnS.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnSW
			// 
			this.arcBtnSW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnSW.CircleDiameter = 100F;
			this.arcBtnSW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnSW.GapAngle = 3F;
			this.arcBtnSW.InnerRingWidth = 16F;
			this.arcBtnSW.Location = new System.Drawing.Point(5, 13);
			this.arcBtnSW.Name = "arcBtnSW";
			this.arcBtnSW.OuterRingWidth = 20F;
			this.arcBtnSW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnSW.StartAngle = 120F;
			this.arcBtnSW.SweepAngle = 30F;
			this.arcBtnSW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnSW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnSW.SymbolHeight = 8F;
			this.arcBtnSW.SymbolWidth = 10F;
			this.arcBtnSW.TabIndex = 4;
			this.arcBtnSW.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnW
			// 
			this.arcBtnW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnW.CircleDiameter = 100F;
			this.arcBtnW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnW.GapAngle = 3F;
			this.arcBtnW.InnerRingWidth = 16F;
			this.arcBtnW.Location = new System.Drawing.Point(5, 13);
			this.arcBtnW.Name = "arcBtnW";
			this.arcBtnW.OuterRingWidth = 20F;
			this.arcBtnW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnW.StartAngle = 150F;
			this.arcBtnW.SweepAngle = 60F;
			this.arcBtnW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnW.SymbolHeight = 8F;
			this.arcBtnW.SymbolWidth = 10F;
			this.arcBtnW.TabIndex = 3;
			this.arcBtnW.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnNW
			// 
			this.arcBtnNW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnNW.CircleDiameter = 100F;
			this.arcBtnNW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnNW.GapAngle = 3F;
			this.arcBtnNW.InnerRingWidth = 16F;
			this.arcBtnNW.Location = new System.Drawing.Point(5, 13);
			this.arcBtnNW.Name = "arcBtnNW";
			this.arcBtnNW.OuterRingWidth = 20F;
			this.arcBtnNW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnNW.StartAngle = 210F;
			this.arcBtnNW.SweepAngle = 30F;
			this.arcBtnNW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnNW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnNW.SymbolHeight = 8F;
			this.arcBtnNW.SymbolWidth = 10F;
			this.arcBtnNW.TabIndex = 2;
			this.arcBtnNW.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnN
			// 
			this.arcBtnN.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnN.CircleDiameter = 100F;
			this.arcBtnN.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnN.GapAngle = 3F;
			this.arcBtnN.InnerRingWidth = 16F;
			this.arcBtnN.Location = new System.Drawing.Point(5, 13);
			this.arcBtnN.Name = "arcBtnN";
			this.arcBtnN.OuterRingWidth = 20F;
			this.arcBtnN.Size = new System.Drawing.Size(104, 104);
			this.arcBtnN.StartAngle = 240F;
			this.arcBtnN.SweepAngle = 60F;
			this.arcBtnN.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnN.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnN.SymbolHeight = 8F;
			this.arcBtnN.SymbolWidth = 10F;
			this.arcBtnN.TabIndex = 1;
			this.arcBtnN.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// arcBtnNE
			// 
			this.arcBtnNE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnNE.CircleDiameter = 100F;
			this.arcBtnNE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnNE.GapAngle = 3F;
			this.arcBtnNE.InnerRingWidth = 16F;
			this.arcBtnNE.Location = new System.Drawing.Point(5, 13);
			this.arcBtnNE.Name = "arcBtnNE";
			this.arcBtnNE.OuterRingWidth = 20F;
			this.arcBtnNE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnNE.StartAngle = 300F;
			this.arcBtnNE.SweepAngle = 30F;
			this.arcBtnNE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnNE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnNE.SymbolHeight = 8F;
			this.arcBtnNE.SymbolWidth = 10F;
			this.arcBtnNE.TabIndex = 0;
			this.arcBtnNE.Click += new System.EventHandler(this.arcBtnPos_Click);
			// 
			// grpBGIPixelResolution
			// 
			this.grpBGIPixelResolution.Controls.Add(this.btnUseMarkers);
			this.grpBGIPixelResolution.Controls.Add(this.lblBGIResolutionUnti);
			this.grpBGIPixelResolution.Controls.Add(this.nudBGIPixelResolution);
			this.grpBGIPixelResolution.Location = new System.Drawing.Point(238, 84);
			this.grpBGIPixelResolution.Name = "grpBGIPixelResolution";
			this.grpBGIPixelResolution.Size = new System.Drawing.Size(111, 120);
			this.grpBGIPixelResolution.TabIndex = 1;
			this.grpBGIPixelResolution.TabStop = false;
			this.grpBGIPixelResolution.Text = "Pixel Resolution";
			// 
			// btnUseMarkers
			// 
			this.btnUseMarkers.Location = new System.Drawing.Point(8, 47);
			this.btnUseMarkers.Name = "btnUseMarkers";
			this.btnUseMarkers.Size = new System.Drawing.Size(97, 23);
			this.btnUseMarkers.TabIndex = 2;
			this.btnUseMarkers.Text = "Use Markers...";
			this.btnUseMarkers.UseVisualStyleBackColor = true;
			this.btnUseMarkers.Click += new System.EventHandler(this.btnUseMarkers_Click);
			// 
			// lblBGIResolutionUnti
			// 
			this.lblBGIResolutionUnti.AutoSize = true;
			this.lblBGIResolutionUnti.Location = new System.Drawing.Point(68, 22);
			this.lblBGIResolutionUnti.Name = "lblBGIResolutionUnti";
			this.lblBGIResolutionUnti.Size = new System.Drawing.Size(37, 13);
			this.lblBGIResolutionUnti.TabIndex = 1;
			this.lblBGIResolutionUnti.Text = "[px/m]";
			// 
			// nudBGIPixelResolution
			// 
			this.nudBGIPixelResolution.DecimalPlaces = 2;
			this.nudBGIPixelResolution.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.nudBGIPixelResolution.Location = new System.Drawing.Point(7, 20);
			this.nudBGIPixelResolution.Name = "nudBGIPixelResolution";
			this.nudBGIPixelResolution.Size = new System.Drawing.Size(55, 20);
			this.nudBGIPixelResolution.TabIndex = 0;
			this.nudBGIPixelResolution.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudBGIPixelResolution.ValueChanged += new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
			// 
			// tpBGIFromWeb
			// 
			this.tpBGIFromWeb.Controls.Add(this.btnCancelBGILoading);
			this.tpBGIFromWeb.Controls.Add(this.btnUseOnlineBGI);
			this.tpBGIFromWeb.Controls.Add(this.grpMapProvider);
			this.tpBGIFromWeb.Controls.Add(this.grpOnlineBGINavigation);
			this.tpBGIFromWeb.Controls.Add(this.grpZoom);
			this.tpBGIFromWeb.Controls.Add(this.grpGoToCoords);
			this.tpBGIFromWeb.Controls.Add(this.progressBar1);
			this.tpBGIFromWeb.Location = new System.Drawing.Point(4, 22);
			this.tpBGIFromWeb.Name = "tpBGIFromWeb";
			this.tpBGIFromWeb.Padding = new System.Windows.Forms.Padding(3);
			this.tpBGIFromWeb.Size = new System.Drawing.Size(396, 205);
			this.tpBGIFromWeb.TabIndex = 1;
			this.tpBGIFromWeb.Text = "Get Image From WWW";
			this.tpBGIFromWeb.UseVisualStyleBackColor = true;
			// 
			// btnCancelBGILoading
			// 
			this.btnCancelBGILoading.Enabled = false;
			this.btnCancelBGILoading.Location = new System.Drawing.Point(276, 146);
			this.btnCancelBGILoading.Name = "btnCancelBGILoading";
			this.btnCancelBGILoading.Size = new System.Drawing.Size(74, 23);
			this.btnCancelBGILoading.TabIndex = 20;
			this.btnCancelBGILoading.Text = "Cancel";
			this.btnCancelBGILoading.UseVisualStyleBackColor = true;
			this.btnCancelBGILoading.Click += new System.EventHandler(this.btnCancelBGILoading_Click);
			// 
			// btnUseOnlineBGI
			// 
			this.btnUseOnlineBGI.Location = new System.Drawing.Point(6, 175);
			this.btnUseOnlineBGI.Name = "btnUseOnlineBGI";
			this.btnUseOnlineBGI.Size = new System.Drawing.Size(264, 23);
			this.btnUseOnlineBGI.TabIndex = 19;
			this.btnUseOnlineBGI.Text = "Use loaded bitmap as background image...";
			this.btnUseOnlineBGI.UseVisualStyleBackColor = true;
			this.btnUseOnlineBGI.Click += new System.EventHandler(this.btnUseOnlineBGI_Click);
			// 
			// grpMapProvider
			// 
			this.grpMapProvider.Controls.Add(this.cmbProvider);
			this.grpMapProvider.Location = new System.Drawing.Point(6, 6);
			this.grpMapProvider.Name = "grpMapProvider";
			this.grpMapProvider.Size = new System.Drawing.Size(171, 52);
			this.grpMapProvider.TabIndex = 18;
			this.grpMapProvider.TabStop = false;
			this.grpMapProvider.Text = "Map Provider";
			// 
			// cmbProvider
			// 
			this.cmbProvider.FormattingEnabled = true;
			this.cmbProvider.Location = new System.Drawing.Point(11, 19);
			this.cmbProvider.Name = "cmbProvider";
			this.cmbProvider.Size = new System.Drawing.Size(154, 21);
			this.cmbProvider.TabIndex = 15;
			this.cmbProvider.SelectedIndexChanged += new System.EventHandler(this.cmbProvider_SelectedIndexChanged);
			// 
			// grpOnlineBGINavigation
			// 
			this.grpOnlineBGINavigation.Controls.Add(this.onlineBGIPosChangeSelector);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiE);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiSE);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiS);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiSW);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiW);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiNW);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiN);
			this.grpOnlineBGINavigation.Controls.Add(this.arcBtnOnlineBgiNE);
			this.grpOnlineBGINavigation.Location = new System.Drawing.Point(276, 6);
			this.grpOnlineBGINavigation.Name = "grpOnlineBGINavigation";
			this.grpOnlineBGINavigation.Size = new System.Drawing.Size(119, 134);
			this.grpOnlineBGINavigation.TabIndex = 17;
			this.grpOnlineBGINavigation.TabStop = false;
			this.grpOnlineBGINavigation.Text = "Change coordinates";
			// 
			// onlineBGIPosChangeSelector
			// 
			this.onlineBGIPosChangeSelector.HoverColor = System.Drawing.Color.Orange;
			this.onlineBGIPosChangeSelector.LabelAlignment = SmartFrame.App.Controls.Selectors.StepWidthSelector.LabelHeightAligments.Center;
			this.onlineBGIPosChangeSelector.Location = new System.Drawing.Point(36, 50);
			this.onlineBGIPosChangeSelector.Name = "onlineBGIPosChangeSelector";
			this.onlineBGIPosChangeSelector.SelectedColor = System.Drawing.Color.OrangeRed;
			this.onlineBGIPosChangeSelector.SelectedValueIndex = 2;
			this.onlineBGIPosChangeSelector.Size = new System.Drawing.Size(41, 34);
			this.onlineBGIPosChangeSelector.TabIndex = 8;
			this.onlineBGIPosChangeSelector.Unit = "km";
			this.onlineBGIPosChangeSelector.UnSelectedColor = System.Drawing.Color.YellowGreen;
			this.onlineBGIPosChangeSelector.Values = ((System.Collections.Generic.List<float>)(resources.GetObject("onlineBGIPosChangeSelector.Values")));
			// 
			// arcBtnOnlineBgiE
			// 
			this.arcBtnOnlineBgiE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiE.CircleDiameter = 100F;
			this.arcBtnOnlineBgiE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiE.GapAngle = 3F;
			this.arcBtnOnlineBgiE.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiE.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiE.Name = "arcBtnOnlineBgiE";
			this.arcBtnOnlineBgiE.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiE.StartAngle = -30F;
			this.arcBtnOnlineBgiE.SweepAngle = 60F;
			this.arcBtnOnlineBgiE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiE.SymbolHeight = 8F;
			this.arcBtnOnlineBgiE.SymbolWidth = 10F;
			this.arcBtnOnlineBgiE.TabIndex = 7;
			this.arcBtnOnlineBgiE.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiSE
			// 
			this.arcBtnOnlineBgiSE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiSE.CircleDiameter = 100F;
			this.arcBtnOnlineBgiSE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiSE.GapAngle = 3F;
			this.arcBtnOnlineBgiSE.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiSE.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiSE.Name = "arcBtnOnlineBgiSE";
			this.arcBtnOnlineBgiSE.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiSE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiSE.StartAngle = 30F;
			this.arcBtnOnlineBgiSE.SweepAngle = 30F;
			this.arcBtnOnlineBgiSE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiSE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiSE.SymbolHeight = 8F;
			this.arcBtnOnlineBgiSE.SymbolWidth = 10F;
			this.arcBtnOnlineBgiSE.TabIndex = 6;
			this.arcBtnOnlineBgiSE.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiS
			// 
			this.arcBtnOnlineBgiS.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiS.CircleDiameter = 100F;
			this.arcBtnOnlineBgiS.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiS.GapAngle = 3F;
			this.arcBtnOnlineBgiS.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiS.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiS.Name = "arcBtnOnlineBgiS";
			this.arcBtnOnlineBgiS.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiS.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiS.StartAngle = 60F;
			this.arcBtnOnlineBgiS.SweepAngle = 60F;
			this.arcBtnOnlineBgiS.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiS.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiS.SymbolHeight = 8F;
			this.arcBtnOnlineBgiS.SymbolWidth = 10F;
			this.arcBtnOnlineBgiS.TabIndex = 5;
			this.arcBtnOnlineBgiS.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiSW
			// 
			this.arcBtnOnlineBgiSW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiSW.CircleDiameter = 100F;
			this.arcBtnOnlineBgiSW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiSW.GapAngle = 3F;
			this.arcBtnOnlineBgiSW.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiSW.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiSW.Name = "arcBtnOnlineBgiSW";
			this.arcBtnOnlineBgiSW.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiSW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiSW.StartAngle = 120F;
			this.arcBtnOnlineBgiSW.SweepAngle = 30F;
			this.arcBtnOnlineBgiSW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiSW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiSW.SymbolHeight = 8F;
			this.arcBtnOnlineBgiSW.SymbolWidth = 10F;
			this.arcBtnOnlineBgiSW.TabIndex = 4;
			this.arcBtnOnlineBgiSW.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiW
			// 
			this.arcBtnOnlineBgiW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiW.CircleDiameter = 100F;
			this.arcBtnOnlineBgiW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiW.GapAngle = 3F;
			this.arcBtnOnlineBgiW.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiW.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiW.Name = "arcBtnOnlineBgiW";
			this.arcBtnOnlineBgiW.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiW.StartAngle = 150F;
			this.arcBtnOnlineBgiW.SweepAngle = 60F;
			this.arcBtnOnlineBgiW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiW.SymbolHeight = 8F;
			this.arcBtnOnlineBgiW.SymbolWidth = 10F;
			this.arcBtnOnlineBgiW.TabIndex = 3;
			this.arcBtnOnlineBgiW.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiNW
			// 
			this.arcBtnOnlineBgiNW.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiNW.CircleDiameter = 100F;
			this.arcBtnOnlineBgiNW.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiNW.GapAngle = 3F;
			this.arcBtnOnlineBgiNW.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiNW.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiNW.Name = "arcBtnOnlineBgiNW";
			this.arcBtnOnlineBgiNW.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiNW.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiNW.StartAngle = 210F;
			this.arcBtnOnlineBgiNW.SweepAngle = 30F;
			this.arcBtnOnlineBgiNW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiNW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiNW.SymbolHeight = 8F;
			this.arcBtnOnlineBgiNW.SymbolWidth = 10F;
			this.arcBtnOnlineBgiNW.TabIndex = 2;
			this.arcBtnOnlineBgiNW.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiN
			// 
			this.arcBtnOnlineBgiN.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiN.CircleDiameter = 100F;
			this.arcBtnOnlineBgiN.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiN.GapAngle = 3F;
			this.arcBtnOnlineBgiN.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiN.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiN.Name = "arcBtnOnlineBgiN";
			this.arcBtnOnlineBgiN.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiN.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiN.StartAngle = 240F;
			this.arcBtnOnlineBgiN.SweepAngle = 60F;
			this.arcBtnOnlineBgiN.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiN.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiN.SymbolHeight = 8F;
			this.arcBtnOnlineBgiN.SymbolWidth = 10F;
			this.arcBtnOnlineBgiN.TabIndex = 1;
			this.arcBtnOnlineBgiN.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// arcBtnOnlineBgiNE
			// 
			this.arcBtnOnlineBgiNE.BackColor = System.Drawing.Color.Transparent;
			this.arcBtnOnlineBgiNE.CircleDiameter = 100F;
			this.arcBtnOnlineBgiNE.ForeColor = System.Drawing.Color.YellowGreen;
			this.arcBtnOnlineBgiNE.GapAngle = 3F;
			this.arcBtnOnlineBgiNE.InnerRingWidth = 16F;
			this.arcBtnOnlineBgiNE.Location = new System.Drawing.Point(6, 21);
			this.arcBtnOnlineBgiNE.Name = "arcBtnOnlineBgiNE";
			this.arcBtnOnlineBgiNE.OuterRingWidth = 20F;
			this.arcBtnOnlineBgiNE.Size = new System.Drawing.Size(104, 104);
			this.arcBtnOnlineBgiNE.StartAngle = 300F;
			this.arcBtnOnlineBgiNE.SweepAngle = 30F;
			this.arcBtnOnlineBgiNE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
			this.arcBtnOnlineBgiNE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
			this.arcBtnOnlineBgiNE.SymbolHeight = 8F;
			this.arcBtnOnlineBgiNE.SymbolWidth = 10F;
			this.arcBtnOnlineBgiNE.TabIndex = 0;
			this.arcBtnOnlineBgiNE.Click += new System.EventHandler(this.btnChangeOnlineBGIPosition_Clicked);
			// 
			// grpZoom
			// 
			this.grpZoom.Controls.Add(this.nudZoom);
			this.grpZoom.Location = new System.Drawing.Point(183, 6);
			this.grpZoom.Name = "grpZoom";
			this.grpZoom.Size = new System.Drawing.Size(87, 52);
			this.grpZoom.TabIndex = 16;
			this.grpZoom.TabStop = false;
			this.grpZoom.Text = "Zoom";
			// 
			// nudZoom
			// 
			this.nudZoom.Location = new System.Drawing.Point(6, 19);
			this.nudZoom.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.nudZoom.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudZoom.Name = "nudZoom";
			this.nudZoom.Size = new System.Drawing.Size(69, 20);
			this.nudZoom.TabIndex = 3;
			this.nudZoom.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudZoom.Value = new decimal(new int[] {
            18,
            0,
            0,
            0});
			this.nudZoom.ValueChanged += new System.EventHandler(this.nudZoom_ValueChanged);
			// 
			// grpGoToCoords
			// 
			this.grpGoToCoords.Controls.Add(this.btnFindPlace);
			this.grpGoToCoords.Controls.Add(this.txtPlace);
			this.grpGoToCoords.Controls.Add(this.lblPlace);
			this.grpGoToCoords.Controls.Add(this.txtLat);
			this.grpGoToCoords.Controls.Add(this.txtLon);
			this.grpGoToCoords.Controls.Add(this.lblLong);
			this.grpGoToCoords.Controls.Add(this.lblLat);
			this.grpGoToCoords.Controls.Add(this.btnGo);
			this.grpGoToCoords.Location = new System.Drawing.Point(6, 64);
			this.grpGoToCoords.Name = "grpGoToCoords";
			this.grpGoToCoords.Size = new System.Drawing.Size(264, 76);
			this.grpGoToCoords.TabIndex = 14;
			this.grpGoToCoords.TabStop = false;
			this.grpGoToCoords.Text = "Go to place/coordinate";
			// 
			// btnFindPlace
			// 
			this.btnFindPlace.Location = new System.Drawing.Point(209, 19);
			this.btnFindPlace.Name = "btnFindPlace";
			this.btnFindPlace.Size = new System.Drawing.Size(43, 23);
			this.btnFindPlace.TabIndex = 1;
			this.btnFindPlace.Text = "Find";
			this.btnFindPlace.UseVisualStyleBackColor = true;
			this.btnFindPlace.Click += new System.EventHandler(this.btnFindPlace_Click);
			// 
			// txtPlace
			// 
			this.txtPlace.Location = new System.Drawing.Point(49, 20);
			this.txtPlace.Name = "txtPlace";
			this.txtPlace.Size = new System.Drawing.Size(154, 20);
			this.txtPlace.TabIndex = 6;
			// 
			// lblPlace
			// 
			this.lblPlace.AutoSize = true;
			this.lblPlace.Location = new System.Drawing.Point(6, 23);
			this.lblPlace.Name = "lblPlace";
			this.lblPlace.Size = new System.Drawing.Size(37, 13);
			this.lblPlace.TabIndex = 5;
			this.lblPlace.Text = "Place:";
			// 
			// txtLat
			// 
			this.txtLat.Location = new System.Drawing.Point(49, 47);
			this.txtLat.Name = "txtLat";
			this.txtLat.Size = new System.Drawing.Size(56, 20);
			this.txtLat.TabIndex = 6;
			this.txtLat.Text = "52,310249";
			// 
			// txtLon
			// 
			this.txtLon.Location = new System.Drawing.Point(151, 47);
			this.txtLon.Name = "txtLon";
			this.txtLon.Size = new System.Drawing.Size(52, 20);
			this.txtLon.TabIndex = 8;
			this.txtLon.Text = "10,537949";
			// 
			// lblLong
			// 
			this.lblLong.AutoSize = true;
			this.lblLong.Location = new System.Drawing.Point(111, 50);
			this.lblLong.Name = "lblLong";
			this.lblLong.Size = new System.Drawing.Size(34, 13);
			this.lblLong.TabIndex = 7;
			this.lblLong.Text = "Long:";
			// 
			// lblLat
			// 
			this.lblLat.AutoSize = true;
			this.lblLat.Location = new System.Drawing.Point(7, 50);
			this.lblLat.Name = "lblLat";
			this.lblLat.Size = new System.Drawing.Size(25, 13);
			this.lblLat.TabIndex = 5;
			this.lblLat.Text = "Lat:";
			// 
			// btnGo
			// 
			this.btnGo.Location = new System.Drawing.Point(209, 45);
			this.btnGo.Name = "btnGo";
			this.btnGo.Size = new System.Drawing.Size(43, 23);
			this.btnGo.TabIndex = 1;
			this.btnGo.Text = "Go";
			this.btnGo.UseVisualStyleBackColor = true;
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.ForeColor = System.Drawing.Color.YellowGreen;
			this.progressBar1.Location = new System.Drawing.Point(6, 146);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(264, 23);
			this.progressBar1.TabIndex = 13;
			// 
			// btnDiscard
			// 
			this.btnDiscard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnDiscard.Location = new System.Drawing.Point(325, 237);
			this.btnDiscard.Name = "btnDiscard";
			this.btnDiscard.Size = new System.Drawing.Size(75, 23);
			this.btnDiscard.TabIndex = 5;
			this.btnDiscard.Text = "Discard";
			this.btnDiscard.UseVisualStyleBackColor = true;
			this.btnDiscard.Click += new System.EventHandler(this.btnDiscard_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(242, 237);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// BGImageDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(399, 262);
			this.ControlBox = false;
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnDiscard);
			this.Controls.Add(this.tabControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(415, 300);
			this.MinimumSize = new System.Drawing.Size(415, 300);
			this.Name = "BGImageDialog";
			this.Text = "BGImageDialog";
			this.grpBGImageFile.ResumeLayout(false);
			this.grpBGImageFile.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tpImageSetup.ResumeLayout(false);
			this.grpBGIRotation.ResumeLayout(false);
			this.grpBGIPosition.ResumeLayout(false);
			this.grpBGIPixelResolution.ResumeLayout(false);
			this.grpBGIPixelResolution.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudBGIPixelResolution)).EndInit();
			this.tpBGIFromWeb.ResumeLayout(false);
			this.grpMapProvider.ResumeLayout(false);
			this.grpOnlineBGINavigation.ResumeLayout(false);
			this.grpZoom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudZoom)).EndInit();
			this.grpGoToCoords.ResumeLayout(false);
			this.grpGoToCoords.PerformLayout();
			this.ResumeLayout(false);

		}

        #endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox grpBGImageFile;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tpImageSetup;
		private System.Windows.Forms.TabPage tpBGIFromWeb;
		private SmartFrame.App.Controls.Selectors.FileSelectionBar fileSelectionBar1;
		private System.Windows.Forms.GroupBox grpBGIRotation;
		private System.Windows.Forms.GroupBox grpBGIPosition;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnNE;
		private System.Windows.Forms.GroupBox grpBGIPixelResolution;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnNW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnN;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnSE;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnS;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnSW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnRotCounterClock;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnRotClock;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnE;
		private System.Windows.Forms.Label lblBGIResolutionUnti;
		private System.Windows.Forms.NumericUpDown nudBGIPixelResolution;
		private SmartFrame.App.Controls.Selectors.StepWidthSelector bgiPosChangeSelector;
		private SmartFrame.App.Controls.Selectors.StepWidthSelector bgiRotChangeSelector;
		private System.Windows.Forms.Button btnDiscard;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.CheckBox chkRelativeBGImagePath;
		private System.Windows.Forms.GroupBox grpZoom;
		private System.Windows.Forms.NumericUpDown nudZoom;
		private System.Windows.Forms.ComboBox cmbProvider;
		private System.Windows.Forms.GroupBox grpGoToCoords;
		private System.Windows.Forms.Button btnFindPlace;
		private System.Windows.Forms.TextBox txtPlace;
		private System.Windows.Forms.Label lblPlace;
		private System.Windows.Forms.TextBox txtLat;
		private System.Windows.Forms.TextBox txtLon;
		private System.Windows.Forms.Label lblLong;
		private System.Windows.Forms.Label lblLat;
		private System.Windows.Forms.Button btnGo;
		private SmartFrame.App.Controls.SFProgressBar progressBar1;
		private System.Windows.Forms.GroupBox grpOnlineBGINavigation;
		private SmartFrame.App.Controls.Selectors.StepWidthSelector onlineBGIPosChangeSelector;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiE;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiSE;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiS;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiSW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiNW;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiN;
		private SmartFrame.App.Controls.Selectors.ArcButton arcBtnOnlineBgiNE;
		private System.Windows.Forms.GroupBox grpMapProvider;
		private System.Windows.Forms.Button btnUseOnlineBGI;
		private System.Windows.Forms.Button btnCancelBGILoading;
		private System.Windows.Forms.Button btnUseMarkers;

        #region BGI Settings Tab

        /// <summary>
        /// Default provider, replaced in the constructor when the combo box selects its first
        /// entry.
        /// </summary>
        GMap.NET.MapProviders.GMapProvider provider = GMap.NET.MapProviders.GoogleMapProvider.Instance;
        /// <summary>
        /// One worker for both tile loading and place lookup; RestartBGW reuses the running worker
        /// instead of starting another.
        /// </summary>
        BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Last online image; owned here and disposed when a later load replaces it.
        /// </summary>
        Bitmap loadedBitmap;
        /// <summary>
        /// True while the online image is the current result; set by a finished load and cleared by
        /// choosing a file, by Discard, or by taking the image over.
        /// </summary>
        bool onlineMode = false;
        /// <summary>
        /// Pixels per metre of loadedBitmap, the inverse of the provider's ground resolution at the
        /// query's zoom and latitude.
        /// </summary>
        float pixelPerMeter = 1.0f;
        /// <summary>
        /// View used to measure the visible world area; tile loads end without a result, and
        /// RestartBGWAutoZoom cannot run, until it is assigned.
        /// </summary>
        DriveViewMDXControl mdxControl;
        /// <summary>
        /// Gets and sets the current map provider
        /// </summary>
        public GMap.NET.MapProviders.GMapProvider Provider {
            get {
                return provider;
            }
            // OnInitialized is called on each non-null provider assigned here; null is stored as
            // is.
            set {
                if (value != null)
                    value.OnInitialized();
                provider = value;
            }
        }

        /// <summary>
        /// A caller that keeps this reference across a later completed load holds a disposed
        /// bitmap, since the completion handler disposes the old instance.
        /// </summary>
        public Bitmap LoadedBitmap {
            get {
                return loadedBitmap;
            }
        }
        public bool OnlineMode {
            get {
                return onlineMode;
            }
        }
        public float PixelPerMeter {
            get {
                return pixelPerMeter;
            }
        }
        public DriveViewMDXControl MDXControl {
            set {
                mdxControl = value;
            }
        }
        /// <summary>
        /// Enables progress reports and cancellation on the worker, sets the GMap proxy from the
        /// system proxy with the default proxy as fallback if that throws, and fills the provider
        /// list in GMapProviders.List order, so a combo index maps straight to a list entry.
        /// Setting index 0 fires cmbProvider_SelectedIndexChanged.
        /// </summary>
        void InitializeBGITabPage() {
            // worker thread
            bgw.WorkerReportsProgress = true;
            bgw.WorkerSupportsCancellation = true;
            bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(bg_DoWork);
            bgw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bg_ProgressChanged);
            bgw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);

            try
            {
                GMap.NET.MapProviders.GMapProvider.WebProxy = System.Net.WebRequest.GetSystemWebProxy();
            }
            catch
            {
                GMap.NET.MapProviders.GMapProvider.WebProxy = WebRequest.DefaultWebProxy;
            }
            GMap.NET.WindowsPresentation.GMapImageProxy.Enable();
            
            cmbProvider.Items.AddRange(GMap.NET.MapProviders.GMapProviders.List.Select<GMap.NET.MapProviders.GMapProvider, string>((GMap.NET.MapProviders.GMapProvider a) => { return a.ToString(); }).ToArray());
            cmbProvider.SelectedIndex = 0;
        }

        /// <summary>
        /// Raised after a tile load succeeds, with the worker as sender, and by Discard when it
        /// leaves online mode.
        /// </summary>
        public event EventHandler NewBGILoadedFromWeb;

        /// <summary>
        /// Runs on the UI thread. A cancelled run, including the worker's own skip when nothing
        /// changed, leaves all state as it was, and errors go to ErrorManager. A Bitmap result
        /// replaces and disposes the old one, and 0.5 m/px ground resolution gives pixelPerMeter 2.
        /// A MapQuery result comes from geocoding, where -1 coordinates mean the place was not
        /// found. A null result changes nothing, and the cancel button and progress are reset in
        /// every case.
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if(!e.Cancelled) { 
                if(e.Error != null) {
                    ErrorManager.Exception(e.Error, SwitchLevel.Error);
                }
                else if(e.Result != null) {
                    try {
                        if(e.Result is Bitmap) {
                            if(this.loadedBitmap != null) {
                                this.loadedBitmap.Dispose();
                                this.loadedBitmap = null;
                            }
                            loadedBitmap = e.Result as Bitmap;
                            pixelPerMeter = (float)(1 / Provider.Projection.GetGroundResolution(lastQuery.Zoom, lastQuery.Latitude));
                            onlineMode = true;
                            NewBGILoadedFromWeb?.Invoke(sender, e);
                        } else if(e.Result is MapQuery) {
                            MapQuery mapQuery = e.Result as MapQuery;
                            if(mapQuery.Latitude == -1 || mapQuery.Longitude == -1) {
                                progressBar1.Text = Modules.View.TargetDraw.Properties.Resources.stringPlaceNotFound;
                            } else {
                                txtLat.Text = mapQuery.Latitude.ToString("F6");
                                txtLon.Text = mapQuery.Longitude.ToString("F6");
                                progressBar1.Text = Modules.View.TargetDraw.Properties.Resources.stringPlaceFound;
                            }
                            progressBar1.Invalidate();
                        }
                    }
                    catch(Exception exc) {
                        ErrorManager.Instance.HandleException(exc, SwitchLevel.Error, false);
                    }
                }
            }

            btnCancelBGILoading.Enabled = false;
            progressBar1.Value = 0;
        }

        /// <summary>
        /// UserState carries tile number and tiles to read from Loader_Progress and is shown as
        /// "n/m" on the bar; the first report also enables the cancel button.
        /// </summary>
        private void bg_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            progressBar1.Value = e.ProgressPercentage;
            if(e.UserState is Point) {
                Point tile = (Point)e.UserState;
                progressBar1.Text = tile.X.ToString() + "/" + tile.Y.ToString();
            }
            btnCancelBGILoading.Enabled = true;
        }

        /// <summary>
        /// Runs on the worker thread for each loader step, and Percent is reported scaled by 100,
        /// so 0.25 becomes 25. The user is asked only when the current tile failed, fewer than 90%
        /// of requests were OK, more than 10% is done and more than 10 tiles are to be read. Then
        /// Cancel returns false to the loader, while Yes and No both fall through. Otherwise false
        /// is returned only once cancellation has been requested.
        /// </summary>
        private bool Loader_Progress(object sender, GMap.NET.WindowsPresentation.GMapLoader.ProgressEventArgs e) {
            bgw.ReportProgress((int)(e.Percent * 100), new Point(e.TileNo, e.TilesToRead));
            if(!e.CurrTileRead && 0.9 > e.PercentOK && 0.1 < e.Percent) {
                // get tile not read yet and with many tries..
                if(e.TilesToRead > 10) {
                    System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("Loading tiles: Tile [" + e.TileNo
                       + "] requests timed out.\nPress Yes to retry, No to show image and Cancel to keep old image.", "Request Timeout", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.ServiceNotification);
                    switch(dr) {
                        case System.Windows.Forms.DialogResult.Yes:
                            break;
                        case System.Windows.Forms.DialogResult.Cancel:
                            return false;
                    }
                }
            }
            return !bgw.CancellationPending;
        }

        public bool IsBusy {
            get {
                return bgw.IsBusy;
            }
        }

        /// <summary>
        /// Latest requested query, handed from the UI thread to the worker under a lock together
        /// with processNewQuery.
        /// </summary>
        private MapQuery currentMapQuery = new MapQuery();
        /// <summary>
        /// Query edited by the dialog controls and the public RestartBGW overloads; its default -1
        /// values mean no coordinates are set yet.
        /// </summary>
        private MapQuery lastQuery = new MapQuery();
        /// <summary>
        /// Geographic centre of the centre tile of the last successful load, written on the worker
        /// thread and read by GetDistanceToMidPoint.
        /// </summary>
        PointLatLng midPoint;
        /// <summary>
        /// Provider of the last successful load, compared in the worker's skip test.
        /// </summary>
        GMap.NET.MapProviders.GMapProvider lastProvider;
        public PointLatLng ImageMidCoordinates {
            get {
                return midPoint;
            }
        }

        /// <summary>
        /// Set by RestartBGW and cleared by the worker when it takes a query, so queries posted
        /// during a load are picked up by the running loop.
        /// </summary>
        bool processNewQuery = false;
        /// <summary>
        /// Loops while a new query is pending and no cancellation is requested, and each pass takes
        /// only the latest query, so queries posted during a load collapse into one. Only the last
        /// pass's result reaches RunWorkerCompleted.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e) {
            e.Result = null;
            while(!bgw.CancellationPending && processNewQuery) {
                MapQuery mapQuery = null;
                lock(currentMapQuery) { processNewQuery = false; mapQuery = currentMapQuery; }
                if(mapQuery == null) {
                    return;
                }
                // Unset coordinates mean a place lookup, whose result ends the run.
                if(mapQuery.Latitude == -1 || mapQuery.Longitude == -1) {
                    e.Result = GetLocation(mapQuery);
                    return;
                }
                // Without a view the visible area cannot be measured, so the run ends with a null
                // result.
                if(mdxControl == null) {
                    return;
                }
                double lat = mapQuery.Latitude;
                double lon = mapQuery.Longitude;
                int zoom = mapQuery.Zoom;

                long xsize = (long)this.Provider.Projection.TileSize.Width;
                long ysize = (long)this.Provider.Projection.TileSize.Height;

                // The visible extent in world units comes from the world positions of the view's
                // top-left and bottom-right screen corners.
                Vector3 upperLeft = mdxControl.ScreenToWorld(0, 0);
                Vector3 lowerRight = mdxControl.ScreenToWorld(mdxControl.Width, mdxControl.Height);
                float yDepth = upperLeft.Y - lowerRight.Y;
                float xDepth = upperLeft.X - lowerRight.X;

                int ypoints = 1;
                int xpoints = 1;
                {
                    double scale = Provider.Projection.GetGroundResolution(zoom, lat);
                    // Tiles per side of the centre tile are half the extent in pixels (extent /
                    // ground resolution) divided by the tile size, plus one. Example: 1000 units
                    // at 0.6 m/px with 256-px tiles gives about 3.3, so 4 per side and a span of
                    // 9.
                    ypoints = (int)(1 + yDepth / scale / xsize / 2);
                    xpoints = (int)(1 + xDepth / scale / ysize / 2);
                    // Above 1000 tiles, for example 16 per side giving 33 × 33 = 1089, a message
                    // is shown and the run ends without a result.
                    if((ypoints * 2 + 1) * (xpoints * 2 + 1) > 1000) {
                        System.Windows.Forms.MessageBox.Show("  Resolution is too fine for selected pane.\n\n    Please reduce Zoom parameter, or select smaller pane.",
                            "Resolution", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                            System.Windows.Forms.MessageBoxOptions.ServiceNotification);
                        return;
                    }
                }

                // The centre of the tile that contains the requested point becomes the reference,
                // so every image is anchored on a tile centre rather than on the exact point.
                GMap.NET.GPoint centerTileXYLocation = Provider.Projection.FromPixelToTileXY(Provider.Projection.FromLatLngToPixel(new PointLatLng(lat, lon), zoom));
                GMap.NET.GPoint centerPixel = Provider.Projection.FromTileXYToPixel(centerTileXYLocation);

                centerPixel.Offset(xsize / 2, ysize / 2);
                PointLatLng lastCenter = Provider.Projection.FromPixelToLatLng(centerPixel, zoom);

                // Cancels the run when an external caller asked, zoom and provider match the last
                // load, the centre tile is unchanged and the existing bitmap is within two tiles
                // of the needed size on each axis. The completion handler then keeps the current
                // image.
                if(currentMapQuery.External && zoom == lastQuery.Zoom && lastProvider != null && lastProvider == this.Provider && loadedBitmap != null && midPoint.Equals(lastCenter) && Math.Abs(loadedBitmap.Width - xsize * (2 * ypoints + 1)) < 2 * xsize && Math.Abs(loadedBitmap.Height - ysize * (2 * xpoints + 1)) < 2 * ysize) {
                    e.Cancel = true;
                    return;
                }

                GMap.NET.WindowsPresentation.GMapLoader loader = new GMap.NET.WindowsPresentation.GMapLoader();
                if(loader != null) {
                    try {
                        // Corners are made relative to the view centre so they can be applied as
                        // metre offsets from the tile-centre coordinates.
                        Vector3 center = upperLeft + lowerRight;
                        center *= 0.5f;
                        upperLeft -= center;
                        lowerRight -= center;

                        // GetLatLon applies X as northing and Y as easting offsets, and the min
                        // and max of the four corners give the latitude/longitude box to load.
                        PointLatLng ul = GetLatLon(upperLeft.X, upperLeft.Y, lastCenter);
                        PointLatLng ur = GetLatLon(upperLeft.X, lowerRight.Y, lastCenter);
                        PointLatLng ll = GetLatLon(lowerRight.X, upperLeft.Y, lastCenter);
                        PointLatLng lr = GetLatLon(lowerRight.X, lowerRight.Y, lastCenter);

                        double minLat = Math.Min(Math.Min(ul.Lat, ur.Lat), Math.Min(ll.Lat, lr.Lat));
                        double maxLat = Math.Max(Math.Max(ul.Lat, ur.Lat), Math.Max(ll.Lat, lr.Lat));
                        double minLon = Math.Min(Math.Min(ul.Lng, ur.Lng), Math.Min(ll.Lng, lr.Lng));
                        double maxLon = Math.Max(Math.Max(ul.Lng, ur.Lng), Math.Max(ll.Lng, lr.Lng));
                        RectLatLng area = RectLatLng.FromLTRB(minLon, maxLat, maxLon, minLat);

                        loader.Progress += new GMap.NET.WindowsPresentation.GMapLoader.ProgressEventHandler(Loader_Progress);

                        // Loads synchronously on the worker thread, where Loader_Progress reports
                        // and can stop the load, and the WPF bitmap is converted to a GDI+ bitmap.
                        System.Windows.Media.Imaging.BitmapSource img = loader.LoadMap(this.Provider, zoom, area);
                        Bitmap result = BitmapFromSource(img);
                        e.Result = result;
                        // centerPixel is rebuilt from the tile because it was already offset once
                        // above, and a second offset would shift the centre by half a tile.
                        // midPoint and lastProvider change only after a successful conversion.
                        if(result != null) {
                            centerPixel = Provider.Projection.FromTileXYToPixel(centerTileXYLocation);
                            centerPixel.Offset(xsize / 2, ysize / 2);
                            midPoint = Provider.Projection.FromPixelToLatLng(centerPixel, zoom);
                            lastProvider = Provider;
                        }
                    }
                    catch(Exception ex) {
                        // The error is logged and this pass ends; the loop continues if another
                        // query is pending.
                        ErrorManager.Error("Get background image error: " + ex.Message);
                    }
                    finally {
                        loader.Progress -= new GMap.NET.WindowsPresentation.GMapLoader.ProgressEventHandler(Loader_Progress);
                    }
                } else {
                    ErrorManager.Error("Get background image error: Invalid Provider");
                }
            }
        }

        /// <summary>
        /// Returns null for null input or for any failure during conversion. Converts the source to
        /// 32-bit BGRA and copies every row straight into the locked bitmap memory; Int32Rect.Empty
        /// selects the whole source and the buffer size is height × stride.
        /// </summary>
        Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource) {
            if(bitmapsource == null) {
                return null;
            }
            Bitmap bitmap = null;
            try {
                System.Windows.Media.Imaging.FormatConvertedBitmap fcbitmap = new System.Windows.Media.Imaging.FormatConvertedBitmap();
                fcbitmap.BeginInit();
                fcbitmap.Source = bitmapsource;
                fcbitmap.DestinationFormat = System.Windows.Media.PixelFormats.Bgra32;
                fcbitmap.EndInit();
                Bitmap output = new Bitmap(fcbitmap.PixelWidth, fcbitmap.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                System.Drawing.Imaging.BitmapData data = output.LockBits(new Rectangle(Point.Empty, output.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                fcbitmap.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
                output.UnlockBits(data);
                bitmap = output;
            }
            catch { }
            return bitmap;
        }


        /// <summary>
        /// -1 in Latitude or Longitude means no coordinates, so the worker geocodes Place instead.
        /// External marks requests from the public RestartBGW overloads, which the worker may skip
        /// when nothing changed.
        /// </summary>
        class MapQuery {
            public double Latitude = -1;
            public double Longitude = -1;
            public int Zoom = -1;
            public string Place = string.Empty;
            public bool External = false;
        };

        /// <summary>
        /// Uses the OpenStreetMap geocoder. Returns null for a blank place, so the run ends without
        /// result. Otherwise it returns the same query with coordinates filled only on success, and
        /// the -1 values left on failure mean "not found".
        /// </summary>
        private MapQuery GetLocation(MapQuery mapQuery) {
            GMap.NET.GeocodingProvider gp = GMap.NET.MapProviders.OpenStreetMapProvider.Instance;
            if(gp != null && !string.IsNullOrWhiteSpace(mapQuery.Place)) {
                GMap.NET.GeoCoderStatusCode gcsc = GMap.NET.GeoCoderStatusCode.Unknow;
                PointLatLng? p = gp.GetPoint(mapQuery.Place, out gcsc);
                if(gcsc == GMap.NET.GeoCoderStatusCode.G_GEO_SUCCESS && p.HasValue) {
                    mapQuery.Latitude = p.Value.Lat;
                    mapQuery.Longitude = p.Value.Lng;
                }
                return mapQuery;
            }
            return null;
        }

        /// <summary>
        /// Parses the text boxes with the application's converter and starts a load; a parse error
        /// goes to ErrorManager instead of starting a run.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e) {
            try {
                lastQuery.Latitude = (double)SmartFrame.Util.HMIConverter.getDouble(txtLat.Text);
                lastQuery.Longitude = (double)SmartFrame.Util.HMIConverter.getDouble(txtLon.Text);
                lastQuery.Zoom = (int)nudZoom.Value;
                if(Provider != null) {
                    Provider.OnInitialized();
                }
                RestartBGW(lastQuery);
            }
            catch(Exception ex) {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
            }
        }


        /// <summary>
        /// Builds a fresh query with -1 coordinates so the worker geocodes. lastQuery is left as it
        /// was, and found coordinates only reach the text boxes, so Go loads them.
        /// </summary>
        private void btnFindPlace_Click(object sender, EventArgs e) {
            try {
                MapQuery newMapQuery = new MapQuery();
                newMapQuery.Latitude = -1;
                newMapQuery.Longitude = -1;
                newMapQuery.Place = txtPlace.Text;
                RestartBGW(newMapQuery);
            }
            catch(Exception ex) {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
            }
        }


        /// <summary>
        /// The range check covers a SelectedIndex of -1. The new provider takes effect at once and
        /// lastQuery is loaded again with it.
        /// </summary>
        private void cmbProvider_SelectedIndexChanged(object sender, EventArgs e) {
            if(cmbProvider.SelectedIndex >= 0 && cmbProvider.SelectedIndex < GMap.NET.MapProviders.GMapProviders.List.Count) {
                try {
                    this.Provider = GMap.NET.MapProviders.GMapProviders.List[cmbProvider.SelectedIndex];
                    RestartBGW(lastQuery);
                }
                catch(Exception ex) {
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
                }
            }
        }

        /// <summary>
        /// Each zoom change reloads; the designer limits the box to 1 to 20.
        /// </summary>
        private void nudZoom_ValueChanged(object sender, EventArgs e) {
            try {
                lastQuery.Zoom = (int)nudZoom.Value;
                RestartBGW(lastQuery);
            }
            catch(Exception ex) {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
            }
        }

        /// <summary>
        /// Moves lastQuery through UTM by the selected step × 1000 / UnitFactorBig metres, so step
        /// 2 with factor 1 gives 2000 m. Easting and northing shift by button, with diagonals on
        /// both axes. The result is converted back in the start point's zone, shown and loaded.
        /// </summary>
        private void btnChangeOnlineBGIPosition_Clicked(object sender, EventArgs e) {
            int zoneNr = 0;
            char zoneLetter = 'a';
            double currentNorthing = 0, currentEasting = 0;
            UTM2WGS84.LatLonToUtmWGS84(ref zoneNr, ref zoneLetter, ref currentEasting, ref currentNorthing, lastQuery.Latitude, lastQuery.Longitude);

            double newLat, newLon;

            float diff;

            diff = this.onlineBGIPosChangeSelector.SelectedValue * (1000f / this.UnitFactorBig);
            if (sender == this.arcBtnOnlineBgiE || sender == this.arcBtnOnlineBgiSE || sender == this.arcBtnOnlineBgiNE) {
                currentEasting += diff;
            }

            if (sender == this.arcBtnOnlineBgiN || sender == this.arcBtnOnlineBgiNE || sender == this.arcBtnOnlineBgiNW) {
                currentNorthing += diff;
            }

            if (sender == this.arcBtnOnlineBgiW || sender == this.arcBtnOnlineBgiSW || sender == this.arcBtnOnlineBgiNW) {
                currentEasting -= diff;
            }

            if (sender == this.arcBtnOnlineBgiS || sender == this.arcBtnOnlineBgiSW || sender == this.arcBtnOnlineBgiSE) {
                currentNorthing -= diff;
            }
            UTM2WGS84.UtmToLatLonWGS84(zoneNr, zoneLetter, currentEasting, currentNorthing, out newLat, out newLon);
            txtLat.Text = newLat.ToString("F6");
            txtLon.Text = newLon.ToString("F6");
            lastQuery.Latitude = newLat;
            lastQuery.Longitude = newLon;
            RestartBGW(lastQuery);
        }

        /// <summary>
        /// Returns the point reached by adding deltaX metres to northing and deltaY metres to
        /// easting within refPoint's UTM zone; an empty reference gives an empty point.
        /// </summary>
        public PointLatLng GetLatLon(float deltaX, float deltaY, PointLatLng refPoint) {
            if (refPoint.IsEmpty)
                return new PointLatLng();
            int zoneNr = 0;
            char zoneLetter = 'a';
            double currentNorthing = 0, currentEasting = 0;
            UTM2WGS84.LatLonToUtmWGS84(ref zoneNr, ref zoneLetter, ref currentEasting, ref currentNorthing, refPoint.Lat, refPoint.Lng);
            double newLat, newLon;
            UTM2WGS84.UtmToLatLonWGS84(zoneNr, zoneLetter, (currentEasting + deltaY), (currentNorthing + deltaX), out newLat, out newLon);
            return new PointLatLng(newLat, newLon);
        }


        /// <summary>
        /// Returns the offset in metres between two points: X from the difference of the values
        /// received into eastingIn1 and eastingIn2, Y from the other pair. In one zone Y is a plain
        /// difference. Across zones the loop visits each zone border at the mean latitude, for
        /// example zone 32 at (32 − 30) × 6 = 12°, and adds the parts between the inputs and the
        /// borders.
        /// </summary>
        public System.Drawing.PointF GetCartesianDistance(double latIn1, double lonIn1, double latIn2, double lonIn2) {
            int zoneNrIn1 = 0, zoneNrIn2 = 0;
            char zoneLetterIn1 = 'a', zoneLetterIn2 = 'a';
            double northingIn1 = 0, eastingIn1 = 0, northingIn2 = 0, eastingIn2 = 0;
            UTM2WGS84.LatLonToUtmWGS84(ref zoneNrIn1, ref zoneLetterIn1, ref northingIn1, ref eastingIn1, latIn1, lonIn1);
            UTM2WGS84.LatLonToUtmWGS84(ref zoneNrIn2, ref zoneLetterIn2, ref northingIn2, ref eastingIn2, latIn2, lonIn2);
            double currentNorthing = 0;
            if (zoneNrIn1 != zoneNrIn2) {
                int minZone = Math.Min(zoneNrIn1, zoneNrIn2);
                int maxZone = Math.Max(zoneNrIn1, zoneNrIn2);
                double refLat = (latIn2 + latIn1) / 2;
                for (int zoneEnum = 0; zoneEnum <= (maxZone - minZone); zoneEnum++) {
                    double newNorthing = 0;
                    double curEasting = 0, curRefNorthing = 0;
                    int curZoneNr = 0, curRefZoneNr = 0;
                    char curZoneLetter = 'a';

                    // Starting from 0.000001°, the step doubles until the probe point lands in the
                    // adjacent zone. West of 0° the step is negated so the probe moves the other
                    // way, and the two border values are swapped afterwards.
                    double diff = 0.000001;
                    //diff = treat width kind of declination on the border of zones
                    if ((minZone + zoneEnum - 30) * 6 < 0) {
                        diff *= -1;
                    }
                    UTM2WGS84.LatLonToUtmWGS84(ref curRefZoneNr, ref curZoneLetter, ref curRefNorthing, ref curEasting, refLat, (minZone + zoneEnum - 30) * 6);
                    UTM2WGS84.LatLonToUtmWGS84(ref curZoneNr, ref curZoneLetter, ref newNorthing, ref curEasting, refLat, (minZone + zoneEnum - 30) * 6 - diff);
                    while (curZoneNr == curRefZoneNr) {
                        diff *= 2;
                        UTM2WGS84.LatLonToUtmWGS84(ref curZoneNr, ref curZoneLetter, ref newNorthing, ref curEasting, refLat, (minZone + zoneEnum - 30) * 6 - diff);
                    }
                    if ((minZone + zoneEnum - 30) * 6 < 0) {
                        double curRefNorthingTemp = curRefNorthing;
                        curRefNorthing = newNorthing;
                        newNorthing = curRefNorthingTemp;
                    }
                    if (zoneEnum == 0) {//first Zone (at a higher longitude than refPoint) is only calculated using the rest length of the zone (no information about start point is given)
                        if (zoneNrIn1 < zoneNrIn2) {
                            currentNorthing += newNorthing - northingIn1; //the north increasing is in the same direction as the distance beginning in zoneNrIn1
                        }
                        else {
                            currentNorthing += newNorthing - northingIn2;
                        }
                    }
                    // After the last part is added, the sum is negated when zoneNrIn1 < zoneNrIn2;
                    // middle zones add their full span between two borders.
                    if (zoneEnum == (maxZone - minZone)) {
                        if (zoneNrIn1 < zoneNrIn2) {
                            currentNorthing += northingIn2 - curRefNorthing;
                            currentNorthing *= -1;//last Zone (at a higher longitude than zonenumber2[deltaX of refpoint in west1==minZone]) is only calculated using this entire rest length of the zone (no information about start point is given)	
                        }
                        else {
                            currentNorthing += northingIn1 - curRefNorthing;
                        }
                    }
                    if (zoneEnum != 0 && zoneEnum != (maxZone - minZone)) {
                        currentNorthing += newNorthing - curRefNorthing;
                        //newNorthings in some UTM-Grids seen by (30 * 6) are longer than 10000000 >> so there can be an orientation problem
                    }
                }
            }
            else {
                currentNorthing = northingIn1 - northingIn2;
            }
            // X is the plain difference of the values in eastingIn1 and eastingIn2, even across
            // zones.
            return new PointF((float)(eastingIn1 - eastingIn2), (float)currentNorthing);
        }

        /// <summary>
        /// Offset from the centre of the last loaded image; zero before any image has been loaded.
        /// </summary>
        public PointF GetDistanceToMidPoint(double latIn, double lonIn) {
            if (midPoint.IsEmpty) {
                return new PointF();
            }
            return GetCartesianDistance(latIn, lonIn, midPoint.Lat, midPoint.Lng);
        }


        /// <summary>
        /// Replaces only the field, so later progress and status texts go to the given bar instead
        /// of the one on the tab.
        /// </summary>
        public SFProgressBar ProgressBar {
            set {
                this.progressBar1 = value;
            }
        }
        #region Def BGImageDialog.setDefaultLatLon(float newLat, float newLong);
        /// <summary>
        /// Formats with six decimals in the current culture, so the boxes use that culture's
        /// decimal separator.
        /// </summary>
        public void SetDefaultLatLon(float newLat, float newLong) {
			this.txtLat.Text = newLat.ToString("F6");
			this.txtLon.Text = newLong.ToString("F6");
        }
        #endregion Def BGImageDialog.setDefaultLatLon(string newLat, string newLong);
        #region Def BGImageDialog.restartBGW(float lat, float lon, int zoom);
        /// <summary>
        /// Latitude and longitude are taken only when neither is -1, while zoom is always replaced.
        /// Marking the query External lets the worker skip a request that changes nothing.
        /// </summary>
        public void RestartBGW(float lat, float lon, int zoom) {
            if (lat != -1 && lon != -1) {
                lastQuery.Latitude = lat;
                lastQuery.Longitude = lon;
            }
            lastQuery.External = true;
            lastQuery.Zoom = zoom;
            RestartBGW(lastQuery);
        }
        #endregion Def BGImageDialog.restartBGW(float lat, float lon, int zoom);

        #region Def BGImageDialog.restartBGW(float lat, float lon, float viewZ, int zoomFactor);

        /// <summary>
        /// Zoom comes from camera height through GetZoom.
        /// </summary>
        public void RestartBGW(float lat, float lon, float viewZ, int zoomFactor) {
            this.RestartBGW(lat, lon, GetZoom(viewZ, zoomFactor));
        }
        #endregion Def BGImageDialog.restartBGW(float lat, float lon, float viewZ, int zoomFactor);

        #region  Def BGImageDialog.restartBGW(float deltaX, float deltaY, float viewZ, int zoomFactor, ref float lat, ref float lon);
        /// <summary>
        /// Moves lastQuery by metre offsets in UTM (deltaX on northing, deltaY on easting), returns
        /// the new coordinates through lat and lon, sets zoom from camera height and loads.
        /// </summary>
        public void RestartBGW(float deltaX, float deltaY, float viewZ, int zoomFactor, ref float lat, ref float lon) {
            int zoneNr = 0;
            char zoneLetter = 'a';
            double currentNorthing = 0, currentEasting = 0;
            UTM2WGS84.LatLonToUtmWGS84(ref zoneNr, ref zoneLetter, ref currentEasting, ref currentNorthing, lastQuery.Latitude, lastQuery.Longitude);
            double newLat, newLon;
            UTM2WGS84.UtmToLatLonWGS84(zoneNr, zoneLetter, currentEasting + deltaY, currentNorthing + deltaX, out newLat, out newLon);
            lat = (float)newLat;
            lon = (float)newLon;
            lastQuery.Latitude = newLat;
            lastQuery.Longitude = newLon;
            lastQuery.Zoom = GetZoom(viewZ, zoomFactor);
            lastQuery.External = true;
            RestartBGW(lastQuery);


        }
        #endregion Def BGImageDialog.restartBGW(float deltaX, float deltaY, float viewZ, int zoomFactor, ref float lat, ref float lon);
        #region Def BGImageDialog.restartBGWAutoZoom(float minLat, float maxLat, float minLon, float maxLon, int zoomFactor, ref float lat, ref float lon, ref float viewZ);
        /// <summary>
        /// Fits a latitude/longitude box: the centre is its midpoint, and viewZ starts as the
        /// larger metric side, or 250 if both are zero. The loop raises the camera in 10% steps
        /// (factors 1, 1.1, 1.21…) until the visible depth reaches viewZ. Because i is multiplied
        /// after the last tested pass, the final height viewZ × i is one step above it. mdxControl
        /// must be set.
        /// </summary>
        public void RestartBGWAutoZoom(float minLat, float maxLat, float minLon, float maxLon, int zoomFactor, ref float lat, ref float lon, ref float viewZ) {
            lat = ((maxLat - minLat) / 2) + minLat;
            lon = ((maxLon - minLon) / 2) + minLon;

            System.Drawing.PointF dist = GetCartesianDistance(minLat, minLon, maxLat, maxLon);
            double deltaX = Math.Abs(dist.X);
            double deltaY = Math.Abs(dist.Y);
            viewZ = (float)Math.Max(deltaX, deltaY);
            if (viewZ == 0f) {
                viewZ = 250;
            }
            float newDepth = 0;
            float i = 1;

            CameraAdjustment newCameraAdj = new CameraAdjustment();
            do {

                newCameraAdj.cameraLocation = new Vector3(0, 0, viewZ * i);
                newCameraAdj.cameraDirection = new Vector3(0, 0, 0);
                newCameraAdj.cameraUpVector = new Vector3(1, 0, 0);

                mdxControl.SetCameraAdjustment(newCameraAdj);
                Vector3 upperLeft = mdxControl.ScreenToWorld(0, 0);
                Vector3 lowerRight = mdxControl.ScreenToWorld(mdxControl.Width, mdxControl.Height);
                float yDepth = upperLeft.Y - lowerRight.Y;
                float xDepth = upperLeft.X - lowerRight.X;
                newDepth = Math.Max(yDepth, xDepth);
                i = i * 1.1f;
            } while (viewZ > newDepth);

            lastQuery.Latitude = lat;
            lastQuery.Longitude = lon;
            viewZ = viewZ * i;
            lastQuery.Zoom = GetZoom(viewZ, zoomFactor);
            lastQuery.External = false;

            // The camera then moves to the centre tile's offset from the requested centre, with Y
            // negated and looking straight down, so the view lines up with an image anchored on
            // the tile centre. External is false, so this load is never skipped.
            long xsize = (long)Provider.Projection.TileSize.Width;
            long ysize = (long)Provider.Projection.TileSize.Height;

            GMap.NET.GPoint lastPoint = Provider.Projection.FromLatLngToPixel(new PointLatLng(lastQuery.Latitude, lastQuery.Longitude), lastQuery.Zoom);

            GMap.NET.GPoint lastTile = Provider.Projection.FromPixelToTileXY(lastPoint);
            GMap.NET.GPoint lastCenter = Provider.Projection.FromTileXYToPixel(lastTile);
            lastCenter.Offset(xsize / 2, ysize / 2);
            PointLatLng newRefPoint = Provider.Projection.FromPixelToLatLng(lastCenter, this.lastQuery.Zoom);
            PointF newCenter = GetCartesianDistance(lastQuery.Latitude, lastQuery.Longitude, newRefPoint.Lat, newRefPoint.Lng);
            newCameraAdj.cameraLocation = new Vector3(newCenter.X, -newCenter.Y, viewZ);
            newCameraAdj.cameraDirection = new Vector3(newCenter.X, -newCenter.Y, 0f);
            newCameraAdj.cameraUpVector = new Vector3(1, 0, 0);
            mdxControl.SetCameraAdjustment(newCameraAdj);
            RestartBGW(lastQuery);
        }
        #endregion Def BGImageDialog.restartBGWAutoZoom(float minLat, float maxLat, float minLon, float maxLon, int zoomFactor, ref float lat, ref float lon, ref float viewZ);
        #region Def BGImageDialog.GetZoom(float viewZ, int zoomFactor);
        /// <summary>
        /// Zoom is round(26 − log2(viewZ / zoomFactor)). Example: viewZ 1024 and zoomFactor 4 give
        /// log2(256) = 8, so zoom 18. viewZ 0 gives 17, and the result is not clamped to the box's
        /// 1–20 range.
        /// </summary>
        private int GetZoom(float viewZ, int zoomFactor) {
            if (viewZ == 0f) {
                return 17;
            }
            return (int)(Math.Round(26 - Math.Log(viewZ / zoomFactor) / Math.Log(2)));
        }
        #endregion Def BGImageDialog.GetZoom(float viewZ, int zoomFactor);

        /// <summary>
        /// Publishes the query under the lock and starts the worker only when idle; a running
        /// worker picks it up after its current pass. The query object itself is stored, so later
        /// edits to lastQuery are seen by the worker.
        /// </summary>
        void RestartBGW(MapQuery query) {
            lock(currentMapQuery) {
                currentMapQuery = query;
                processNewQuery = true;
            }
            if(!bgw.IsBusy) {
                bgw.RunWorkerAsync(query);
            }
        }

        /// <summary>
        /// Only requests cancellation; the worker stops at its loop check or when Loader_Progress
        /// returns false.
        /// </summary>
        public void CancelBGW() {
            bgw.CancelAsync();
        }

        private void btnCancelBGILoading_Click(object sender, EventArgs e) {
            this.CancelBGW();
        }

        /// <summary>
        /// After confirmation, saves the loaded bitmap as PNG in a Maps folder beside the entry
        /// assembly, named from provider, zoom, latitude and longitude in the current culture's
        /// format. BGISettings then points at that file with the online resolution, centred
        /// position and no rotation. With no bitmap it returns after creating the folder, and
        /// errors go to ErrorManager.
        /// </summary>
        private void btnUseOnlineBGI_Click(object sender, EventArgs e) {
            if (DialogResult.OK == MessageBox.Show(Modules.View.TargetDraw.Properties.Resources.string_OverwriteImageSettings, "", System.Windows.Forms.MessageBoxButtons.OKCancel, MessageBoxIcon.Question)) {
                try {
                    string halfPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    string directory = halfPath + Path.DirectorySeparatorChar + "Maps";
                    if (!Directory.Exists(directory)) {
                        Directory.CreateDirectory(directory);
                    }
                    string fileName = directory + Path.DirectorySeparatorChar + "Map_zoom_" + Provider + "_" + lastQuery.Zoom + "_lat_" + lastQuery.Latitude + "_long_" + lastQuery.Longitude + ".png";
                    if (loadedBitmap == null) {
                        return;
                    }
                    loadedBitmap.Save(fileName, ImageFormat.Png);
                    onlineMode = false;
                    this.BGISettings.ImageFile = fileName;
                    this.BGISettings.PixelPerMeter = pixelPerMeter;
                    this.BGISettings.PositionType = BackGroundImageSettings.BGIPositionsTypes.Mid;
                    this.BGISettings.PositionX = 0;
                    this.BGISettings.PositionY = 0;
                    this.BGISettings.RotationAngle = 0;
                    this.fileSelectionBar1.SelectedFile = this.BGISettings.ImageFile;
                    // The handler is taken off while the box is set, so that multiplying by
                    // UnitFactor does not overwrite the PixelPerMeter written above. The box shows
                    // pixelPerMeter in display units.
                    this.nudBGIPixelResolution.ValueChanged -= new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
                    this.nudBGIPixelResolution.Value = (decimal)(pixelPerMeter / this.UnitFactor);
                    this.nudBGIPixelResolution.ValueChanged += new System.EventHandler(this.nudBGIPixelResolution_ValueChanged);
                    tabControl1.SelectedTab = tpImageSetup;
                }
                catch (Exception ex) {
                    ErrorManager.Exception(ex, SwitchLevel.Error);
                }
            }
        }
        #endregion
    }
}
