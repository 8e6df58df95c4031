/*
 * Lets the user place and aim a video overlay camera in the TMEM 3D view from a wizard page. The
 * constructor creates one VideoOverlayProxy, and the IsCameraChecked property adds it to or
 * removes it from the control's HMIControls list. Its Execute events write camera position,
 * direction and field of view into the shared VideoOverlayHelper settings and then redraw. A
 * context-menu action opens a single SetupOverlay window near the click, and that window is closed
 * whenever the camera is removed or the page is left. Two subclasses change only navigation: which
 * buddy page applies in a config mode, and whether the page is hidden.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using GMap.NET.WindowsPresentation;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.DebugRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Forms;
using SmartFrame.WPF.Controls;
using Forms = System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class TWDebugRecorder : WizardPage
    {
        /// <summary>
        /// Evaluated on every access, so it follows the settings object the control holds at that
        /// moment; yields null if the control, its settings or the TISF section is missing, and
        /// OnPageEnter relies on it being present.
        /// </summary>
        TISFSettings tisf => TMEMControl?.Settings?.TISF;
        View_TMEMConfigurator Master;
        CameraAddProxy AddCameraCtrl;
        VideoOverlayProxy CameraCtrl;
        GeoToLocalWorldTransform MapTrafo;
        MDXTMEMControl TMEMControl;
        VideoOverlayProxy.Action lastAction= VideoOverlayProxy.Action.Idle;
        /// <summary>
        /// At most one setup window exists at a time; null means none is open.
        /// </summary>
        SetupOverlay SetupOverlay = null;
        /// <summary>
        /// True while CameraCtrl sits in HMIControls, which keeps Addcamera from adding it twice.
        /// </summary>
        bool AddCamera;

        /// <summary>
        /// The proxy is created visible and active, but it is registered with the control only
        /// later, by Addcamera.
        /// </summary>
        public TWDebugRecorder(View_TMEMConfigurator master)
        {
            Master = master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();
            KeyText = Properties.Resources.str_TWDebugRecorder_KeyText;
            Title = Properties.Resources.str_TWDebugRecorder_Title;
            Subtitle = Properties.Resources.str_TWDebugRecorder_Subtitle;
            CameraCtrl = new VideoOverlayProxy(TMEMControl);
            CameraCtrl.Execute += CameraCtrl_Execute;
            CameraCtrl.Visible = true;
            CameraCtrl.Active = true;
        }

        /// <summary>
        /// Handlers are detached before each proxy is disposed so a disposed proxy cannot call back
        /// into this page; the fields are then cleared.
        /// </summary>
        public override void Dispose()
        {
            if (AddCameraCtrl != null)
            {
                AddCameraCtrl.Execute -= AddCameraCtrl_Execute;
                AddCameraCtrl.Dispose();
            }
            AddCameraCtrl = null;
            if (CameraCtrl != null)
            {
                CameraCtrl.Execute -= CameraCtrl_Execute;
                CameraCtrl.Dispose();
            }
            CameraCtrl = null;
            debugRecorderWPF?.Dispose();
            SetupOverlay?.Close();
            SetupOverlay = null;
            Master = null;
        }

        /// <summary>
        /// Defaults to false; every change runs OnPropertyChanged, which adds or removes the camera
        /// proxy.
        /// </summary>
        public static readonly DependencyProperty IsCameraCheckedProperty =
            DependencyProperty.Register("IsCameraChecked", typeof(bool), typeof(TWDebugRecorder), new PropertyMetadata(false, OnPropertyChanged));

        public bool IsCameraChecked
        {
            get => (bool)GetValue(IsCameraCheckedProperty);
            set => SetValue(IsCameraCheckedProperty, value);
        }

        protected static void OnPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so the page is recovered from
            // the source object.
            if (!(source is TWDebugRecorder s))
                return;
            if (s.IsCameraChecked)
                s.Addcamera();
            else
                s.Removecamera();
        }


        /// <summary>
        /// Re-adds the camera if the box was left checked; Addcamera does nothing if it is already
        /// present. MapTrafo is rebuilt on each entry from the current TISF location and map
        /// orientation.
        /// </summary>
        public override void OnPageEnter()
        {
            UpdateAddControl();
            if (IsCameraChecked)
                Addcamera();
            Master.form.MDXControl.Invalidate();
            var p = new GMap.NET.PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);
            MapTrafo = new GeoToLocalWorldTransform(p, tisf.Location.Map.Orientation);
            base.OnPageEnter();
        }

        /// <summary>
        /// Leaves no proxy owned by this page registered in HMIControls and closes any open setup
        /// window.
        /// </summary>
        public override void OnPageLeave()
        {
            Removecamera();
            if (AddCameraCtrl != null)
            {
                AddCameraCtrl.deInitDX3D((IDX3DRenderer)TMEMControl);
                TMEMControl.HMIControls.Remove(AddCameraCtrl);
            }
            SetupOverlay?.Close();
            SetupOverlay = null;
            CameraCtrl.deInitDX3D((IDX3DRenderer)TMEMControl);
            TMEMControl.HMIControls.Remove(CameraCtrl);
            TMEMControl.Invalidate();
            base.OnPageLeave();
        }

        /// <summary>
        /// The Contains check stops repeated page entries from adding the proxy twice or
        /// initialising its DX3D resources again.
        /// </summary>
        private void UpdateAddControl()
        {
            if (AddCameraCtrl == null) return;

            if (!TMEMControl.HMIControls.Contains(AddCameraCtrl))
            {
                TMEMControl.HMIControls.Add(AddCameraCtrl);
                AddCameraCtrl.initDX3D(TMEMControl);
            }
        }

        /// <summary>
        /// Only event args of the proxy's Data type carry an action; any other args are ignored.
        /// </summary>
        private void CameraCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            
            if (e is VideoOverlayProxy.Data)
            {
                var _event = e as VideoOverlayProxy.Data;
                switch (_event.action)
                {
                    case VideoOverlayProxy.Action.SetPosition:
                        // Only X and Y come from the drag; Z keeps its current value. Example:
                        // location (10,20,5) dragged to (30,40) becomes (30,40,5).
                        TMEMControl.Settings.VideoOverlayHelper.CameraLocation = new Microsoft.DirectX.Vector3((float)_event.position.X, (float)_event.position.Y, TMEMControl.Settings.VideoOverlayHelper.CameraLocation.Z);
                        SmartFrame.Generic.PointCalc.getPoint(TMEMControl.WorldToScreen(TMEMControl.Settings.VideoOverlayHelper.CameraLocation));
                        // The direction's X and Y are restored from the values the proxy stored
                        // before the move, keeping the current Z.
                        TMEMControl.Settings.VideoOverlayHelper.CameraDirection = new Microsoft.DirectX.Vector3((float)_event.oldCameraDirectionX, (float)_event.oldCameraDirectionY, TMEMControl.Settings.VideoOverlayHelper.CameraDirection.Z);
                        // Invoke runs the refresh on the window's dispatcher thread so its
                        // controls show the new values; nothing runs when no window is open.
                        SetupOverlay?.Dispatcher?.Invoke(() => { SetupOverlay.UpdateControls(SetupOverlay); });
                        TMEMControl.Settings.VideoOverlayHelper.DirectionChanged = true;
                        TMEMControl.Invalidate();
                        break;
                    case VideoOverlayProxy.Action.SetFieldofView:
                        // The proxy's field-of-view value is stored as given, then the same
                        // refresh and redraw steps follow.
                        TMEMControl.Settings.VideoOverlayHelper.FieldOfView = _event.UpdateFieldofView;
                        SetupOverlay?.Dispatcher?.Invoke(() => { SetupOverlay.UpdateControls(SetupOverlay); });
                        TMEMControl.Settings.VideoOverlayHelper.DirectionChanged = true;
                        TMEMControl.Invalidate();
                        break;
                    case VideoOverlayProxy.Action.ContextMenu:
                        // A second context-menu request brings the existing window forward instead
                        // of opening another.
                        if (SetupOverlay == null)
                        {
                            SetupOverlay = new SetupOverlay(TMEMControl);

                            SetupOverlay.WindowStartupLocation = WindowStartupLocation.Manual;

                            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                            var workingArea = screens[_event.ScreenIndex].WorkingArea;
                            // The click arrives in control client pixels; PointToScreen turns it
                            // into desktop pixels, then DpiScalingToUnit (1 if the control is not
                            // a DirectXBase) converts to WPF units. Example: click (100,50),
                            // control origin (200,300), factor 0.8 gives Left 240, Top 280.
                            System.Drawing.Point screenCoord = new System.Drawing.Point((int)_event.position.X, (int)_event.position.Y);
                            screenCoord = TMEMControl.PointToScreen(screenCoord);
                            var sf = (TMEMControl as DirectXBase)?.DpiScalingToUnit ?? 1;
                            SetupOverlay.Left = sf * screenCoord.X;
                            SetupOverlay.Top = sf * screenCoord.Y;

                            // Lets the WPF window receive keyboard input while it runs beside the
                            // WinForms message loop; the main form becomes its native owner.
                            ElementHost.EnableModelessKeyboardInterop(SetupOverlay);
                            WindowInteropHelper interop = new WindowInteropHelper(SetupOverlay);
                            interop.Owner = MainForm.Instance.Handle;

                            SetupOverlay.Owner = Window.GetWindow(this);
                            SetupOverlay.Show();
                            // The Closed handler clears the field so the next context menu builds
                            // a fresh window.
                            SetupOverlay.Closed += SetupOverlay_Closed;
                        }
                        else
                        {
                            SetupOverlay.Activate();
                        }
                        TMEMControl.Invalidate();
                        break;
                }
                lastAction = _event.action;
            }
        }

        /// <summary>
        /// Runs when the user closes the window and when Removecamera or OnPageLeave call Close; it
        /// unsubscribes so the closed window keeps no reference to this page.
        /// </summary>
        private void SetupOverlay_Closed(object sender, EventArgs e)
        {
            if (SetupOverlay != null)
            {
                SetupOverlay.Closed -= SetupOverlay_Closed;
            }
            SetupOverlay = null;
        }

        /// <summary>
        /// DX3D resources are initialised before the proxy joins HMIControls; the flag makes
        /// repeated calls harmless.
        /// </summary>
        private void Addcamera()
        {
            if (!(AddCamera))
            {
                CameraCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(CameraCtrl);
                AddCamera = true;
                CameraCtrl.Show(AddCamera);
            }
        }

        /// <summary>
        /// Runs unconditionally, even if the camera was never added: it hides the proxy, releases
        /// its DX3D resources, unregisters it and closes the setup window.
        /// </summary>
        private void Removecamera()
        {
            AddCamera = false;
            CameraCtrl.Show(AddCamera);
            CameraCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(CameraCtrl);
            SetupOverlay?.Close();
            SetupOverlay = null;
        }

        /// <summary>
        /// Only a Drop action adds the camera; other actions are ignored.
        /// </summary>
        private void AddCameraCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is CameraAddProxy.Data && (e as CameraAddProxy.Data).action == CameraAddProxy.Action.Drop)
                Addcamera();
        }
    }

    /// <summary>
    /// In installation mode this page is hidden and pairs with IWSensors_Installation; in any other
    /// mode it has no buddy and keeps the base status.
    /// </summary>
    public class TWDebugRecorder_Maintenance : TWDebugRecorder
    {
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;

            return typeof(IWSensors_Installation);
        }

        public TWDebugRecorder_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
        public override NavigationStatus Status
        {
            get
            {
                if (!(((Wizard)Root).ConfigMode is InstallationMode))
                    return base.Status;
                else
                    return NavigationStatus.Hide;
            }
        }
    }    

    /// <summary>
    /// Always hidden from navigation; in tools mode it pairs with the maintenance variant.
    /// </summary>
    public class TWDebugRecorder_Installation : TWDebugRecorder
    {
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;

            return typeof(TWDebugRecorder_Maintenance);
        }

        public TWDebugRecorder_Installation(View_TMEMConfigurator Master) : base(Master) { }

        public override NavigationStatus Status
        {
            get
            {
                return NavigationStatus.Hide;
            }
        }

    }

}
