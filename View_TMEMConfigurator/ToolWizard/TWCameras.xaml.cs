/*
 * Provides the wizard page for placing, selecting, editing and removing cameras in the TISF
 * settings shown by the MDX 3D control, and for attaching cameras to sensors. Four proxies on the
 * 3D control raise Execute events. Those events, along with the page's text boxes, buttons and
 * combo boxes, change CameraSettings objects in tisf, and every change goes through CommitChange
 * to CamManager and the wizard context's undo/redo history. OnPageEnter registers the proxies and
 * subscribes the change handlers, and OnPageLeave undoes that. The shared selection state is
 * selectedCameraKey, with newCamera standing in whenever no valid camera is selected.
 * fillExistingCameras rebuilds the lists and calls Select, which pushes the selected camera's
 * values into the controls through fillData and setToCamera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Forms.Docking;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using SFW = SmartFrame.WPF.Controls.Properties.Resources;
using WinForm = System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
  /// <summary>
  /// Interaktionslogik für TWCameras.xaml
  /// </summary>
  public partial class TWCameras : WizardPage
  {
    #region Fields

    /// <summary>
    /// Resolved again on every access through TMEMControl. The null-conditional chain returns null
    /// when the control or its settings are missing, which includes after Dispose has cleared
    /// TMEMControl.
    /// </summary>
    private TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }

    /// <summary>
    /// Static, so it is shared by every page instance. The static constructor fills it once, and it
    /// serves as the ItemsSource of cbVideoSize.
    /// </summary>
    private static List<VideoSizeDefinition> videoFormat = new List<VideoSizeDefinition>();


    private CameraAddProxy AddCameraCtrl;
    private CameraSelectProxy CameraSelectCtrl;
    private CameraParameterProxy CameraCtrl;
    private SensorSelectProxy SensorSelectCtrl;

    /// <summary>
    /// Returns the camera stored under selectedCameraKey when tisf accepts that key, and otherwise
    /// returns the newCamera placeholder. Callers therefore get an object even when nothing real is
    /// selected, and edits made then land on the placeholder.
    /// </summary>
    private CameraSettings SelectedCamera {
      get {
        if (!tisf.validCameraKey( selectedCameraKey)) {
          return newCamera;
        }
        return tisf.Cameras[selectedCameraKey];
      }
    }

    /// <summary>
    /// Returns false in this class; being virtual, a derived page can report otherwise.
    /// </summary>
    protected virtual bool isToolWizard {
      get { return false; }
    }

    private MDXTMEMControl TMEMControl;
    private View_TMEMConfigurator Master;
    /// <summary>
    /// Holds Master.settings.ShowCameras as it was on page enter, so OnPageLeave can restore it
    /// after forcing cameras visible.
    /// </summary>
    private bool orgShowCameras;

    /// <summary>
    /// The previous CameraParameterProxy event. A later Refresh event commits the kind of change
    /// recorded here.
    /// </summary>
    private CameraParameterProxy.Data lastActionData;

    /// <summary>
    /// Placeholder camera whose Key is set by fillExistingCameras to the next free key. AddCamera
    /// uses it as the template and key source, and it also serves as the "nothing selected" value.
    /// </summary>
    private CameraSettings newCamera = new CameraSettings();

    /// <summary>
    /// Select returns early when asked for this key again. That is why fillExistingCameras resets
    /// it to -1 before reselecting.
    /// </summary>
    private int selectedCameraKey = -1;

    /// <summary>
    /// Bound to lvCameras and kept sorted by channel. UpdateChannelList renumbers VideoChannelID to
    /// match each camera's position.
    /// </summary>
    protected List<CameraSettings> CameraList = new List<CameraSettings>();

    /// <summary>
    /// Reentrancy guard: a RemoveCamera call made while another is running returns immediately.
    /// </summary>
    private bool InsideRemoveCamera;

    /// <summary>
    /// Guard that makes a nested setToCamera call return at once while controls are being filled.
    /// </summary>
    private bool inSetCamera;

    /// <summary>
    /// Matches any run of characters that are not digits, '.', ',' or '-'. For example "12.5" has
    /// no match, while "1e3" matches on 'e'.
    /// </summary>
    private static readonly Regex _regex = new Regex("[^0-9.,-]+"); //regex that matches disallowed text

    /// <summary>
    /// Text for the four status labels; updateInfoLines copies these values into the labels.
    /// </summary>
    public string InfoLine { get; set; } = string.Empty;
    public string WarningLineCurrent { get; set; } = string.Empty;
    public string WarningLineLast { get; set; } = string.Empty;
    public string ErrorLine { get; set; } = string.Empty;

    /// <summary>
    /// At most one pending Delayer exists at a time. delayerLock guards creating it, starting it
    /// and clearing it in its callback.
    /// </summary>
    private Delayer delayer;
    private object delayerLock = new object();

    /// <summary>
    /// True only when this page opened the video window itself, so RestoreVideoViewState hides
    /// nothing the user opened.
    /// </summary>
    private bool videoViewActivated;

    #endregion Fields


    /// <summary>
    /// The order of these Add calls is the order shown in the cbVideoSize dropdown.
    /// </summary>
    static TWCameras() {
      videoFormat.Add(VideoSizeDefinition.VGAx2);
      videoFormat.Add(VideoSizeDefinition.CIF);
      videoFormat.Add(VideoSizeDefinition.QCIF);
      videoFormat.Add(VideoSizeDefinition.VGA);
      videoFormat.Add(VideoSizeDefinition.Max);
    }

    #region Constructors

    /// <summary>
    /// Expects Master.form.MDXControl to be set. The proxies are created and subscribed here but
    /// are only added to the control's HMIControls in OnPageEnter. CameraStatusUpdate is subscribed
    /// here and removed only in Dispose, so status messages keep arriving while the page is not
    /// shown.
    /// </summary>
    public TWCameras(View_TMEMConfigurator Master)
    {
      this.Master = Master;
      this.TMEMControl = Master.form.MDXControl;

      InitializeComponent();

      KeyText = Properties.Resources.str_Cameras_Key;
      Title = Properties.Resources.str_Cameras_Title;
      Subtitle = Properties.Resources.str_Cameras_Subtitle;

      AddCameraCtrl = new CameraAddProxy(TMEMControl);
      AddCameraCtrl.Execute += AddCameraControl_Execute;
      AddCameraCtrl.Visible = true;
      AddCameraCtrl.Active = true;

      CameraSelectCtrl = new CameraSelectProxy(TMEMControl);
      CameraSelectCtrl.Execute += CameraSelectCtrl_Execute;
      CameraSelectCtrl.Visible = true;
      CameraSelectCtrl.Active = true;
      // Sets which ControlPoint states the selection proxy uses for its selected and normal
      // markers.
      CameraSelectCtrl.SelectedState = ControlPoint.States.SselectedMove;
      CameraSelectCtrl.NormalState = ControlPoint.States.SnormalMove;

      CameraCtrl = new CameraParameterProxy(TMEMControl);
      CameraCtrl.Execute += CameraCtrl_Execute;
      CameraCtrl.Visible = true;
      CameraCtrl.Active = true;

      // SelectOnly is set, and SensorSelectCtrl_Execute only reacts to Select actions.
      SensorSelectCtrl = new SensorSelectProxy(TMEMControl) {SelectOnly = true};
      SensorSelectCtrl.Execute += SensorSelectCtrl_Execute;
      SensorSelectCtrl.Visible = true;
      SensorSelectCtrl.Active = true;

      // The items are enum names as strings. cbxInputPin_SelectionChanged parses them back with
      // Enum.Parse, and fillCrossbarSettings selects them by ToString.
      cbxInputPin.Items.Clear();
      foreach (VideoInputPins videoInputPins in Enum.GetValues(typeof(VideoInputPins)))
      {
        this.cbxInputPin.Items.Add(videoInputPins.ToString());
      }
      
      this.cbVideoSize.ItemsSource = videoFormat;
      // VGAx2 is the default until a camera's own Format is shown.
      this.cbVideoSize.SelectedItem = VideoSizeDefinition.VGAx2;

      AddBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create, SmartFrameConfigurator.Properties.Resources.stringCamera);
      RemoveBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove, SmartFrameConfigurator.Properties.Resources.stringCamera);
      lvCameras.ToolTip = new TextBlock() {Text = string.Format(Properties.Resources.ttstr_HMIName, SmartFrameConfigurator.Properties.Resources.stringCamera)};

      Master.CameraStatusUpdate += CameraStatusUpdate;

      clearInfoLines();
    }

    #endregion Constructors


    /// <summary>
    /// Unsubscribes each proxy before disposing it, then disposes the placeholder and drops the
    /// references. base.Dispose runs last, after all page-owned objects are released.
    /// </summary>
    public override void Dispose()
    {
      Master.CameraStatusUpdate -= CameraStatusUpdate;
      if (AddCameraCtrl != null)
      {
        AddCameraCtrl.Execute -= AddCameraControl_Execute;
        AddCameraCtrl.Dispose();
      }
      AddCameraCtrl = null;
      if (SensorSelectCtrl != null)
      {
        SensorSelectCtrl.Execute -= SensorSelectCtrl_Execute;
        SensorSelectCtrl.Dispose();
      }
      SensorSelectCtrl = null;
      if (CameraSelectCtrl != null)
      {
        CameraSelectCtrl.Execute -= CameraSelectCtrl_Execute;
        CameraSelectCtrl.Dispose();
      }
      CameraSelectCtrl = null;

      if (CameraCtrl != null)
      {
        CameraCtrl.Execute -= CameraCtrl_Execute;
        CameraCtrl.Dispose();
      }
      CameraCtrl = null;

      if (newCamera != null) {
        newCamera.Dispose();
      }
      newCamera = null;

      CameraList?.Clear();
      CameraList = null;
      TMEMControl = null;
      Master = null;

      base.Dispose();
    }

    #region Event Handlers

    /// <summary>
    /// Turns Return into a move to the next focusable element, so pressing Return also triggers the
    /// LostFocus handlers that commit edits.
    /// </summary>
    private void Grid_PreviewKeyDown(object sender, KeyEventArgs e) {
      UIElement element = e.OriginalSource as UIElement;
      if (e.Key == Key.Return)
      {
        e.Handled = true;
        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
      }
    }

    /// <summary>
    /// The proxies must be initialized for DX3D before they are added to HMIControls. Event
    /// subscriptions made here are mirrored one for one in OnPageLeave.
    /// </summary>
    public override void OnPageEnter() {
      ((IDX3DImpl) CameraCtrl).initDX3D(TMEMControl);
      TMEMControl.HMIControls.Add(CameraCtrl);

      // The sensor selector and its 3D proxy are only shown when the settings contain sensors; the
      // first sensor is preselected.
      if (tisf.Sensors.Any())
      {
        SensorSelector.Visibility = Visibility.Visible;
        // Setting ItemsSource to null first makes the combo box take the current Values collection
        // instead of keeping a stale binding.
        SensorSelector.ItemsSource = null;
        SensorSelector.ItemsSource = tisf.Sensors.Values;
        SensorSelector.Items.Refresh();
        SensorSelector.SelectedIndex = 0;
        SensorSelectCtrl.Visible = true;
        ((IDX3DImpl) SensorSelectCtrl).initDX3D(TMEMControl);
        TMEMControl.HMIControls.Add(SensorSelectCtrl);
      }
      else
      {
        SensorSelectCtrl.Visible = false;
        SensorSelector.Visibility = Visibility.Hidden;
      }

      // Subscribed after SelectedIndex was set, so the initial preselection does not run
      // SensorSelector_SelectionChanged.
      SensorSelector.SelectionChanged += SensorSelector_SelectionChanged;

      ((IDX3DImpl) AddCameraCtrl).initDX3D(TMEMControl);
      TMEMControl.HMIControls.Add(AddCameraCtrl);

      ((IDX3DImpl) CameraSelectCtrl).initDX3D(TMEMControl);
      TMEMControl.HMIControls.Add(CameraSelectCtrl);

      if (Parent != null && Parent is ScrollViewer)
      {
        (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
      }
      lvCameras.ItemsSource = CameraList;
      lvCameras.SelectedIndex = 0;
      // Passes the first list entry's key, or -1 when the list is empty. fillExistingCameras then
      // picks the first camera, or the placeholder when there are no cameras.
      fillExistingCameras(lvCameras.SelectedItem != null ? ((CameraSettings)lvCameras.SelectedItem).Key : -1);
      Master.form.MDXControl.Invalidate();
      TMEMControl.cameraRenderer.Update();

      // Preselects the first camera model, then overrides it with the last model whose Name
      // contains "branetor" (the Contains check is case-sensitive). Without any models, the
      // selector is hidden and AddCamera falls back to the placeholder as its template.
      cbCamModels.ItemsSource = null;
      if (SettingsManager.Instance.AppSettings.CameraModels.Any())
      {
        cbCamModels.ItemsSource = SettingsManager.Instance.AppSettings.CameraModels;
        cbCamModels.SelectedIndex = 0;
        foreach (var camModel in SettingsManager.Instance.AppSettings.CameraModels)
        {
          if (camModel.Name.Contains("branetor"))
            cbCamModels.SelectedItem = camModel;
        }
        lblCamModels.Visibility = cbCamModels.Visibility = Visibility.Visible;
      }
      else
      {
        lblCamModels.Visibility = cbCamModels.Visibility = Visibility.Collapsed;
        cbCamModels.SelectedIndex = -1;
      }

      // Attaching needs at least one camera and one sensor; the same rule is reapplied after each
      // add and remove.
      btnAttachToSensor.IsEnabled = tisf.Cameras.Any() && tisf.Sensors.Any();

      (Root as Window).KeyDown += Cameras_KeyDown;
      // One handler serves all three sources; PropertyChangedHandler tells the events apart by
      // property name and sender type.
      SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += PropertyChangedHandler;
      TMEMControl.PropertyChanged += PropertyChangedHandler;
      Master.PropertyChanged += PropertyChangedHandler;
      Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.StateUpdate, "TWCameras OnPageEnter");
      
      // Cameras are forced visible while this page is open, and OnPageLeave restores the value
      // saved here.
      orgShowCameras = Master.settings.ShowCameras;
      TMEMControl.Settings.ShowCameras = true;

      base.OnPageEnter();
    }

    /// <summary>
    /// Reverses OnPageEnter: events are unsubscribed, the proxies are deinitialized and removed,
    /// and the polygons are synchronized before ShowCameras is restored.
    /// </summary>
    public override void OnPageLeave() {
      SensorSelector.SelectionChanged -= SensorSelector_SelectionChanged;

      Master.PropertyChanged -= PropertyChangedHandler;
      SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= PropertyChangedHandler;
      (Root as Window).KeyDown -= Cameras_KeyDown;
      TMEMControl.PropertyChanged -= PropertyChangedHandler;

      if (Parent != null && Parent is ScrollViewer)
      {
        (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      }

      // Hides the video window only if this page opened it.
      RestoreVideoViewState();
      Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.StateUpdate, "TWCameras OnPageLeave");

      ((IDX3DImpl) SensorSelectCtrl).deInitDX3D(TMEMControl);
      TMEMControl.HMIControls.Remove(SensorSelectCtrl);

      ((IDX3DImpl) CameraSelectCtrl).deInitDX3D(TMEMControl);
      TMEMControl.HMIControls.Remove(CameraSelectCtrl);

      ((IDX3DImpl) AddCameraCtrl).deInitDX3D(TMEMControl);
      TMEMControl.HMIControls.Remove(AddCameraCtrl);

      ((IDX3DImpl) CameraCtrl).deInitDX3D(TMEMControl);
      TMEMControl.HMIControls.Remove(CameraCtrl);

      // Synchronizes the polygons with the edited TISF settings before the view is redrawn with
      // the original ShowCameras value.
      TISFSettings.SynchronizePolygons(Master.settings, Master.settings.TISF);
      TMEMControl.Settings.ShowCameras = orgShowCameras;
      TMEMControl.Invalidate();

      base.OnPageLeave();
    }

    /// <summary>
    /// Any pending add operation is reset first. On Remove, a key that tisf does not know exists
    /// only in the proxy, so only the proxy entry is deleted and the list's current camera is
    /// reselected; a valid key goes through RemoveCamera.
    /// </summary>
    private void CameraSelectCtrl_Execute(object sender, WinForm.MouseEventArgs e) {
      if (e is CameraSelectProxy.Data) {
        CameraSelectProxy.Data data = e as CameraSelectProxy.Data;
        AddCameraCtrl.ResetAll();
        if (data.action == CameraSelectProxy.Action.Remove) {
          if (!tisf.validCameraKey(data.key)) {
            CameraSelectCtrl.DelCamera(data.key);
            Select((lvCameras.SelectedItem as CameraSettings).Key);
          }
          else {
            RemoveCamera(data.key);
          }
        }
        else if (data.action == CameraSelectProxy.Action.Select) {
          Select(data.key);
        }
      }
    }

    /// <summary>
    /// Drag events change the selected camera directly without committing. A following Refresh
    /// commits once, according to the previous action. For example, several SetAngle events during
    /// a drag and then a Refresh produce a single CommitDirectionChange. SetPosition keeps the
    /// current Z height.
    /// </summary>
    private void CameraCtrl_Execute(object sender, WinForm.MouseEventArgs e) {
      CameraParameterProxy.Data data = e as CameraParameterProxy.Data;
      if (data == null) {
        return;
      }
      CameraSettings camera = SelectedCamera;

      switch (data.action) {
        case CameraParameterProxy.Action.SetAngle:
          camera.CameraPosition.Yaw = data.angle;
          break;

        case CameraParameterProxy.Action.SetPosition:
          camera.CameraPosition.Position = new System.Windows.Media.Media3D.Vector3D(data.position.X, data.position.Y, camera.CameraPosition.Position.Z);
          break;

        case CameraParameterProxy.Action.SetFieldofView:
          camera.CameraPosition.FieldOfView = System.Convert.ToSingle(data.fov);
          break;

        case CameraParameterProxy.Action.Remove:
          RemoveCamera(selectedCameraKey);
          break;
      }

      // Only a Refresh that follows a SetAngle, SetPosition or SetFieldofView action causes a
      // commit; a Refresh after any other action commits nothing.
      if (lastActionData != null && data.action == CameraParameterProxy.Action.Refresh) {
        switch (lastActionData.action) {
          case CameraParameterProxy.Action.SetAngle:
            CommitDirectionChange();
            break;

          case CameraParameterProxy.Action.SetPosition:
            CommitPositionChange();
            break;

          case CameraParameterProxy.Action.SetFieldofView:
            CommitFOVChange();
            break;
        }
      }

      // Stored after the commit check, so the next Refresh looks at this event.
      lastActionData = data;

      TMEMControl.cameraRenderer.Invalidate(camera);
      TMEMControl.Invalidate();
    }

    /// <summary>
    /// Fetch selects the placeholder, which shows an empty editor for the camera about to be
    /// placed. Escape returns to the first listed camera, or to no selection. Drop creates a camera
    /// from the chosen model at the drop point.
    /// </summary>
    void AddCameraControl_Execute(object sender, WinForm.MouseEventArgs e) {
      if (e is CameraAddProxy.Data) {
        CameraAddProxy.Data data = e as CameraAddProxy.Data;
        switch (data.action) {
          case CameraAddProxy.Action.Move:
          case CameraAddProxy.Action.Idle:

            break;

          case CameraAddProxy.Action.Fetch:
            Select(newCamera.Key);
            break;

          case CameraAddProxy.Action.Escape:
            if (lvCameras.Items.EqualsAny()) {
              lvCameras.SelectedIndex = 0;
              Select((lvCameras.SelectedItem as CameraSettings).Key);
            }
            else {
              lvCameras.SelectedIndex = -1;
              Select(-1);
            }
            break;

          case CameraAddProxy.Action.Drop:
            AddCamera(cbCamModels.SelectedItem as ICamItem, data.at);
            break;
        }
      }
    }

    /// <summary>
    /// Selects the picked sensor in the combo box through SensorSelectorSelectedItem, so the attach
    /// state display is not recalculated.
    /// </summary>
    private void SensorSelectCtrl_Execute(object sender, WinForm.MouseEventArgs e) {
      SensorSelectProxy.Data data = e as SensorSelectProxy.Data;
      if (data != null) {
        switch (data.action) {
          case SensorSelectProxy.Action.Select:
            SensorSelectorSelectedItem(tisf.Sensors[data.key]);
            break;
        }
      }
    }

    #endregion

    #region private methods

    /// <summary>
    /// The new camera takes the placeholder's key, which is the next free key, and starts at the
    /// drop point with the default mounting height and pitch. Commit, CamManager registration and
    /// list refresh run only if Master.addCamera actually stored the camera under that key.
    /// </summary>
    private void AddCamera(ICamItem camData, Point at) {
      AppHelpers.StartWait();
      CameraSettings newCam = CameraSettings.Create(camData ?? newCamera);
      newCam.Key = newCamera.Key;
      newCam.CameraPosition.Position = new System.Windows.Media.Media3D.Vector3D(at.X, at.Y, CamPositionSettings.DefMountingHeight);
      newCam.CameraPosition.Pitch = CamPositionSettings.DefPitch;
      
      var key = newCam.Key;
      Master.addCamera(newCam);
      if (tisf.validCameraKey(key))
      {
        // forceReInit is false here; the camera is registered with CamManager separately on the
        // next line.
        CommitChange(newCam, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Properties.Resources.str_Camera, false);
        CamManager.Instance.AddCamera(Master, tisf.Cameras[key]);
        fillExistingCameras(key);
      }
      btnAttachToSensor.IsEnabled = tisf.Cameras.Any() && tisf.Sensors.Any();
      // Called with -1 after every add and remove, while CommitChangedOrder uses 0.
      Master.ForceCameraOrder(-1);
      AppHelpers.EndWait();
    }

    /// <summary>
    /// The placeholder cannot be removed, and nested calls are ignored. The finally block always
    /// ends the wait cursor and clears the guard, even if removal throws.
    /// </summary>
    private void RemoveCamera(int key) {
      if (key == newCamera.Key) {
        return;
      }
      if (InsideRemoveCamera) {
        return;
      }
      try {
        InsideRemoveCamera = true;
        AppHelpers.StartWait();

        CameraSettings cs = tisf.validCameraKey(key) ? tisf.Cameras[key] : null;
        int keyToFetch = -1;

        // Picks the camera to select after removal by scanning every list entry except the last:
        // -1 means nothing picked yet, and -2 means the removed key was seen first. With keys
        // [3,5,7,9], removing 7 gives 3, and removing 3 gives 5. So the result is the first entry
        // unless that is the removed camera, in which case it is the second. With two or fewer
        // entries, it stays -1.
        if (2 < lvCameras.Items.Count) {
          for (int i = 0; i < lvCameras.Items.Count - 1; i += 1) {
            var id = (lvCameras.Items[i] as CameraSettings).Key;
            if (id == key) {
              if (0 <= keyToFetch) {
                break;
              }
              else {
                keyToFetch = -2;
              }
            }
            else {
              if (-1 == keyToFetch) {
                keyToFetch = (lvCameras.Items[i] as CameraSettings).Key;
              }
              if (-2 == keyToFetch) {
                keyToFetch = (lvCameras.Items[i] as CameraSettings).Key;
                break;
              }
            }
          }
        }


        // Committed before removal, while the camera object still exists, so the undo history can
        // capture it.
        if (cs != null) {
          CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, SFW.str_removed, false);
        }
        CamManager.Instance.RemoveCamera(Master, key);
        Master.removeCamera(key);

        // With keyToFetch -1, fillExistingCameras selects the first remaining camera, or the
        // placeholder if none remain.
        fillExistingCameras(keyToFetch);
        btnAttachToSensor.IsEnabled = tisf.Cameras.Any() && tisf.Sensors.Any();
        Master.ForceCameraOrder(-1);
      }
      finally {
        AppHelpers.EndWait();
        InsideRemoveCamera = false;
      }
    }

    /// <summary>
    /// Returns without change when either argument is null or the camera already carries this
    /// sensor's nonzero serial. A sensor without a serial is referenced by its Key instead, which
    /// getAttachedSensor resolves through its key branch.
    /// </summary>
    internal void AttachToSensor(CameraSettings cs, SensorSettings s) {
      if ((cs == null) || (s == null) || (0 < cs.SN && cs.SN == s.SerialNumberAsUInt32)) {
        return;
      }
      cs.SerialNumberAsUInt32 = 0 < s.SerialNumberAsUInt32 ? s.SerialNumberAsUInt32 : Convert.ToUInt32(s.Key);
      setToCamera(cs);
      CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, string.Format("{0} {1}", Properties.Resources.IWZone_btn_AttachTo, s.HMIName), false);
    }

    /// <summary>
    /// Nothing to do for a camera without a serial. The attached sensor is looked up before the
    /// serial is cleared, so its name can still appear in the undo text.
    /// </summary>
    internal void DetachFromSensor(CameraSettings cs) {
      if ((cs == null) || 0 == cs.SN) {
        return;
      }
      SensorSettings ss = getAttachedSensor(cs);
      cs.SerialNumberAsUInt32 = 0;
      setToCamera(cs);
      CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, string.Format("{0} {1}", Properties.Resources.IWZone_btn_DetachFrom, (ss?.HMIName ?? string.Empty)), false);
    }

    /// <summary>
    /// Detaching first means switching sensors records a detach and then an attach in the history.
    /// </summary>
    private void AttachToSensor_Click(object sender, RoutedEventArgs e) {
      DetachFromSensor_Click(sender, e);
      AttachToSensor(SelectedCamera, SensorSelector.SelectedItem as SensorSettings);
    }

    private void DetachFromSensor_Click(object sender, RoutedEventArgs e) {
      if (0 < SelectedCamera.SN) {
        DetachFromSensor(SelectedCamera);
      }
    }

    /// <summary>
    /// Sets the combo box selection with the handler unhooked, so code-driven selection does not
    /// recalculate the attach state.
    /// </summary>
    private void SensorSelectorSelectedItem(SensorSettings ss) {
      SensorSelector.SelectionChanged -= SensorSelector_SelectionChanged;
      SensorSelector.SelectedItem = ss;
      SensorSelector.SelectionChanged += SensorSelector_SelectionChanged;
    }

    /// <summary>
    /// If the user picks the sensor that is already attached, the detach state is shown. Any other
    /// pick shows the attach button for the current camera.
    /// </summary>
    private void SensorSelector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var cb = sender as ComboBox;
      SensorSettings attachedSS = getAttachedSensor(SelectedCamera);
      var selSS = (cb.SelectedItem == attachedSS) ? attachedSS : null;
      fillAttached(selSS, SelectedCamera);
    }

    /// <summary>
    /// Same key returns at once. A valid key is selected in both proxies and shows the parameter
    /// editor. Otherwise the placeholder key is used and the editor and remove button are hidden.
    /// Remove is offered only above MinPolygonNumber cameras, and Add only below MaxPolygonNumber.
    /// </summary>
    private void Select(int key) {
      if (selectedCameraKey == key) {
        return;
      }
      clearInfoLines();
      AppHelpers.StartWait();
      CameraSelectCtrl.Selected = key;
      if (tisf.validCameraKey(key)) {
        CameraCtrl.Selected = selectedCameraKey = key;
        RemoveBtn.Visibility = tisf.Cameras.Count > TMEMControl.Settings.MinPolygonNumber ? Visibility.Visible : Visibility.Collapsed;
        CameraCtrl.Show(true);
      }
      else {
        selectedCameraKey = newCamera.Key;
        RemoveBtn.Visibility = Visibility.Collapsed;
        CameraCtrl.Show(false);
        CameraCtrl.Selected = -1;
      }

      AddBtn.Visibility = tisf.Cameras.Count < TMEMControl.Settings.MaxPolygonNumber ? Visibility.Visible : Visibility.Collapsed;

      fillData();

      // After the controls are filled, the sensor selector is moved to the camera's attached
      // sensor, if it has one.
      SensorSettings attachedSS = getAttachedSensor(SelectedCamera);
      if (attachedSS != null) {
        SensorSelectorSelectedItem(tisf.Sensors[attachedSS.Key]);
      }
      TMEMControl.Invalidate();
      AppHelpers.EndWait();
    }

    /// <summary>
    /// Copies every camera field into the controls. The network and crossbar groups are shown only
    /// for streaming and analog devices respectively.
    /// </summary>
    private void setToCamera(CameraSettings camera) {
      if (inSetCamera)
        return;
      try {
        inSetCamera = true;
        CamName.Text = camera.HMIName;
        CamActive.IsChecked = camera.IsActive;
        txtDeviceName.Text = camera.DeviceName;
        txtVendor.Text = camera.Make.ToString();
        cbVideoSize.SelectedItem = camera.Format;
        fillAttached(camera);

        if (camera.IsStreamingDevice) {
          fillStreamingData(camera);
        }
        else {
          gbNetworkSettings.Visibility = Visibility.Collapsed;
        }

        if(camera.IsAnalogDevice){
          fillCrossbarSettings(camera);
        }
        else {
          gbCrossBarSettings.Visibility = Visibility.Collapsed;
        }

        fillPositionSettings(camera);
      }
      finally {
        inSetCamera = false;
      }
    }

    /// <summary>
    /// Looks up the attached sensor, which can also normalize the camera's serial, and then updates
    /// the buttons.
    /// </summary>
    private void fillAttached(CameraSettings camera) {
      fillAttached(getAttachedSensor(camera), camera);
    }

    private void fillAttached(SensorSettings attachedSensor, CameraSettings camera) {
      if (attachedSensor != null) {
        btnAttachToSensor.Visibility = Visibility.Collapsed;
        btnDetachFromSensor.Visibility = Visibility.Visible;
        camera.Update(attachedSensor);
        // The serial is shown as 8 uppercase hex digits, for example 6699 becomes "00001A2B"; it
        // is left empty when the sensor's serial is 0.
        txtSN.Text = 0 != attachedSensor.SerialNumberAsUInt32 ? camera.SN.ToString("X08") : string.Empty;
      }
      else {
        btnAttachToSensor.Visibility = Visibility.Visible;
        btnDetachFromSensor.Visibility = Visibility.Collapsed;
        txtSN.Text = Properties.Resources.str_NotAvailable;
      }
    }

    /// <summary>
    /// The placeholder's SettingsList is cleared and it gets the next free key. selectedCameraKey
    /// is set to -1 so Select cannot short-circuit. A negative key becomes the first camera in
    /// tisf.Cameras.Values order. An exception while rebuilding is caught and ignored, so Select
    /// still runs.
    /// </summary>
    private void fillExistingCameras(int key) {
      try {
        newCamera.SettingsList.Clear();
        newCamera.Key = TISFSettings.findNextKey(tisf.Cameras.Keys);
        selectedCameraKey = -1;
        CameraSelectCtrl.Reset();
        foreach (CameraSettings cam in tisf.Cameras.Values) {
          if (key < 0) {
            key = cam.Key;
          }
          CameraSelectCtrl.AddCamera(cam.Key);
        }
        UpdateChannelList();
      }
      catch {
      }
      // With no cameras, the placeholder key fails validCameraKey, so Select takes its "no camera"
      // branch.
      Select(key < 0 ? newCamera.Key : key);
    }

    /// <summary>
    /// Setting lvCameras.SelectedItem raises OnlvSelectionChanged, whose Select call returns early
    /// because selectedCameraKey already holds that key.
    /// </summary>
    private void fillData() {
      CameraSettings camera = SelectedCamera;
      if (camera == newCamera) {
        lvCameras.SelectedIndex = -1;
      }
      else {
        lvCameras.SelectedItem = camera;
      }
      setToCamera(camera);
    }

    /// <summary>
    /// The authentication expander opens only when a user name is set. The protocol button shows
    /// the protocol a click will switch to: RTSP_UDP or RTSP_TCP show TISF_UDP, and TISF_UDP shows
    /// RTSP_TCP. Any other protocol leaves the caption unchanged.
    /// </summary>
    private void fillStreamingData(CameraSettings camera)
    {
      gbNetworkSettings.Visibility = Visibility.Visible;
      expAuthentication.IsExpanded = !string.IsNullOrWhiteSpace(camera.UserName);
      txtUserName.Text = camera.UserName;
      txtPassword.Text = camera.Password;
      txtPath.Text = camera.Path;
      IPAddress.IPAddress = camera.NetworkAddress.AsIPAddress;
      // Convert.ToUInt16 throws an OverflowException for a port outside 0 to 65535.
      IPAddress.Port = Convert.ToUInt16(camera.Port);
      txtConnection.Text = camera.Connection;

      switch (camera.Protocol)
      {
        case Streaming.RTSP_UDP:
        case Streaming.RTSP_TCP:
          btnProtocoll.Content = Streaming.TISF_UDP.ToString();
          break;
        case Streaming.TISF_UDP:
          btnProtocoll.Content = Streaming.RTSP_TCP.ToString();
          break;
      }
    }

    /// <summary>
    /// The pin is selected by its enum name, which matches the strings the constructor put into
    /// cbxInputPin.
    /// </summary>
    private void fillCrossbarSettings(CameraSettings camera)
    {
      if (camera.IsAnalogDevice)
      {
        gbCrossBarSettings.Visibility = Visibility.Visible;
      }

      cbxInputPin.SelectedItem = camera.InputPin.ToString();
    }

    private void fillPositionSettings(CameraSettings camera) {
      gbCamOrientation.Header = string.Format(" {0} {1} ", Properties.Resources.str_Orientation, HMIUnitConverter.angleConverterCoarseDeg.UnitTextEmbraced);
      fillPosition(camera);
      fillAngles(camera);
      fillScaling(camera);
    }

    /// <summary>
    /// Values use the length/height unit converter. Position fields are read-only for an assigned
    /// camera, and the step buttons check the same flag.
    /// </summary>
    private void fillPosition(CameraSettings camera) {
      gbCamPosition.Header = string.Format(" {0} {1} ", Properties.Resources.str_Position, HMIUnitConverter.lengthHeightConverter.UnitTextEmbraced);
      txtCamPosX.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.X);
      txtCamPosY.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.Y);
      txtCamPosZ.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.Z);
      txtCamPosX.IsEnabled = txtCamPosY.IsEnabled = txtCamPosZ.IsEnabled = !camera.IsAssigned;
    }

    /// <summary>
    /// Yaw and field of view use coarse degrees, and pitch uses plain degrees. Field of view stays
    /// editable for assigned cameras.
    /// </summary>
    private void fillAngles(CameraSettings camera) {
      txtAzimuth.Text = HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(camera.CameraPosition.Angles.Yaw.Deg);
      txtElevation.Text = HMIUnitConverter.angleConverterDeg.ConvertToString(camera.CameraPosition.Angles.Pitch.Deg);
      txtFieldOfView.Text = HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(camera.CameraPosition.FieldOfView);
      txtAzimuth.IsEnabled = txtElevation.IsEnabled = !camera.IsAssigned;
    }

    /// <summary>
    /// "F2" always shows two decimals, so 1.5 appears as "1.50" with the culture's decimal
    /// separator.
    /// </summary>
    private void fillScaling(CameraSettings camera) {
      txtScalingX.Text = camera.CameraPosition.Scaling.X.ToString("F2");
      txtScalingY.Text = camera.CameraPosition.Scaling.Y.ToString("F2");
      txtScalingZ.Text = camera.CameraPosition.Scaling.Z.ToString("F2");
    }


    /// <summary>
    /// Queued with BeginInvoke so it runs on the UI thread whatever thread calls it. Each label is
    /// collapsed when its text is empty or whitespace.
    /// </summary>
    private void updateInfoLines() {
      this.Dispatcher.BeginInvoke(
        new Action(() => {
          lblWarningLast.Content = WarningLineLast;
          lblWarningCurr.Content = WarningLineCurrent;
          lblInfo.Content = InfoLine;
          lblError.Content = ErrorLine;
          lblInfo.Visibility = string.IsNullOrWhiteSpace(lblInfo.Content as string) ? Visibility.Collapsed : Visibility.Visible;
          lblWarningLast.Visibility = string.IsNullOrWhiteSpace(lblWarningLast.Content as string) ? Visibility.Collapsed : Visibility.Visible;
          lblWarningCurr.Visibility = string.IsNullOrWhiteSpace(lblWarningCurr.Content as string) ? Visibility.Collapsed : Visibility.Visible;
          lblError.Visibility = string.IsNullOrWhiteSpace(lblError.Content as string) ? Visibility.Collapsed : Visibility.Visible;
        }));
    }

    #endregion private methods

    #region GUI Event Handlers

    /// <summary>
    /// Delete on the window removes the selected camera; when the placeholder is selected,
    /// RemoveCamera ignores it.
    /// </summary>
    private void Cameras_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Delete) {
        RemoveCamera(selectedCameraKey);
      }
    }

    private void RemoveBtn_Click(object sender, RoutedEventArgs e) {
      RemoveCamera(selectedCameraKey);
    }

    /// <summary>
    /// Uses the same Drop path as the add proxy, at the world point under the center of the 3D
    /// control.
    /// </summary>
    private void AddBtn_Click(object sender, RoutedEventArgs e) {
      CameraAddProxy.Data data = new CameraAddProxy.Data();
      data.at = TMEMControl.ScreenToWorld(new Point(TMEMControl.Width / 2.0, TMEMControl.Height / 2.0));
      data.action = CameraAddProxy.Action.Drop;
      AddCameraControl_Execute(sender, data);
    }

    /// <summary>
    /// Clearing the selection yields null and is ignored; otherwise selection follows the list.
    /// </summary>
    private void OnlvSelectionChanged(object sender, SelectionChangedEventArgs e) {
      CameraSettings cam = lvCameras.SelectedItem as CameraSettings;
      if (cam != null) {
        Select(cam.Key);
      }
    }

    /// <summary>
    /// Makes the same hardware reinit call that CommitChange makes when forceReInit is true.
    /// </summary>
    private void OnReinit(object sender, RoutedEventArgs e) {
      CamManager.Instance.UpdateCamera(Master, null, "ReInitHW");
    }

    /// <summary>
    /// Each field commits both on LostFocus and on Return. AssignValue parses the text into the
    /// named property, and a commit happens only when it returns true.
    /// </summary>
    private void OnPosXInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Position.X", txtCamPosX.Text))
        CommitPositionChange();
    }

    /// <summary>
    /// True when the text contains no character outside digits, '.', ',' and '-'.
    /// </summary>
    private static bool IsTextAllowed(string text)
    {
      return !_regex.IsMatch(text);
    }


    private void PosXInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Position.X", txtCamPosX.Text))
        CommitPositionChange();
    }

    private void OnPosYInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Position.Y", txtCamPosY.Text))
        CommitPositionChange();
    }

    private void PosYInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Position.Y", txtCamPosY.Text))
        CommitPositionChange();
    }

    private void OnPosZInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Position.Z", txtCamPosZ.Text))
        CommitPositionChange();
    }

    private void PosZInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Position.Z", txtCamPosZ.Text))
        CommitPositionChange();
    }

    private void OnScalXInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.X", txtScalingX.Text))
        CommitScalingChange();
    }

    private void ScalXInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.X", txtScalingX.Text))
        CommitScalingChange();
    }

    private void OnScalYInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.Y", txtScalingY.Text))
        CommitScalingChange();
    }

    private void ScalYInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.Y", txtScalingY.Text))
        CommitScalingChange();
    }

    private void OnScalZInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.Z", txtScalingZ.Text))
        CommitScalingChange();
    }

    private void ScalZInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Scaling.Z", txtScalingZ.Text))
        CommitScalingChange();
    }

    private void OnFOVInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("FieldOfView", txtFieldOfView.Text))
        CommitFOVChange();
    }

    private void FOVInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("FieldOfView", txtFieldOfView.Text))
        CommitFOVChange();
    }

    private void OnYawInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Yaw", txtAzimuth.Text))
        CommitDirectionChange();
    }

    private void YawInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Yaw", txtAzimuth.Text))
        CommitDirectionChange();
    }

    private void OnPitchInputLostFocus(object sender, RoutedEventArgs e) {
      if (SelectedCamera.CameraPosition.AssignValue("Pitch", txtElevation.Text))
        CommitDirectionChange();
    }

    private void PitchInput_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      if (SelectedCamera.CameraPosition.AssignValue("Pitch", txtElevation.Text))
        CommitDirectionChange();
    }

    /// <summary>
    /// Blocks typed characters that IsTextAllowed rejects.
    /// </summary>
    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !IsTextAllowed(e.Text);
    }

    /// <summary>
    /// The step buttons call AssignValue with a direction flag: true for up and false for down.
    /// Position and orientation steps are skipped for assigned cameras, matching the disabled text
    /// boxes.
    /// </summary>
    private void btnUpCamPosXClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.X", true, false);
        CommitPositionChange();
      }
    }

    private void btnDownCamPosXClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.X", false, false);
        CommitPositionChange();
      }
    }

    private void btnUpCamPosYClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.Y", true, false);
        CommitPositionChange();
      }
    }

    private void btnDownCamPosYClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.Y", false, false);
        CommitPositionChange();
      }
    }

    private void btnUpCamPosZClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.Z", true, false);
        CommitPositionChange();
      }
    }

    private void btnDownCamPosZClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Position.Z", false, false);
        CommitPositionChange();
      }
    }

    private void btnDownYawClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Yaw", false, false);
        CommitDirectionChange();
      }
    }

    private void btnUpYawClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Yaw", true, false);
        CommitDirectionChange();
      }
    }

    private void btnUpElevationClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Pitch", true, false);
        CommitDirectionChange();
      }
    }

    private void btnDownElevationClick(object sender, RoutedEventArgs e) {
      if (!SelectedCamera.IsAssigned) {
        SelectedCamera.CameraPosition.AssignValue("Pitch", false, false);
        CommitDirectionChange();
      }
    }

    /// <summary>
    /// Scaling and field of view steps have no IsAssigned check and always commit.
    /// </summary>
    private void btnUpScalingXClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.X", true, false);
      CommitScalingChange();
    }

    private void btnDownScalingXClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.X", false, false);
      CommitScalingChange();
    }

    private void btnUpScalingYClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.Y", true, false);
      CommitScalingChange();
    }

    private void btnDownScalingYClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.Y", false, false);
      CommitScalingChange();
    }

    private void btnUpScalingZClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.Z", true, false);
      CommitScalingChange();
    }

    private void btnDownScalingZClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("Scaling.Z", false, false);
      CommitScalingChange();
    }

    private void btnUpFOVClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("FieldOfView", true, false);
      CommitFOVChange();
    }

    private void btnDownFOVClick(object sender, RoutedEventArgs e) {
      SelectedCamera.CameraPosition.AssignValue("FieldOfView", false, false);
      CommitFOVChange();
    }

    #region streaming

    /// <summary>
    /// IP address and port edits are debounced through DelayedUpdate instead of being committed on
    /// each change.
    /// </summary>
    private void IPAddress_IPAddressChanged(object sender, RoutedEventArgs e) {
      DelayedUpdate(sender);
    }

    private void IPAddress_PortChanged(object sender, RoutedEventArgs e) {
      DelayedUpdate(sender);
    }

    /// <summary>
    /// Further changes while a Delayer is pending call Start on that same Delayer. Its callback
    /// reads SelectedCamera when it fires and clears the delayer, so the next edit creates a new
    /// one. On the UI thread it hooks SelectedCamera_PropertyChanged only around the two
    /// assignments, so exactly those changes commit.
    /// </summary>
    private void DelayedUpdate(object sender) {
      lock (delayerLock) {
        if (delayer == null) {
          IPAddressBox ipb = sender as IPAddressBox;
          delayer = new Delayer(1000, ipb, o => {
            lock (delayerLock) {
              CameraSettings cam = SelectedCamera;

              this.Dispatcher.BeginInvoke(new Action(() => {
                if (cam == null) {
                  return;
                }
                cam.PropertyChanged += SelectedCamera_PropertyChanged;
                cam.NetworkAddress = new NetworkAddress(IPAddress.IPAddress);
                cam.Port = IPAddress.Port;
                cam.PropertyChanged -= SelectedCamera_PropertyChanged;
              }));
              delayer = null;
            }
          });
        }
        delayer.Start();
      }
    }

    /// <summary>
    /// Commits with hardware reinit when the address, port or path changes. It is subscribed only
    /// around those assignments, in DelayedUpdate and ChangePath.
    /// </summary>
    private void SelectedCamera_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (EventHelper.IsProperty(e, "NetworkAddress", "Port", "Path")) {
        CameraSettings cs = sender as CameraSettings;
        CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Generic.Properties.Resources.disp_URL + " " + cs.Connection, true);
      }
    }

    private void txtPath_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      ChangePath();
    }

    private void txtPath_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return) {
        return;
      }
      e.Handled = true;

      ChangePath();
    }

    /// <summary>
    /// An unchanged path does nothing. Otherwise the temporary subscription turns the assignment
    /// into a commit.
    /// </summary>
    private void ChangePath() {
      var cs = SelectedCamera;
      if (string.Equals(cs.Path, txtPath.Text)) {
        return;
      }
      cs.PropertyChanged += SelectedCamera_PropertyChanged;
      cs.Path = txtPath.Text;
      cs.PropertyChanged -= SelectedCamera_PropertyChanged;
    }

    /// <summary>
    /// Both checking and unchecking commit, and the undo text says which one it was.
    /// </summary>
    private void CamActive_Checked(object sender, RoutedEventArgs e)
    {
      var cs = SelectedCamera;
      cs.IsActive = CamActive.IsChecked.Value;
      CommitChange(cs, new CompareTISFResult { HasEqualCameras = false }, cs.IsActive ? SFW.str_Activated : SFW.str_Deactivated, false);
    }

    private void txtUserName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      ChangeUserName();
    }

    private void txtUserName_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;
      ChangeUserName();
    }

    /// <summary>
    /// An empty or whitespace user name also clears the password. The undo text shows "****" only
    /// when a password remains.
    /// </summary>
    private void ChangeUserName() {
      var cs = SelectedCamera;
      cs.UserName = txtUserName.Text;
      if (string.IsNullOrWhiteSpace(cs.UserName)) {
        cs.Password = txtPassword.Text = string.Empty;
      }
      CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Generic.Properties.Resources.cat_Authentication + "(" + cs.UserName + (string.IsNullOrWhiteSpace(cs.Password) ? string.Empty : ":****") + ")", true);
    }

    private void txtPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      ChangePassword();
    }

    private void txtPassword_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key != Key.Return)
        return;
      e.Handled = true;

      ChangePassword();
    }

    private void ChangePassword() {
      var cs = SelectedCamera;
      cs.Password = txtPassword.Text;
      CommitChange(cs, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Generic.Properties.Resources.cat_Authentication + "(" + cs.UserName + (string.IsNullOrWhiteSpace(cs.Password) ? string.Empty : ":****") + ")", true);
    }


    /// <summary>
    /// Ignored for the placeholder, for no selection and for the pin the camera already has. The
    /// last check also stops the echo when setToCamera selects the current pin.
    /// </summary>
    private void cbxInputPin_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      string pin = cbxInputPin.SelectedItem as string;
      if (!tisf.validCameraKey(SelectedCamera.Key) || pin == null || SelectedCamera.InputPin.ToString().Equals(pin))
        return;
      SelectedCamera.InputPin = (VideoInputPins)Enum.Parse(typeof(VideoInputPins), pin);
      CommitChange(SelectedCamera, new CompareTISFResult { HasEqualCameras = false }, SFW.str_New + " " + Generic.Properties.Resources.disp_VideoInputPin, true);
    }

    /// <summary>
    /// Returns without change for the placeholder or for a camera without StreamingIfc. The new
    /// protocol is read from the button caption set by fillStreamingData, and the device name and
    /// port are reset to that protocol's defaults. The button is disabled during the change and
    /// always re-enabled afterwards.
    /// </summary>
    private void btnProtocoll_Click(object sender, RoutedEventArgs e) {
      if (!tisf.validCameraKey(SelectedCamera.Key) || SelectedCamera.StreamingIfc == null) {
        return;
      }
      var btn = sender as UIElement;
      if (btn != null) {
        btn.IsEnabled = false;
      }
      try {
        Streaming prot = Streaming.TISF_UDP.ToString().Equals(btnProtocoll.Content as string) ? Streaming.TISF_UDP : Streaming.RTSP_TCP;
        SelectedCamera.Protocol = prot;
        SelectedCamera.DeviceName = CamManagerUtil.DefaultDeviceName(prot);
        SelectedCamera.Port = CamManagerUtil.DefaultPort(prot, SelectedCamera.Make);
        CommitChange(SelectedCamera, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Generic.Properties.Resources.disp_URL + " " + SelectedCamera.Connection, true);
      }
      finally {
        if (btn != null) {
          btn.IsEnabled = true;
        }
      }
    }

    /// <summary>
    /// Commits on every text change while a real camera is selected. The handler itself does not
    /// copy the text into the camera.
    /// </summary>
    private void OnCameraTextChanged(object sender, TextChangedEventArgs e) {
      if (!tisf.validCameraKey(SelectedCamera.Key)) {
        return;
      }
      CommitChange(SelectedCamera, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + Properties.Resources.str_Name, false);
      TMEMControl.Invalidate();
    }

    /// <summary>
    /// Skips the placeholder and the format the camera already has, so setToCamera selecting the
    /// current format commits nothing.
    /// </summary>
    private void cbVideoSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (!tisf.validCameraKey(SelectedCamera.Key) || SelectedCamera.Format.Equals(cbVideoSize.SelectedItem)) {
        return;
      }
      SelectedCamera.Format = (VideoSizeDefinition)cbVideoSize.SelectedItem;
      CommitChange(SelectedCamera, new CompareTISFResult {HasEqualCameras = false}, SFW.str_New + " " + SFW.str_Size, true);
    }

    private void OnOpenVideo(object sender, RoutedEventArgs e) {
      SetVideoViewState();
    }

    #region Channel Management

    /// <summary>
    /// The ListView is unbound while the list is rebuilt and rebound afterwards, because
    /// List&lt;T&gt; raises no change notifications. After sorting, channels are renumbered by
    /// position; for example 2, 5, 9 become 0, 1, 2. With sortOnly, the swapped channel IDs decide
    /// the new order.
    /// </summary>
    private void UpdateChannelList(bool sortOnly = false)
    {
      lvCameras.ItemsSource = null;
      if (!sortOnly)
      {
        CameraList.Clear();
        foreach (CameraSettings cam in tisf.Cameras.Values)
        {
          CameraList.Add(cam);
        }
      }
      CameraList.Sort(TISFSettings.CompareCamerasByChannel);
      for (int i = 0; i < CameraList.Count; i += 1)
      {
        CameraList[i].VideoChannelID = i;
      }
      lvCameras.ItemsSource = CameraList;

    }

    /// <summary>
    /// Swaps channel IDs with the previous entry, and the resort moves the camera up one place. For
    /// example, with channels 0, 1, 2 and the camera at index 2, the camera takes 1 and its
    /// neighbor takes 2. IndexOf returns -1 for the placeholder, so nothing happens then.
    /// </summary>
    private void UpBtn_Click(object sender, RoutedEventArgs e)
    {
      CameraSettings cam = SelectedCamera;
      int i = CameraList.IndexOf(cam);
      if (i > 0)
      {
        int c = cam.VideoChannelID;
        cam.VideoChannelID = CameraList[i - 1].VideoChannelID;
        CameraList[i - 1].VideoChannelID = c;
        CommitChangedOrder(cam);
      }
    }

    /// <summary>
    /// The mirror of UpBtn_Click. The i &gt;= 0 check excludes the placeholder, which is not in the
    /// list.
    /// </summary>
    private void DownBtn_Click(object sender, RoutedEventArgs e)
    {
      CameraSettings cam = SelectedCamera;
      int i = CameraList.IndexOf(cam);
      if ((i >= 0) && ((CameraList.Count - 1) > i))
      {
        int c = cam.VideoChannelID;
        cam.VideoChannelID = CameraList[i + 1].VideoChannelID;
        CameraList[i + 1].VideoChannelID = c;
        CommitChangedOrder(cam);
      }
    }

    /// <summary>
    /// Reorders without reloading from tisf, reselects the moved camera and passes 0 to
    /// Master.ForceCameraOrder.
    /// </summary>
    private void CommitChangedOrder(CameraSettings cam)
    {
      UpdateChannelList(true);
      lvCameras.SelectedItem = cam;
      Master.ForceCameraOrder(0);
    }

    #endregion

    #endregion

    #endregion GUI Event Handlers

    /// <summary>
    /// Clears all four status texts and hides their labels.
    /// </summary>
    private void clearInfoLines() {
      WarningLineLast = WarningLineCurrent = ErrorLine = InfoLine = string.Empty;
      updateInfoLines();
    }

    #region Event handling
    /// <summary>
    /// Ignores messages for other cameras; a message without a camera applies to the current page.
    /// Off clears everything. A warning shifts the current warning to last, so after "A" then "B"
    /// the labels show last "A" and current "B".
    /// </summary>
    private void CameraStatusUpdate(object sender, Tuple<ICamItem, string, SwitchLevel> e)
    {
      if (e.Item1 != null && SelectedCamera.Key != e.Item1.Key)
        return;

      switch (e.Item3)
      {
        case SwitchLevel.Off:
          clearInfoLines();
          return;

        case SwitchLevel.Info:
        case SwitchLevel.Verbose:
          InfoLine = e.Item2;
          break;

        case SwitchLevel.Warning:
          WarningLineLast = WarningLineCurrent;
          WarningLineCurrent = e.Item2;
          break;

        case SwitchLevel.Error:
        case SwitchLevel.StopError:
          ErrorLine = e.Item2;
          break;
      }
      updateInfoLines();
    }

    /// <summary>
    /// Returns null for a camera with SN 0. When SerialNumberAsUInt32 is above 50, SN is matched
    /// against sensor serials. Otherwise SN is used as a sensor key, and that sensor's nonzero
    /// serial is copied into the camera; for example SN 3 with sensor 3 having serial 4096 becomes
    /// 4096. When no sensor is found, the camera's serial is reset to 0.
    /// </summary>
    private SensorSettings getAttachedSensor(CameraSettings camera) {
      if (0 < camera.SN) {
        if (50 < camera.SerialNumberAsUInt32) {
          foreach (SensorSettings s in tisf.Sensors.Values) {
            if (s.SerialNumberAsUInt32 == camera.SN) {
              return s;
            }
          }
        }
        else if (tisf.validSensorKey((int) camera.SN)) {
          var ss = tisf.Sensors[(int) camera.SN];
          if (ss.SerialNumberAsUInt32 != 0) {
            camera.SerialNumberAsUInt32 = ss.SerialNumberAsUInt32;
          }
          return ss;
        }
        camera.SerialNumberAsUInt32 = 0;
      }
      return null;
    }

    /// <summary>
    /// The first three branches check only the property name. A settings reload or a camera added
    /// or removed by Master rebuilds the list. Events from CameraSettings or CamPositionSettings
    /// refresh only the matching controls, and only for the selected camera.
    /// </summary>
    private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName.Equals("GlobalLengthUnit")) {
        fillPosition(SelectedCamera);
      }
      else if (e.PropertyName.Equals("TISFSettings")) {
        fillExistingCameras(lvCameras.SelectedItem != null ? ((CameraSettings)lvCameras.SelectedItem).Key : -1);
        Master.ForceCameras();
      }
      else if (EventHelper.IsProperty(e, "RemoveCameraFromMaster", "AddCameraFromMaster")) {
        fillExistingCameras(lvCameras.SelectedItem != null ? ((CameraSettings)lvCameras.SelectedItem).Key : -1);
      }
      else if (sender is CameraSettings) {
        var cs = sender as CameraSettings;
        if (cs.Key != selectedCameraKey) {
          return;
        }
        if (EventHelper.IsProperty(e, "HMIName")) {
          CamName.Text = cs.HMIName;
        }
        else if (EventHelper.IsProperty(e, "Connection", "NetworkAddress", "Password", "Path", "Port", "Protocol", "UserName")) {
          fillStreamingData(cs);
        }
        else if (EventHelper.IsProperty(e, "DeviceName")) {
          txtDeviceName.Text = cs.DeviceName;
        }
        else if (EventHelper.IsProperty(e, "IsActive")) {
          CamActive.IsChecked = cs.IsActive;
        }
        else if (EventHelper.IsProperty(e, "Make")) {
          txtVendor.Text = cs.Make.ToString();
        }
        else if (EventHelper.IsProperty(e, "SerialNumberAsUInt32")) {
          fillAttached(cs);
        }
        else if (EventHelper.IsProperty(e, "InputPin"))
        {
          fillCrossbarSettings(cs);
        }
        else if (EventHelper.IsProperty(e, "Format"))
        {
          cbVideoSize.SelectedItem = cs.Format;
        }
      }
      else if (sender is CamPositionSettings) {
        if (!SelectedCamera.CameraPosition.Equals(sender)) {
          return;
        }
        if (EventHelper.IsProperty(e, "Position")) {
          fillPosition(SelectedCamera);
        }
        else if (EventHelper.IsProperty(e, "Scaling")) {
          fillScaling(SelectedCamera);
        }
        else if (EventHelper.IsProperty(e, "Yaw", "Pitch", "FieldOfView")) {
          fillAngles(SelectedCamera);
        }
      }
    }

    /// <summary>
    /// Selects section 1 and starts monitoring whether the window is being shown or hidden. The
    /// first module window named "VideoForm" is activated or hidden, and the flag changes only when
    /// its visibility actually changed.
    /// </summary>
    private void SetVideoViewState(bool visible = true) {
      ControllerCore.Instance.SelectSection(1);
      if (!ControllerCore.Instance.Monitoring)
        ControllerCore.Instance.StartMonitoring();
      foreach (SmartFrameModule module in ModuleManager.Instance.Modules) {
        ViewModule viewModule = module as ViewModule;
        if (viewModule?.Window?.Name == "VideoForm") {
          if (visible) {
            if (viewModule.Window.Visible)
              break;
            viewModule.Window.Activate(true);
            videoViewActivated = true;
          }
          else {
            if (!viewModule.Window.Visible)
              break;
            viewModule.Window.Hide();
            videoViewActivated = false;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Hides the video window only if this page opened it.
    /// </summary>
    private void RestoreVideoViewState() {
      if (videoViewActivated)
        SetVideoViewState(false);
    }

    #endregion Event handling

    /// <summary>
    /// Builds the undo text as the new position followed by "(x,y,z)" and a unit suffix, then
    /// commits without hardware reinit.
    /// </summary>
    private void CommitPositionChange()
    {
      CameraSettings camera = SelectedCamera;
      string info = SFW.str_New 
        + " " + Properties.Resources.str_Position
        + " (" + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.X)
        + "," + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.Y)
        + "," + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Position.Z)
        + ")" + HMIUnitConverter.distanceShortConverter.UnitTextEmbraced;
      CommitChange(camera, new CompareTISFResult { HasEqualCameras = false }, info, false);
    }

    /// <summary>
    /// The undo text lists yaw and pitch in coarse degrees; the commit runs without hardware
    /// reinit.
    /// </summary>
    private void CommitDirectionChange()
    {
      CameraSettings camera = SelectedCamera;
      string info = SFW.str_New
        + " " + Properties.Resources.str_Orientation
        + " (" + HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(camera.CameraPosition.Yaw)
        + "," + HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(camera.CameraPosition.Pitch)
        + ")" + HMIUnitConverter.angleConverterDeg.UnitText;
      CommitChange(camera, new CompareTISFResult { HasEqualCameras = false }, info, false);
    }

    /// <summary>
    /// The undo text holds the new field of view in coarse degrees; the commit runs without
    /// hardware reinit.
    /// </summary>
    private void CommitFOVChange()
    {
      CameraSettings camera = SelectedCamera;
      string info = SFW.str_New
        + " " + Properties.Resources.lbl_FieldOfView
        + " " + HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(camera.CameraPosition.FieldOfView)
        + HMIUnitConverter.angleConverterDeg.UnitText;
      CommitChange(camera, new CompareTISFResult { HasEqualCameras = false }, info, false);
    }

    /// <summary>
    /// The undo text lists the three scale factors; the commit runs without hardware reinit.
    /// </summary>
    private void CommitScalingChange()
    {
      CameraSettings camera = SelectedCamera;
      string info = SFW.str_New + " " + Properties.Resources.VideoOverlaySetup_HeaderScale
        + " (" + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Scaling.X)
        + "," + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Scaling.Y)
        + "," + HMIUnitConverter.lengthHeightConverter.ConvertToString(camera.CameraPosition.Scaling.Z)
        + ")";
      CommitChange(camera, new CompareTISFResult { HasEqualCameras = false }, info, false);
    }

    /// <summary>
    /// CamManager is told first, with null when s is not a CameraSettings. Then the change is
    /// recorded in the wizard context's undo/redo history under UndoRedoInfo, and the hardware is
    /// optionally reinitialized last. The default is true, so callers pass false to skip the
    /// reinit.
    /// </summary>
    private void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo, bool forceReInit = true)
    {
      CamManager.Instance.UpdateCamera(Master, s as CameraSettings);
      Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
      if (forceReInit)
      {
        CamManager.Instance.UpdateCamera(Master, null, "ReInitHW");
      }
    }

    /// <summary>
    /// Mouse info comes straight from the 3D control at the given point.
    /// </summary>
    public override object getMouseInfo(System.Drawing.Point at)
    {
      return TMEMControl.getMouseInfo(at);
    }

    public override bool hasMouseInfo {
      get { return true; }
    }

  }
}
