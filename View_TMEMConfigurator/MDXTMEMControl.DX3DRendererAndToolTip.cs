/*
 * Renders the configurator's DirectX overlay and manages its single shared WPF tooltip. Overlay
 * owners hand lists of DX3D objects to update, which stores each list under its owner and also
 * indexes every object by its runtime type. RenderDX3D then walks every layer and, for each type
 * in RenderingOrder, passes that type's set to the renderer delegate that InitializeDX3DRenderer
 * registered for it. remove, purge, device-reset and DPI handling keep both indexes consistent.
 * The tooltip's content is rebuilt from settings objects on each hover, and it closes when the
 * mouse moves past a threshold or when a one-shot timer, marshalled back to the UI thread, fires.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Newtonsoft.Json;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.DebugRecorder;
using SmartFrame.Modules.View.TargetDraw.Controls;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using ComboBox = System.Windows.Controls.ComboBox;
using ToolTip = System.Windows.Controls.ToolTip;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;
using WPFHostControl = SmartFrame.Modules.View.TMEMConfigurator.ContextMenus.WPFHostControl;
using Blend = Microsoft.DirectX.Direct3D.Blend;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class MDXTMEMControl : DriveViewMDXControl, IDX3DRenderer, IControlDX3D, IControlUpdateZOrder, IMDXRenderer, IWizardPageMouseInfo
	{

        #region DX3D-Objects stuff

        //behavior as performance ... redraw all objects spec. for instances of a owner
        internal Dictionary<IDX3DDrawable, List<IDX3DObject>> DX3D_Drawables = new Dictionary<IDX3DDrawable, List<IDX3DObject>>();

        //the owner of a given dx3dobject can not be determined as long as the object itself ...
        internal Dictionary<Type, HashSet<IDX3DObject>> DX3D_DisplayList = new Dictionary<Type, HashSet<IDX3DObject>>();
        /// <summary>
        /// Maps an exact runtime type to the Render method of its renderer, which draws one type's
        /// whole set for one layer. RenderDX3D draws a type only when it has both an entry here and
        /// a set in DX3D_DisplayList.
        /// </summary>
        internal Dictionary<Type, Action<HashSet<IDX3DObject>, DX3DLayers>> DX3D_RenderEngine = new Dictionary<Type, Action<HashSet<IDX3DObject>, DX3DLayers>>();
        DX3DLineRenderer dx3DLines;
        DX3DTextRenderer dx3DText;
        DX3DPolygonRenderer dx3DPolygon;
        DX3DImageRenderer dx3DImage;
        DX3DSpriteRenderer dx3DSprite;
        DX3DTextWithBackgroundRenderer dx3DTextB;
        DX3DPointRenderer dx3DPoint; 
        DX3DCoverageRenderer dx3DCoverage;
        
        #endregion

        #region Tooltips D3D12
        /// <summary>
        /// A tooltip already open closes once the mouse moves more than 20 pixels on either axis
        /// from OpenedAt. For example, one opened at (100,100) closes at (121,100) but stays open
        /// at (120,100).
        /// </summary>
        private const int ToolTipMMoveThreshold = 20;
        /// <summary>
        /// Default lifetime in milliseconds for the one-shot closing timer when ShowToolTip gets no
        /// positive dueTime.
        /// </summary>
        private const int ToolTipTimeOut = 10000;
        private ToolTip SharedTTip;
        /// <summary>
        /// Created disarmed (Infinite due time) and re-armed as a one-shot by every
        /// ShowToolTip(Point, int) call. Its callback runs on a thread-pool thread.
        /// </summary>
        private System.Threading.Timer TTClosingTimer;
        /// <summary>
        /// Position where the current tooltip opened. The movement thresholds measure from here,
        /// and reopening while still open leaves it unchanged.
        /// </summary>
        private System.Drawing.Point OpenedAt;
        #endregion

        #region Internal Control States

        internal TMEMConfiguratorForm owningForm;
        internal HoverSelectProxy MouseHoverProxy;
        #region New config proxies
        internal InfoGraphicsProxy InfoGraphics;
        internal RulerProxy DistanceRuler;
        internal AngleRulerProxy AngleRuler;
        internal PowerMeterProxy PowerMeter;
        internal WorldOrientationProxy WorldOrientationTool;
        #endregion

        internal MainPopupControl FlagsAndInfoBox;
        private WPFHostControl FlagsAndInfoBoxWrapper;
        internal PanZoomControl PanZoomBox;
        private HostControl PanZoomBoxWrapper;

        internal View_TMEMConfigurator Master;

        private SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings settings;
        private CameraAdjustment backupAdjustment;
        private bool backupAdjustmentWasSet;
        private const float minDiff = 100f;
        private const float maxDiff = 1000f;
        #endregion

        #region Context Menu

        IContainer components;
        private ContextMenu MainContextMenu;
        MenuItem cmiMainContextMenuStyle;
        MenuItem cmiSensorBeams;
        MenuItem cmiSensorBeamsLegend;
        MenuItem cmiGuideLines;
        MenuItem cmiAlarmZone;
        MenuItem cmiCameraRanges;
        MenuItem cmiRadarBarriers;
        MenuItem cmiShowObjects;
        MenuItem cmiShowObjectsOCSpecified;
        MenuItem cmiShowObjectsSensorSpecified;
        MenuItem cmiShowObjectsProjected;
        MenuItem cmiShowIDAtObjects;
        MenuItem cmiShowSpeedAtObjects;
        MenuItem cmiShowCrashBarriers;
        MenuItem cmiShowLanes;
        MenuItem cmiShowMeasLines;
        MenuItem cmiShowRangeLines;
        MenuItem cmiShowPolygons;
        MenuItem cmiShowStatisticRects;
        MenuItem cmiShowRelays;
        MenuItem cmiShowTriggerPointRanges;
        MenuItem cmiShowTMIBs;
        MenuItem cmiShowCameras;

        MenuItem cmiBackground;
        MenuItem cmiMap;
        MenuItem cmiOverlay;
        MenuItem cmiShowGrid;
        MenuItem cmiShowNorthArrow;
        MenuItem cmiShowXYCenter;
        MenuItem cmiShowRuler;
        MenuItem cmiShowAngleRuler;
        MenuItem cmiShowOrientationTool;
        MenuItem cmiShowPowerMeter;
        MenuItem cmiSaveScreenToFile;
        MenuItem cmiCopyScreenToClipboard;
        MenuItem cmiResetView;
        MenuItem cmiTopology;

        MenuItem[] cmiBeamVisibility;
        Dictionary<StatisticsSettings, MenuItem> cmiStatRectVisibility;

        MenuItem cmiShowTail;
        SliderWithPrefix BeamOpacitySlider;
        ComboBox BeamDrawingMode;
        SliderWithPrefix TailDurationSlider, TailOpacitySlider, TailPersistencySlider, TailZoomSlider;
        MenuItem cmiShowTailDot;

        #endregion

        #region D3D12 Actions (CTORME)


        #endregion

        #region Measurement

        bool lineEndCurrentlySelected = false;
        TargetToDraw ttdLineEnd;
        VirtualMouseHoverProvider virtualHoverProvider;

        private Dictionary<object, List<String2D>> stringsRaw = new Dictionary<object, List<String2D>>();
        private bool resetLineDrawing = false;
        private Dictionary<object, List<Line2D>> linesRaw = new Dictionary<object, List<Line2D>>();
        private Dictionary<float, List<LineToDraw>> linesToDraw = new Dictionary<float, List<LineToDraw>>();
        private List<Line2D> lineList = new List<Line2D>();
        private List<String2D> stringList = new List<String2D>();

        internal LanesRenderer lanesRenderer;
        internal PolygonRenderer polygonRenderer;
        internal TMIBRenderer tmibRenderer;
        internal DescriptedZonesRenderer zonesRenderer;
        internal TriggerRenderer triggerRenderer;
        internal SensorRenderer sensorRenderer;
        internal StatisticsRenderer statisticsRenderer;
        internal CameraRenderer cameraRenderer;

        List<RenderControl> renderControls = null;
        #endregion

        int LastPaintAt = -1;
        Timer RepaintTimer;
        #region MDX Resources - device state

        /// <summary>
        /// MDXTMEMControl.MAX_DIM = 2048;
        /// </summary>
        public const int MAX_DIM = 2048;
        VertexBuffer mapImageVertexBuffer = null;
        Texture mapImageTexture = null;
        SizeF mapImageSize;
        object mapImageTextureLock = new object();
        #endregion

        /// <summary>
        /// Drawn by RenderDX3D after ToWorld is refreshed and before any layered DX3D object.
        /// </summary>
        internal ControlLayer HMIControls;

        #region StyleMenu creator
        public void CreateDialogContextMenu(List<Object> MasterObjects, List<Object> Subjects, OpenContextDialog DialogFactory, System.Drawing.Point At)
        {

            if (MasterObjects == null || MasterObjects.Count == 0)
            {
                // Zero or null masters still open the dialog, with a null master. Control.Invoke
                // runs the factory synchronously on the UI thread.
                Invoke(DialogFactory, (ContextMenu)null, (Object)null, Subjects, At);
                return;
            }
            if (1 == MasterObjects.Count)
            {
                Invoke(DialogFactory, (ContextMenu)null, MasterObjects[0], Subjects, At);
                return;
            }

            // With several masters the user picks one first. The selector menu is built on the UI
            // thread because it creates WPF controls.
            Action<List<Object>, List<Object>, OpenContextDialog> environment = new Action<List<Object>, List<Object>, OpenContextDialog>(CreateMasterSelector);
            Invoke(environment, MasterObjects, Subjects, DialogFactory);
        }

        private void CreateMasterSelector(List<Object> MasterObjects, List<Object> Subjects, OpenContextDialog DialogFactory)
        {
            System.Windows.Controls.ContextMenu iselect = new System.Windows.Controls.ContextMenu();
            // Only SensorSettings entries get a menu item, so other master types are silently left
            // out. With no sensors at all, an empty menu opens.
            foreach (var o in MasterObjects)
            {
                SensorSettings s = o as SensorSettings;
                if (s != null)
                {
                    MenuItem im = new MenuItem();
                    System.Windows.Controls.Label l = new System.Windows.Controls.Label { Content = s.HMIName };
                    //use here custom control with an option to show global sensor
                    l.FontSize = 11;
                    l.Margin = new System.Windows.Thickness(0, 0, -40, 0);
                    im.Header = l;
                    im.IsCheckable = false;
                    im.Icon = null;
                    // Each item's click is handled by its own ContextDialogArgs, which holds the
                    // menu, the chosen sensor, the subjects and the factory for the later dialog
                    // call.
                    im.Click += new ContextDialogArgs(iselect, s, Subjects, DialogFactory).Click;
                    iselect.Items.Add(im);
                }

            }
            iselect.IsOpen = true;
        }

        #endregion

        #region Propeties
        /// <summary>
        /// The direct 3D device used in the this derived MDXPictureBox
        /// </summary>
        public Microsoft.DirectX.Direct3D.Device Device3D
        {
            get { return device; }
        }

        public Microsoft.DirectX.Matrix ToWorld
        {
            get;
            private set;
        }

        /// <summary>
        /// Falls back to globalFont both when no template is given and when the base lookup finds
        /// no matching font, so callers never get null from here unless globalFont is null.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Font GetFont(System.Drawing.Font template)
        {
            if (template != null)
            {
                var mdx_font = base.getFont(template);
                if (mdx_font == null)
                    return globalFont;
                else
                    return mdx_font;
            }
            return globalFont;
        }

        /// <summary>
        /// Pairs with FinalizeRenderTexture around textured quad drawing. It sets anisotropic
        /// filtering, clamped texture addressing so edges don't wrap, standard source-alpha
        /// blending and no lighting.
        /// </summary>
        public void PrepareRenderTexture()
        {
            device.SetTexture(0, null);
            device.VertexFormat = CustomVertex.PositionTextured.Format;
            device.SetSamplerState(0, SamplerStageStates.MagFilter, (int)TextureFilter.Anisotropic);
            device.SetSamplerState(0, SamplerStageStates.MinFilter, (int)TextureFilter.Anisotropic);
            device.SetSamplerState(0, SamplerStageStates.AddressU, (int)TextureAddress.Clamp);
            device.SetSamplerState(0, SamplerStageStates.AddressV, (int)TextureAddress.Clamp);
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            device.RenderState.Lighting = false;
        }

        public void FinalizeRenderTexture()
        {
            // Only the sampler states and the texture are reset here. The alpha-blend, lighting
            // and vertex-format settings from PrepareRenderTexture stay as they are.
            device.SetSamplerState(0, SamplerStageStates.MagFilter, 0);
            device.SetSamplerState(0, SamplerStageStates.MinFilter, 0);
            device.SetSamplerState(0, SamplerStageStates.AddressU, 0);
            device.SetSamplerState(0, SamplerStageStates.AddressV, 0);
            device.SetTexture(0, (BaseTexture)null);
        }

        #endregion

        #region DX3D - DX3DRenderer

        /// <summary>
        /// Creates one renderer per kind of DX3D object and registers its Render as the engine
        /// for that kind; the overlay tools need them before their initDX3D.
        /// </summary>
        private void InitializeDX3DRenderer()
        {
            // Clearing first means a repeated call replaces the renderers and engine entries
            // instead of adding to them.
            disposeDX3dRenderer();
            dx3DLines = new DX3DLineRenderer(this, this);
            dx3DText = new DX3DTextRenderer(this, this);
            dx3DPolygon = new DX3DPolygonRenderer(this, this);
            dx3DImage = new DX3DImageRenderer(this, this);
            dx3DSprite = new DX3DSpriteRenderer(this, this);
            dx3DTextB = new DX3DTextWithBackgroundRenderer(this, this);
            dx3DPoint = new DX3DPointRenderer(this, this);
            dx3DCoverage = new DX3DCoverageRenderer(this, this);
            // Keys are exact types. update indexes objects by GetType(), so an object of a
            // subclass lands in its own display set, which has no engine entry, and is not drawn.
            DX3D_RenderEngine[typeof(DX3DLine)] = dx3DLines.Render;
            DX3D_RenderEngine[typeof(DX3DText)] = dx3DText.Render;
            DX3D_RenderEngine[typeof(DX3DPolygon)] = dx3DPolygon.Render;
            DX3D_RenderEngine[typeof(DX3DImage)] = dx3DImage.Render;
            DX3D_RenderEngine[typeof(DX3DSprite)] = dx3DSprite.Render;
            DX3D_RenderEngine[typeof(DX3DTextWithBackground)] = dx3DTextB.Render;
            DX3D_RenderEngine[typeof(DX3DPoint)] = dx3DPoint.Render;
            DX3D_RenderEngine[typeof(DX3DCoverage)] = dx3DCoverage.Render;
        }

        private void disposeDX3dRenderer()
        {
            DX3D_RenderEngine?.Clear();
            dx3DLines?.Dispose(); dx3DLines = null;
            dx3DText?.Dispose(); dx3DText = null;
            dx3DPolygon?.Dispose(); dx3DPolygon = null;
            dx3DImage?.Dispose(); dx3DImage = null;
            dx3DSprite?.Dispose(); dx3DSprite = null;
            dx3DTextB?.Dispose(); dx3DTextB = null;
            dx3DPoint?.Dispose(); dx3DPoint = null;
        }

        /// <summary>
        /// Restore system resources that were lost during a device reset.
        /// </summary>
        void DX3D_OnDeviceReset()
        {
            // Once the device is reset, all resources need to be restored. 
            // Since we've created our resources in D3DPOOL_DEFAULT, we need to release them before calling Reset() and then recreate them afterward.

            dx3DPoint?.Dispose();
            // Owners holding at least one DX3DImage are collected first and updated afterwards.
            // Calling update while enumerating DX3D_Drawables would change the dictionary
            // mid-enumeration and throw.
            dx3DCoverage?.Dispose();

            //inform dX3d-Drawables about onDeviceReset (some images are lost)
            List<IDX3DDrawable> itsDrawables = new List<IDX3DDrawable>();
            foreach (var drawable in DX3D_Drawables.Keys)
                foreach (var drawObject in DX3D_Drawables[drawable])
                {
                    if (drawObject is DX3DImage)
                    {
                        itsDrawables.Add(drawable);
                        break;
                    }
                }
            foreach (var drawable in itsDrawables)
                update(drawable, null);
        }

        protected override void DX3D_OnDpiChanged()
        {
            base.DX3D_OnDpiChanged();
            // Marks every owner and every object that implements IDX3DRefreshable as dirty, so
            // each is refreshed at the new DPI.
            foreach (var e in DX3D_Drawables.Keys)
            {
                if (e is IDX3DRefreshable refreshable)
                    refreshable.isDirty = true;
                foreach (var e2 in DX3D_Drawables[e])
                    if (e2 is IDX3DRefreshable refreshable2)
                        refreshable2.isDirty = true;
            }
        }

        #endregion

        #region IDX3DRenderer

        public Microsoft.DirectX.Direct3D.Device DX3Ddevice { get { return device; } }
        public Microsoft.DirectX.Direct3D.SwapChain DX3DswapChain { get { return swapChain; } }


        /// <summary>
        /// Returns the stored list itself rather than a copy, or null for an unknown owner.
        /// </summary>
        public List<IDX3DObject> get(IDX3DDrawable owner)
        {
            if (DX3D_Drawables.ContainsKey(owner))
                return DX3D_Drawables[owner];
            return null;
        }

        public bool hasAny(IDX3DDrawable owner)
        {
            return DX3D_Drawables.ContainsKey(owner);
        }

        /// <summary>
        /// purge objects from display list
        /// </summary>
        /// <param name="drawObject"></param>
        private void purge(IDX3DObject drawObject)
        {
            // Removes the object from its per-type set and then disposes it. A failed IDisposable
            // cast (InvalidCastException) or an exception thrown by Dispose is swallowed, so purge
            // never throws for a non-null object.
            if (drawObject == null)
                return;
            Type itsType = drawObject.GetType();
            if (DX3D_DisplayList.ContainsKey(itsType))
                DX3D_DisplayList[itsType].Remove(drawObject);
            try
            {
                ((IDisposable)drawObject).Dispose();
            }
            catch { }
        }

        public void remove(IDX3DDrawable owner, IDX3DObject drawObject)
        {
            // The object is purged even when the owner is unknown, which keeps the per-type
            // display sets free of orphans.
            purge(drawObject);
            if (DX3D_Drawables.ContainsKey(owner))
                DX3D_Drawables[owner].Remove(drawObject);
        }

        public void update(IDX3DDrawable owner, List<IDX3DObject> drawObjects)
        {
            // A null owner with a null list clears everything. A null owner with a non-null list
            // is ignored.
            if (owner == null)
            {
                if (drawObjects != null)
                    return;
                // The keys are copied first because each recursive update removes its owner from
                // DX3D_Drawables, which would break a live enumeration.
                List<IDX3DDrawable> itsKeys = new List<IDX3DDrawable>();
                //erase ALL ...
                foreach (var key in DX3D_Drawables.Keys)
                    itsKeys.Add(key);
                foreach (var key in itsKeys)
                    update(key, null);
                return;
            }
            // The previous objects are disposed before the new list is registered. Callers
            // therefore pass newly built objects, since any instance carried over from the old
            // list would already be disposed when it is registered again.
            List<IDX3DObject> toReplace = get(owner);
            if (toReplace != null)
                foreach (var drawObject in toReplace)
                    purge(drawObject);

            if (drawObjects != null)
            {
                // The list is stored by reference, so later changes a caller makes to it change
                // what get returns but not the per-type sets.
                DX3D_Drawables[owner] = drawObjects;
                foreach (var drawObject in drawObjects)
                {
                    Type itsType = drawObject.GetType();
                    if (!DX3D_DisplayList.ContainsKey(itsType))
                        DX3D_DisplayList[itsType] = new HashSet<IDX3DObject>();
                    DX3D_DisplayList[itsType].Add(drawObject);
                }
            }
            else
                DX3D_Drawables.Remove(owner);
        }


        internal void RenderDX3D()
        {
            System.Windows.Point p0 = new System.Windows.Point(0, 0), p1 = new System.Windows.Point(Width, Height);
            // Maps the screen corners (0,0) and (Width,Height) onto their world positions and
            // derives the matrix exposed as ToWorld. Until the first call, ToWorld holds the
            // all-zero default matrix.
            Generic.Trafo4Param t4p = new Generic.Trafo4Param(p0, ScreenToWorld(p0), p1, ScreenToWorld(p1), true);
            ToWorld = t4p.getDX3DMatrix();

            HMIControls.draw(this);

            // Layers are drawn in enum order from Base up to, but not including, MaxLayer. Within
            // each layer, types are drawn in RenderingOrder.
            for (DX3DLayers layer = DX3DLayers.Base; layer < DX3DLayers.MaxLayer; ++layer)
            {
                // Only the depth buffer is cleared between layers, so each layer draws on top of
                // the earlier ones whatever its depth values, and the colour already drawn is
                // kept.
                device.Clear(ClearFlags.ZBuffer, System.Drawing.Color.Transparent, 1.0f, 0);
                foreach (var type in RenderingOrder)
                    if (DX3D_RenderEngine.ContainsKey(type) && DX3D_DisplayList.ContainsKey(type))
                        DX3D_RenderEngine[type]?.Invoke(DX3D_DisplayList[type], layer);
            }
        }
        #endregion

        #region generic Tooltip creation
        /* Tooltip: As long as no need for additional windows-application specific controls is given, the version asap DataRecorder.MDXPictureBox
         * would be preferrable ... if this could be done with supporting also external stackpanels we could merge to the renbetor version ... 
         */
        ///////////////////////////////////////////////////////////////
        //CreateToolTip, Closing event of ToolTip and MouseMove////////
        ///////////////////////////////////////////////////////////////
        private void InitializeToolTip()
        {
            SharedTTip = new ToolTip();

            // The timer must exist before any ShowToolTip(Point, int) call, and SharedTTip must
            // exist before IsToolTipOpen is read. Both therefore depend on this method having run.
            TTClosingTimer = new System.Threading.Timer(ToolTipClosingCallBack, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            MouseMove += ToolTip_MouseMove;
            SharedTTip.Closed += ToolTip_Closed;
        }

        private void DisposeToolTip()
        {
            // Disposes only the timer. The MouseMove and Closed handlers stay attached to the
            // control and the tooltip.
            if (TTClosingTimer != null)
            {
                TTClosingTimer.Dispose();
                TTClosingTimer = null;
            }
        }

        private void ToolTip_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Clearing the content on close drops the tooltip's reference to the last info
                // panel or string.
                SharedTTip.Content = string.Empty;
            }
            catch { /* issue with self-multithreaded handling of objects of existing windows handle (controls) --> crossthread exceptions */ }
        }

        private void ToolTipClosingCallBack(object p_useless)
        {
            try
            {
                // The timer fires on a thread-pool thread, so the hide is marshalled to the UI
                // thread. Invoke exceptions, such as those thrown once the control handle is gone,
                // are swallowed.
                Invoke(new Action(HideToolTip));
            }
            catch { /* issue with self-multithreaded handling of objects of existing windows handle (controls) --> crossthread exceptions */ }
        }

        private void ToolTip_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            OnMouseMove(e.Location, ToolTipMMoveThreshold);
        }

        private void OnMouseMove(System.Drawing.Point At, int threashold)
        {
            if (IsToolTipOpen)
            {
                //Alternative if not: Token-validation given (exception internal in TMIBTTip ...)
                if (Math.Abs(At.X - OpenedAt.X) > threashold || Math.Abs(At.Y - OpenedAt.Y) > threashold)
                    HideToolTip();
            }
        }

        /// <summary>
        /// OnMouseMove with 100 closes an open tooltip only if At is over 100 pixels from OpenedAt.
        /// Closer calls keep it open and keep OpenedAt. For example, a tooltip opened at (10,10)
        /// and refreshed at (60,10) stays anchored at (10,10), so a later mouse move to (31,10)
        /// closes it.
        /// </summary>
        private void ShowToolTip(System.Drawing.Point At, int dueTime = -1)
        {
            OnMouseMove(At, 100);
            if (!IsToolTipOpen)
                OpenedAt = At;
            SharedTTip.IsOpen = true;
            // Re-arming restarts the countdown, so each call gives the tooltip a full lifetime
            // from now. A non-positive dueTime means ToolTipTimeOut.
            TTClosingTimer.Change((dueTime > 0) ? dueTime : ToolTipTimeOut, System.Threading.Timeout.Infinite);
        }

        internal void HideToolTip()
        {
            // Handling of thrown exception within Close
            // --> mainthread exit anycase ... code within close aborted .....
            // --> problems with movement/scaling ---> numerous Tokenchanged-exceptions/ clockResetter disposed ...
            // Exceptions raised inside the ToolTip are not caught otherwise and would abort the program.
            // This is a known problem in .NET 4.0. There are no workarounds, if your code isn't in a try block, the process will crash.
            try
            {
                // Also called from the timer path after DisposeToolTip, so the null check keeps a
                // late call harmless.
                if (SharedTTip != null)
                    SharedTTip.IsOpen = false;
            }
            catch
            {
                // intercepting exceptions from the user thread representing the tooltip control (restricted access)
            }
        }

        internal bool IsToolTipOpen
        {
            get
            {
                return SharedTTip.IsOpen;
            }
        }

        private void ShowToolTip(List<object> oList, System.Drawing.Point At)
        {
            // An open tooltip is never replaced by hover content here, which keeps it steady while
            // the mouse stays within the threshold.
            if (SharedTTip == null || SharedTTip.IsOpen)
                return;

            List<MeasureZoneSettings> lineToEvaluate = new List<MeasureZoneSettings>();

            StackPanel infoPanelTMEM = new StackPanel();

            // Every entry after the first added one gets a separator in front of it. Entries that
            // add nothing leave the flag unchanged.
            bool addSep = false;
            for (int i = 0; i < oList.Count; i++)
            {
                if (oList[i] is SensorSettings)
                {
                    AddSensor(infoPanelTMEM, oList[i] as SensorSettings, addSep);
                    addSep = true;
                }
                if (oList[i] is TMIBSettings)
                {
                    TMIBSettings itsTMIB = oList[i] as TMIBSettings;
                    //Exclude MOXA and active TMIBs
                    if (!itsTMIB.IsActive || !itsTMIB.IsMoxa)
                    {
                        AddTMIB(infoPanelTMEM, oList[i] as TMIBSettings, addSep);
                        addSep = true;
                    }


                }
                if (oList[i] is ZoneSettings)
                {
                    AddZone(infoPanelTMEM, oList[i] as ZoneSettings, addSep);
                    addSep = true;
                }
                if (oList[i] is PolygonSettings)
                {
                    AddPolygon(infoPanelTMEM, oList[i] as PolygonSettings, addSep);
                    addSep = true;
                }
                // MeasureZoneSettings gathered so far belong to this lane and are cleared
                // afterwards. Measure zones must therefore come before their lane in oList, and
                // any after the last lane are ignored.
                if (oList[i] is LaneSettings)
                {
                    AddLane(infoPanelTMEM, oList[i] as LaneSettings, lineToEvaluate, addSep);
                    addSep = true;
                    lineToEvaluate.Clear();
                }
                if (oList[i] is MeasureZoneSettings)
                {
                    lineToEvaluate.Add(oList[i] as MeasureZoneSettings);
                }
            }

            // The content is assigned even when the panel is empty, but the tooltip only opens
            // when at least one entry was added.
            SharedTTip.Content = infoPanelTMEM;

            if (infoPanelTMEM.Children.Count > 0)
                ShowToolTip(At);
        }

        private void ShowToolTip(SmartFrame.WPF.Controls.IWizardPageMouseInfo pageInfo, System.Drawing.Point At)
        {
            if (SharedTTip == null)
                return;
            if (pageInfo == null)
                return;
            object ele = pageInfo.getMouseInfo(At);
            //if null creation of positioninfo from point ... :)
            if (ele == null)
            {
                // With no info from the page, the tooltip shows placeholder text with the raw
                // coordinates. For example, At (40,75) gives "??? @(40:75)".
                ele = string.Format("??? @({0}:{1})", At.X, At.Y);
            }
            SharedTTip.Content = ele;
            ShowToolTip(At);
        }

        /// <summary>
        /// Replaces any open tooltip. The default dueTime of int.MaxValue milliseconds means the
        /// timer effectively never closes it, so it closes on mouse movement past 20 pixels or on
        /// an explicit HideToolTip.
        /// </summary>
        internal void ShowToolTip(Object content, System.Drawing.Point At, int dueTime = int.MaxValue)
        {
            if (SharedTTip == null || content == null)
                return;
            if (SharedTTip.IsOpen)
                HideToolTip();
            SharedTTip.Content = content;
            ShowToolTip(At, dueTime);
        }

        void AddSensor(StackPanel sp, SensorSettings s, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());
            SensorTTip sTip = new SensorTTip(s);
            sp.Children.Add(sTip);
        }

        void AddTMIB(StackPanel sp, TMIBSettings ts, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());
            TMIBTTip tTip = new TMIBTTip(ts, Settings.TISF.Sensors);
            sp.Children.Add(tTip);
        }

        void AddPolygon(StackPanel sp, PolygonSettings ps, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());
            PolygonTTip pTip = new PolygonTTip(ps, Settings.TISF.Sensors);

            sp.Children.Add(pTip);
        }

        void AddZone(StackPanel sp, ZoneSettings zs, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());
            MZoneTTip zTip = new MZoneTTip(zs, this, Master, false);
            sp.Children.Add(zTip);
        }

        void AddLane(StackPanel sp, LaneSettings ls, List<MeasureZoneSettings> mList, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());

            // With exactly one measure zone, its triggers are listed, or, only if it has none, its
            // statistics. With zero or several zones, a single LaneTTip covers the lane and the
            // whole zone list.
            if (mList.Count == 1)
            {
                if (mList[0].Trigger.Count > 0)
                {
                    // Keys that fail validation are skipped. The first valid key gets no separator
                    // only when it is at index 0, so a valid second entry after an invalid first
                    // one still gets a separator.
                    if (Settings.TISF.validTriggerKey(mList[0].Trigger[0]))
                        AddTrigger(sp, Settings.TISF.Trigger[mList[0].Trigger[0]], mList[0], ls, false);
                    for (int i = 1; i < mList[0].Trigger.Count; i++)
                    {
                        if (Settings.TISF.validTriggerKey(mList[0].Trigger[i]))
                            AddTrigger(sp, Settings.TISF.Trigger[mList[0].Trigger[i]], mList[0], ls, true);
                    }
                }
                else if (mList[0].Statistics.Count > 0)
                {
                    if (Settings.TISF.validStatisticsKey(mList[0].Statistics[0]))
                        AddStatistics(sp, Settings.TISF.Statistics[mList[0].Statistics[0]], mList[0], ls, false);
                    for (int i = 1; i < mList[0].Statistics.Count; i++)
                    {
                        if (Settings.TISF.validStatisticsKey(mList[0].Statistics[i]))
                            AddStatistics(sp, Settings.TISF.Statistics[mList[0].Statistics[i]], mList[0], ls, true);
                    }
                }
            }
            else
            {
                // The list passed here is the caller's lineToEvaluate, which ShowToolTip clears
                // right after this call returns.
                LaneTTip lTip = new LaneTTip(ls, mList, this, false);
                sp.Children.Add(lTip);
            }
        }

        void AddStatistics(StackPanel sp, StatisticsSettings s, MeasureZoneSettings mzs, LaneSettings ls, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());
            StatisticsTTip sTip = new StatisticsTTip(s, mzs, ls, this, false);

            sp.Children.Add(sTip);
        }

        void AddTrigger(StackPanel sp, TriggerSettings ts, MeasureZoneSettings mzs, LaneSettings ls, bool addSep)
        {
            if (addSep)
                sp.Children.Add(new System.Windows.Controls.Separator());

            TriggerTTip tTip = new TriggerTTip(ts, mzs, ls, this, false);

            sp.Children.Add(tTip);
        }
        #endregion
    }
}
