/*
 * Partial part of a WinForms Direct3D control that keeps a table of sensor positions and reacts to
 * changes in its settings object. The constructor builds the designer components and a speed
 * overlay tied to this control. Each device reset rebuilds camera, guide line, sensor beam, line
 * and legend resources under renderLock, and starts background image setup on a separate task.
 * Assigning Settings moves the PropertyChanged subscription to the new object. The handler maps
 * each property name to a rebuild call, an Invalidate or a flag such as resetSensorBeamRendering
 * or resetGridRendering.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Module.View;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TargetDraw
{
	public partial class DriveViewMDXControl : DirectXBase, SmartFrame.Generic.Interfaces.IWorldScreen, IViewProjection
	{
		public DriveViewMDXControl()
		{
			this.InitializeComponent();
			// The overlay receives this control itself, so it is created only after
			// InitializeComponent has built the components.
			this.videoOverlaySpeedDisplay = new MDXControl.VideoOverlaySpeedDisplay(this);
		}

		/// <summary>
		/// Setting Cancel stops Managed DirectX from resetting the device on its own when the
		/// control is resized.
		/// </summary>
		private void device_DeviceResizing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// The base reset runs first so the base class has handled the device before these
		/// resources are rebuilt. The rest runs under renderLock and returns early if there is no
		/// device.
		/// </summary>
		protected override void device_DeviceReset(object sender, EventArgs e)
		{
			base.device_DeviceReset(sender, e);
			lock(this.renderLock)
			{
				if(this.device == null)
				{
					return;
				}
				this.SetUpCameraPosition();
				this.SetUpGuideLineRendering();
				this.SetUpSensorBeamRendering();
				// Background image setup is queued on the thread pool, so the reset does not wait
				// for it and it can finish after the lock is released.
				System.Threading.Tasks.Task.Run(() =>
				{
					this.SetUpBGImageRendering();
				});
				if(this.Line3D != null)
				{
					this.Line3D.OnResetDevice();
				}
				// The legend is created on the first reset where the base is initialized and a
				// device exists. OnDeviceReset below then runs on every reset, including right
				// after creation.
				if(this.legendRendering == null && base.Initialized && this.device != null)
				{
					this.legendRendering = SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil.LegendRendering.Create(this.device, this);
				}
				if(this.legendRendering != null)
				{
					this.legendRendering.OnDeviceReset();
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Dictionary<int, SensorPosition> SensorPositions
		{
			get
			{
				return this.sensorPositions;
			}
			set
			{
				this.sensorPositions = value;
			}
		}

		/// <summary>
		/// Only keys found in both dictionaries with an index below useGlobalCoordinates.Count are
		/// updated, and existing SensorPosition objects are changed in place rather than replaced.
		/// A null newPositions returns before the beam reset flag is set. Otherwise the flag is set
		/// even if nothing matched.
		/// </summary>
		public void UpdateSensorPositions(Dictionary<int, SensorPosition> newPositions, List<bool> useGlobalCoordinates)
		{
			if(newPositions == null)
			{
				return;
			}
			foreach(int index in newPositions.Keys)
			{
				if(!(!this.SensorPositions.ContainsKey(index) || index >= useGlobalCoordinates.Count))
				{
					SensorPosition newSensorPos = newPositions[index];
					// In global mode the position and all three angles are copied from the new
					// entry.
					if(useGlobalCoordinates[index])
					{
						this.SensorPositions[index].Position = newSensorPos.Position;
						this.SensorPositions[index].XOffsetAngle = newSensorPos.XOffsetAngle;
						this.SensorPositions[index].ElevationAngleRad = newSensorPos.ElevationAngleRad;
						this.SensorPositions[index].RollAngleRad = newSensorPos.RollAngleRad;
						continue;
					}
					// In local mode only height and elevation are kept. For example, a new
					// position (2, 1, 0.5) becomes (0, 0, 0.5), and the X offset and roll angles
					// are cleared.
					this.SensorPositions[index].Position = new Vector3(0f, 0f, newSensorPos.PositionZ);
					this.SensorPositions[index].XOffsetAngle = 0.0;
					this.SensorPositions[index].ElevationAngleRad = newSensorPos.ElevationAngleRad;
					this.SensorPositions[index].RollAngleRad = 0.0f;
				}
			}
			this.ForceSensorBeamRenderingReset();
		}

		/// <summary>
		/// Negative numbers are rejected up front, so the -1 returned by GetFirstSensorNr never
		/// counts as valid.
		/// </summary>
		public bool isValidSensorPosition(int iSensor)
		{
			return 0 <= iSensor && this.sensorPositions.ContainsKey(iSensor);
		}

		/// <summary>
		/// Returns the other sensors that share this sensor's UMMRID, without the sensor itself.
		/// Returns null for an unknown sensor or an ID of -1, and an empty list when no other
		/// sensor shares the ID. With sensors 0, 1, 2 having IDs 5, 5, 7, sensor 0 gives [1] and
		/// sensor 2 gives [].
		/// </summary>
		public List<int> getListOfUMMRSensors(int iSensor)
		{
			if(this.isValidSensorPosition(iSensor) == false)
			{
				return null;
			}
			int key = this.sensorPositions[iSensor].UMMRID;
			if(-1 == key)
			{
				return null;
			}
			List<int> result = new List<int>();
			foreach(int sIndex in this.sensorPositions.Keys)
			{
				if(sIndex != iSensor)
				{
					if(key == this.sensorPositions[sIndex].UMMRID)
					{
						result.Add(sIndex);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Scans in dictionary enumeration order and returns the first sensor number whose UMMRID
		/// equals key, or -1 if none does.
		/// </summary>
		public int GetFirstSensorNr(int key)
		{
			foreach(int sensorNr in this.sensorPositions.Keys)
			{
				if(key == this.sensorPositions[sensorNr].UMMRID)
				{
					return sensorNr;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns every sensor with the given UMMRID, with the first match from GetFirstSensorNr
		/// at the front. Returns an empty list, not null, when there is no match. With IDs 5, 5, 7
		/// on sensors 0, 1, 2, key 5 gives [0, 1] and key 9 gives []. Unlike getListOfUMMRSensors,
		/// a key of -1 is not excluded.
		/// </summary>
		public List<int> getListOfSensorsNr(int key)
		{
			int sensorNr = this.GetFirstSensorNr(key);
			if(this.isValidSensorPosition(sensorNr) == false)
			{
				return new List<int>();
			}
			List<int> result = new List<int>() { sensorNr };
			foreach(int sIndex in this.sensorPositions.Keys)
			{
				if(sIndex != sensorNr)
				{
					if(key == this.sensorPositions[sIndex].UMMRID)
					{
						result.Add(sIndex);
					}
				}
			}
			return result;
		}

		public App.Settings.Module.View.TargetDrawSettings Settings
		{
			get
			{
				return this.settings;
			}
			set
			{
				// Assigning the same instance again does nothing, which avoids subscribing the
				// handler twice.
				if(this.settings == value)
				{
					return;
				}
				// The old object is unsubscribed first so it no longer drives this control after
				// the swap. Assigning null only unsubscribes and leaves the color and camera
				// values as they were.
				if(this.settings != null)
				{
					((App.Settings.BaseSettings)this.settings).PropertyChanged -= this.settings_PropertyChanged;
				}
				this.settings = value;
				if(this.settings != null)
				{
					base.BackgroundColor = this.settings.BackgroundColor;
					// Camera location, direction and up vector are copied into currentView once.
					// Later changes to these settings are not among the names the handler reacts
					// to.
					this.currentView.cameraLocation = this.settings.CameraLocation;
					this.currentView.cameraDirection = this.settings.CameraDirection;
					this.currentView.cameraUpVector = this.settings.CameraUpVector;
					// TimeoutMs is static on GMapProvider, so this value applies to every map
					// provider in the process, not only this control.
					GMap.NET.MapProviders.GMapProvider.TimeoutMs = this.settings.TimeOutWebRequest;
					((App.Settings.BaseSettings)this.settings).PropertyChanged += this.settings_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Only sets a flag; no rendering resources are rebuilt here.
		/// </summary>
		public void ForceSensorBeamRenderingReset()
		{
			this.resetSensorBeamRendering = true;
		}

		/// <summary>
		/// Checks property names in order, and the first match returns. A name that matches nothing
		/// reaches the sender type check at the end and is otherwise ignored.
		/// </summary>
		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "BackgroundColor")
			{
				base.BackgroundColor = this.settings.BackgroundColor;
				this.SetupLegendRendering();
				return;
			}
			// The web timeout is copied only once the background image dialog exists; otherwise
			// this change is dropped.
			if(e.PropertyName == "TimeOutWebRequest")
			{
				if(this.bgiDlg == null)
				{
					return;
				}
				GMap.NET.MapProviders.GMapProvider.TimeoutMs = this.settings.TimeOutWebRequest;
				return;
			}
			if(e.PropertyName == "SensorBeamType")
			{
				this.ForceSensorBeamRenderingReset();
				return;
			}
			// Does the same as a background color change, then resets the view through the menu
			// handler with null arguments.
			if(e.PropertyName == "ImportFinalized")
			{
				base.BackgroundColor = this.settings.BackgroundColor;
				this.SetupLegendRendering();
				this.cmiResetView_Click(null, null);
				return;
			}
			if(e.PropertyName == "GuideLines")
			{
				this.SetUpGuideLineRendering();
				return;
			}
			if(e.PropertyName == "SensorDrawing")
			{
				// -1 is passed to ForceRecalculateSensorBeam here and in the fallback below, and
				// the beam resources are also flagged for reset.
				this.ForceRecalculateSensorBeam(-1, true);
				this.resetSensorBeamRendering = true;
				return;
			}
			if(e.PropertyName == "ShowBackGroundImage")
			{
				// The menu check is updated only when it differs from the setting.
				if(this.cmiBackgroundImage.Checked != this.settings.BackGroundImageSettings.ShowImage)
				{
					this.cmiBackgroundImage.Checked = this.settings.BackGroundImageSettings.ShowImage;
				}
				// Here the image is set up on the UI thread under a wait cursor, and finally
				// restores the previous cursor even if setup throws. The BackGroundImage branch
				// below runs the same setup on a task instead.
				Cursor tempCursor = Cursor.Current;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					this.SetUpBGImageRendering();
				}
				finally
				{
					Cursor.Current = tempCursor;
				}
				this.Invalidate();
				return;
			}
			if(e.PropertyName == "BackGroundImage")
			{
				if(this.cmiBackgroundImage.Checked != this.settings.BackGroundImageSettings.ShowImage)
				{
					this.cmiBackgroundImage.Checked = this.settings.BackGroundImageSettings.ShowImage;
				}
				System.Threading.Tasks.Task.Run(() =>
				{
					this.SetUpBGImageRendering();
				});
				this.Invalidate();
				return;
			}
			if(e.PropertyName == "BackGroundImagePosition")
			{
				this.Invalidate();
				return;
			}
			if(e.PropertyName == "BackGroundImageStretch")
			{
				// Stretching is set up again before the redraw; a position change alone only needs
				// Invalidate.
				this.SetupImageStretching();
				this.Invalidate();
				return;
			}
			// Returns with no action, which also keeps this name away from the sender type
			// fallback at the end.
			if(e.PropertyName == "HostVehicleDimension")
			{
				return;
			}
			if(e.PropertyName == "GridCellWidth" ||
			   e.PropertyName == "GridColor" ||
			   e.PropertyName == "Scaling")
			{
				// The flag is set before UpdateGridRendering is called right away.
				this.resetGridRendering = true;
				this.UpdateGridRendering();
				this.Invalidate();
				return;
			}
			if(e.PropertyName == "HeatMapLegend")
			{
				return;
			}
			// Any other property raised by beam or threshold drawing settings makes all sensor
			// beams recalculate.
			if(sender is App.Settings.Module.View.BeamDrawingSettings ||
			   sender is App.Settings.Module.View.ThresholdDrawingSettings)
			{
				this.ForceRecalculateSensorBeam(-1, true);
				return;
			}
		}

		protected Material material = new Material();

		/// <summary>
		/// Keyed by sensor number. UpdateSensorPositions changes the stored objects in place, and
		/// the lookup methods above read from this table.
		/// </summary>
		protected Dictionary<int, SensorPosition> sensorPositions = new Dictionary<int, SensorPosition>();

		private VertexBuffer gridVertexBuffer;

		private CustomVertex.PositionNormalColored[] gridVertices;

		private VertexBuffer radialGridVertexBuffer;

		private CustomVertex.PositionNormalColored[] radialGridVertices;

		protected CustomVertex.PositionNormalColored[][] sensorBeamVertices;

		protected VertexBuffer[] sensorBeamVertexBuffer;

		private Viewport viewPort = new Viewport();

		private SmartFrame.App.Settings.Module.View.TargetDrawSettings settings;

		/// <summary>
		/// Set by ForceSensorBeamRenderingReset and by some settings changes to mark beam resources
		/// for a rebuild.
		/// </summary>
		protected bool resetSensorBeamRendering;

		protected SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil.LegendRendering legendRendering;

		private bool shiftIsPressed;

		private bool AltIsPressed;

		private bool CtrlIsPressed;

		protected Point locationMouseDown;

		private string actTTText;

		protected bool mouseIsDown;

		private ToolTip toolTip = new ToolTip();

		/// <summary>
		/// -1 until a tooltip position has been stored.
		/// </summary>
		private int lastToolTipX = -1;

		private int lastToolTipY = -1;

		private TargetToDraw lastClickedTarget;

		protected bool doMouseHitMeshTest = true;

		protected float wheelZoom = 0.016666668f;

		protected float maxCamHeight = 5000f;

		private const int dxMagicNumber = -759872593;

		/// <summary>
		/// π/4 radians, which is 45 degrees.
		/// </summary>
		protected float fieldOfView = (float)Math.PI / 4f;

		protected float nearPlane = 1f;

		protected internal CameraAdjustment currentView;

		private Vector3 camDirNorm = Vector3.Empty;

		protected float birdviewHeight = 100f;

		private VideoOverlayHelper lastVideoOverlayHelper;

		/// <summary>
		/// Starts at long.MaxValue rather than zero.
		/// </summary>
		private long lastCameraUpdate = long.MaxValue;

		private IContainer components;

		private ToolStripMenuItem cmiAlarmZone = new ToolStripMenuItem(Properties.Resources.ContextMenu_AlarmZones);

		public ToolStripMenuItem cmiBackgroundImage = new ToolStripMenuItem(Properties.Resources.ContextMenu_BGImage);

		private ToolStripMenuItem cmiSetupBackgroundImage = new ToolStripMenuItem(Properties.Resources.ContextMenu_SetupBGImage);

		private ToolStripMenuItem cmiCameraRanges = new ToolStripMenuItem(Properties.Resources.ContextMenu_CameraRanges);

		private ToolStripMenuItem cmiGuideLines = new ToolStripMenuItem(Properties.Resources.ContextMenu_Guidelines);

		private ToolStripMenuItem cmiRadarBarriers = new ToolStripMenuItem(Properties.Resources.ContextMenu_RadarBarriers);

		private ToolStripMenuItem cmiSensorBeams = new ToolStripMenuItem(Properties.Resources.ContextMenu_SensorBeams);

		private ToolStripMenuItem cmiSensorBeamsLegend = new ToolStripMenuItem(Properties.Resources.disp_ShowLegend);

		protected ToolStripMenuItem cmiShowObjects = new ToolStripMenuItem(Properties.Resources.ContextMenu_ShowObjects);

		protected ToolStripMenuItem cmiShowObjectsOCSpecified = new ToolStripMenuItem(Properties.Resources.ContextMenu_ShowObjects_OCSpecified);

		protected ToolStripMenuItem cmiShowObjectsSensorSpecified = new ToolStripMenuItem(Properties.Resources.ContextMenu_ShowObjects_SensorSpecified);

		protected ToolStripMenuItem cmiShowObjectsProjected = new ToolStripMenuItem(Properties.Resources.cmiShowObjectsProjected);

		private ToolStripMenuItem cmiShowTail = new ToolStripMenuItem(Properties.Resources.ContextMenu_ShowTail);

		private ToolStripMenuItem cmiDisplayType = new ToolStripMenuItem(Properties.Resources.ContextMenu_DisplayType);

		private ToolStripMenuItem cmiDisplayStable = new ToolStripMenuItem(Properties.Resources.enum_DisplayTypes_Stable);

		private ToolStripMenuItem cmiDisplayVehicle = new ToolStripMenuItem(Properties.Resources.enum_DisplayTypes_Vehicle);

		private ToolStripMenuItem cmiDisplayVehicleBearing = new ToolStripMenuItem(Properties.Resources.enum_DisplayTypes_VehicleBearing);

		private ToolStripMenuItem cmiDisplayLocalSpace = new ToolStripMenuItem(Properties.Resources.enum_DisplayTypes_LocalSpace);

		protected ToolStripMenuItem cmiShowSpeedAtObjects = new ToolStripMenuItem(Properties.Resources.cmiShowSpeedAtObjects);

		protected ToolStripMenuItem cmiShowIDAtObjects = new ToolStripMenuItem(Properties.Resources.cmiShowIDAtObjects);

		private ToolStripMenuItem cmiAddEgoSpeedToObjectSpeed = new ToolStripMenuItem(Properties.Resources.cmiAddEgoSpeedToObjectSpeed);

		private ToolStripMenuItem cmiShowDebugLines = new ToolStripMenuItem("Show DebugLines");

		private ToolStripMenuItem cmiShowCrashBarriers = new ToolStripMenuItem(Properties.Resources.cmiShowCrashBarriers);

		private ToolStripMenuItem cmiShowLanes = new ToolStripMenuItem(Properties.Resources.cmiShowLanes);

		private ToolStripMenuItem cmiShowRangeLines = new ToolStripMenuItem(Properties.Resources.cmiShowRangeLines);

		private ToolStripMenuItem cmiPolygons = new ToolStripMenuItem(Properties.Resources.ContextMenu_Polygons);

		private ToolStripMenuItem cmiShowGrid = new ToolStripMenuItem(Properties.Resources.cmiShowGrid);

		private ToolStripMenuItem cmiShowConfirmedTracksOnly = new ToolStripMenuItem("Confirmed Tracks/Lines only");

		private ToolStripMenuItem cmiSuppressDeletedTargets = new ToolStripMenuItem("DelType == 0 only");

		private ToolStripMenuItem cmiHeatMap = new ToolStripMenuItem("Show HeatMap");

		private ToolStripMenuItem cmiDBFFan = new ToolStripMenuItem("Show DBF Fan");

		private ToolStripMenuItem cmiSaveScreenToFile = new ToolStripMenuItem(Properties.Resources.cmiSaveScreenToFile);

		private ToolStripMenuItem cmiCopyScreenToClipboard = new ToolStripMenuItem(Properties.Resources.cmiCopyScreenToClipboard);

		protected ToolStripMenuItem cmiResetView = new ToolStripMenuItem(Properties.Resources.cmiResetView);

		protected bool useSimpleTextureLoaderFromFile = true;

		private object bgiImageTextureLock = new object();

		private int baseGridCellCount = 10;

		protected Dictionary<int, CrashBarrierDrawing> cbLineDrawingList = new Dictionary<int, CrashBarrierDrawing>();

		private List<LegendSprite> objectClassLegendSprites = new List<LegendSprite>();

		private List<LegendText> objectClassLegendTexts = new List<LegendText>();

		private System.Drawing.Font alarmFont = new System.Drawing.Font("Tahoma", 10f, FontStyle.Bold);

		private ToolTip toolTip1;

		private List<Vector3[]> laneLinePoints = new List<Vector3[]>();

		private List<float> laneCurveYValues = new List<float>();

		private List<float> laneCurveXValues = new List<float>();

		private List<float> laneStripeYValues = new List<float>();

		private List<float> laneStripeXValues = new List<float>();

		private List<float> rangeLinesYValues = new List<float>();

		private List<float> rangeLinesXValues = new List<float>();

		private const int MaxVisiblePLE = 2000;

		private Vector3[] stripe = new Vector3[2];

		private VertexBuffer guideLineVertexBuffer;

		private CustomVertex.PositionNormalColored[] guideLineVertices;

		private Texture bgImageTexture;

		private float bgImageHeight;

		private float bgImageWidth;

		private const int MAX_DIM = 16777216;

		private const int MAX_DIV_FACTOR = 2;

		private VertexBuffer bgImageVertexBuffer;

		protected BGImageDialog bgiDlg;

		protected GMap.NET.PointLatLng originPoint;

		protected List<SmartFrame.Generic.Interfaces.DX3D.LineItem> alarmZoneLineItemList = new List<SmartFrame.Generic.Interfaces.DX3D.LineItem>();

		private int numberOfBaseGridsXDir;

		private int numberOfBaseGridsYDir;

		private int gridStartOffsetX;

		private int gridStartOffsetY;

		private Dictionary<string, List<Vector3[]>> polygonList = new Dictionary<string, List<Vector3[]>>();

		/// <summary>
		/// Set before UpdateGridRendering runs after a grid cell width, grid color or scaling
		/// change.
		/// </summary>
		private bool resetGridRendering;

		private int nrGridRings;

		private System.Drawing.Font polygonNameFont = new System.Drawing.Font("Verdana", 8f, FontStyle.Regular);

		protected Material targetMaterial = new Material();

		private Dictionary<TargetToDraw.MeshShapes, Mesh> simpleMeshes = new Dictionary<TargetToDraw.MeshShapes, Mesh>();

		private Dictionary<TargetToDraw.MeshShapes, Mesh> simpleMeshesVideoOverlay = new Dictionary<TargetToDraw.MeshShapes, Mesh>();

		private Dictionary<string, Texture> textureCache = new Dictionary<string, Texture>();

		protected object persistenceListLock = new object();

		private Texture BeamOnPlaneLegendTexture;

		private Sprite BeamOnPlaneLegendSprite;

		private Color lastDrawnObjectColor = Color.Black;

		private Dictionary<int, TargetMap> targetMaps = new Dictionary<int, TargetMap>();

		private CustomVertex.PositionNormalColored[] alertLaneVertices;

		private VertexBuffer alertLaneVertexBuffer;

		protected int maxTargetsInMap = 512;

		private const uint nrStipesMax = 10000u;

		private uint lastNumberOfLanes;

		private float lastLaneStart;

		private float lastLaneEnd;

		private float lastLaneWidth;

		private float lastPosFirstRangeLine;

		private float lastPosLastRangeLine;

		private uint lastNumberRangeLines;

		private bool stipesExcessNotified;

		private List<Color> lastStateColorList;

		protected Dictionary<Point, LineSetting> lastRBLineSettings;

		protected List<AlarmZoneSettings> lastAlarmZoneAreas;

		protected List<CameraRangeSettings> lastCameraRanges;

		private App.Module.View.Alarm lastAlarm;

		private bool showPolygonCaption;

		private Dictionary<string, System.Drawing.Color> polygonColorList;

		/// <summary>
		/// Environment.TickCount counts milliseconds, so this starts ten seconds after the control
		/// is constructed.
		/// </summary>
		private long lastTextureNullCheck = Environment.TickCount + 10000L;

		public Dictionary<int, Texture> BeamOnPlaneTextures = new Dictionary<int, Texture>();

		private Dictionary<SensorBeamTypes, SensorBeamImage> loadedSensorBeamImages = new Dictionary<SensorBeamTypes, SensorBeamImage>();

		private Mesh meshHostVehicleBox;

		private bool meshFilesDoNotExist;

		private ExtendedMaterial[] mtrlCar;

		private Mesh meshCar;

		private Vector3 meshCarBounds;

		private ExtendedMaterial[] mtrlBus;

		private Mesh meshBus;

		private Vector3 meshBusBounds;

		private ExtendedMaterial[] mtrlPedestrian;

		private Mesh meshPedestrian;

		private Vector3 meshPedestrianBounds;

		private ExtendedMaterial[] mtrlBike;

		private Mesh meshBike;

		private Vector3 meshBikeBounds;

		private ExtendedMaterial[] mtrlPickup;

		private Mesh meshPickup;

		private Vector3 meshPickupBounds;

		protected Microsoft.DirectX.Direct3D.Font globalFont;

		protected Line videoOverlayLine;

		private MDXControl.VideoOverlaySpeedDisplay videoOverlaySpeedDisplay;

		private object debugEllipsesLock = new object();

		private Dictionary<int, List<Ellipse>> ellipsesToDraw = new Dictionary<int, List<Ellipse>>();

		private bool targetMapsDisposed;

		private VertexBuffer unitCircleFillingVertexBuffer;

		private CustomVertex.PositionNormalColored[] unitCircleFillingVertices;

		private Vector3[] unitCirlceBorder;

		/// <summary>
		/// 2π stored as a float.
		/// </summary>
		private const float Math_2_PI = 6.2831855f;
	}
}
