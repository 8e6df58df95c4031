/*
 * Wizard pages for placing a background map or image overlay, and a WinForms host that stacks a
 * WPF control over a GMap control. The map and overlay page pairs each come in a tools-wizard and
 * an installation variant: each variant reports unreachable in the other mode and names its
 * counterpart through Buddy. IWOverlay lets the user either pick an image file or choose a
 * satellite provider, whose tiles are downloaded for the extent marked with a rectangle tool. The
 * overlay settings are then pushed into the background image settings. OnPageEnter adds the adjust
 * and extent controls to TMEMControl.HMIControls, and OnPageLeave removes them and restores the
 * opacity captured on entry.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using SmartFrame.Basic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.Modules.View.TMEMConfigurator;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Input;
using SmartFrame.WPF.Controls;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Manager;
using System.IO;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Tools-wizard variant of the map page; in InstallationMode it is replaced by
    /// IWMap_Installation and hidden.
    /// </summary>
    public class IWMap_Maintenance : IWMap
    {
        protected override bool isToolWizard
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the page type to switch to for the given mode, or null when this page stays in
        /// use.
        /// </summary>
        public override System.Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is InstallationMode) ? typeof(IWMap_Installation) : null;
        }

        public IWMap_Maintenance(View_TMEMConfigurator Master)
            : base(Master)
        {            
        }

        public override NavigationStatus Status
        {
            get
            {
                if ((Root as IWizard).ConfigMode is InstallationMode)
                    return NavigationStatus.unreachable;
                else
                    return base.Status;
            }
        }
    }

    public class IWMap_Installation : IWMap
    {
        protected override bool isToolWizard
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// In ToolsMode, the counterpart is the maintenance overlay page when that page exists and
        /// is valid; otherwise it is the lanes/zones maintenance page. Any other mode returns null.
        /// </summary>
        public override System.Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;

            IWizardPage pageWeather = (Root as IWizardNavigation).findPageOfType(typeof(IWOverlay_Maintenance));
            if (pageWeather != null && (pageWeather as IWizardNavigation).Status == NavigationStatus.valid)
                return typeof(IWOverlay_Maintenance);
            else
                return typeof(IWLanesZones_Maintenance);
        }

        public IWMap_Installation(View_TMEMConfigurator Master)
            : base(Master)
        {            
        }

        public override NavigationStatus Status
        {
            get
            {
                if ((Root as IWizard).ConfigMode is ToolsMode)
                    return NavigationStatus.unreachable;
                else
                    return base.Status;
            }
        }
    }
    /// <summary>
    /// Layers the map control and a bordered, top-centered area holding the given control in one
    /// grid. Later grid children draw above earlier ones, so the control floats over the map.
    /// </summary>
    public class GMapElementHost : ElementHost
    {
        public System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid() { SnapsToDevicePixels = true };
        public GMapElementHost(GMapControl mc, System.Windows.Controls.Control c)
        {
            grid.Children.Add(mc);
            Border b = new Border()
            {
                Child = c,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                SnapsToDevicePixels = true,
                Margin = new Thickness(1),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Colors.Black),
            };
            Grid area = new System.Windows.Controls.Grid()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                SnapsToDevicePixels = true,
                Margin = new Thickness(4),
                Background = new SolidColorBrush(SystemColors.ControlColor)
            };
            area.Children.Add(b);
            grid.Children.Add(area);
            Child = grid;
        }
        /// <summary>
        /// Empties the grid and detaches it from the host, so the hosted controls are no longer
        /// parented here.
        /// </summary>
        public void Clean()
        {
            WPF.Controls.AppHelpers.RemoveAllChildren(grid);
            Child = null;
        }
    }
    /// <summary>
    /// Overlay page whose source is either an image file or a satellite provider, chosen from
    /// cmbProvider.
    /// </summary>
    public class IWOverlay : IWConfiguration
    {
        /// <summary>
        /// Created on first page entry from the form's MDXControl and reused on later entries;
        /// SetFile depends on it existing.
        /// </summary>
        private OverlayAdjust adjustCtrl;
        /// <summary>
        /// Rectangle tool marking the overlay extent in local coordinates; it lives from
        /// construction until Dispose.
        /// </summary>
        private RectAreaProxy extentCtrl;

        protected override List<GMapProvider> Providers
        {
            get { return ProviderSelection; }
        }

        /// <summary>
        /// Order matters: DefaultCmbProviderIndex maps a provider to its combo index through
        /// IndexOf on this list.
        /// </summary>
        private static List<GMapProvider> ProviderSelection = new List<GMapProvider>() { GMapProviders.GoogleSatelliteMap, GMapProviders.BaiduSatelliteMap, GMapProviders.YandexSatelliteMap };

        /// <summary>
        /// Opacity captured in OnPageEnter and written back in OnPageLeave, so the 0.6 preview
        /// opacity set by a download or new file does not outlast the page.
        /// </summary>
        private float orgOpacityOverlay = 1.0f;

        public IWOverlay(View_TMEMConfigurator Master)
            : base(Master)
        {
            KeyText = Properties.Resources.str_IWOverlay_KeyText;
            Title = Properties.Resources.str_IWOverlay_Title;
            Subtitle = Properties.Resources.str_IWOverlay_Subtitle;

            searchControl.Prefix.Content = Properties.Resources.IWConfigurationSearchFile;
            // The button is hidden; pressing Return in the input runs the same search through
            // Input_KeyDown.
            searchControl.searchButton.Visibility = Visibility.Collapsed;
            searchControl.InvalidateVisual();

            AngleInput.IsEnabled = false;
            AngleInput.IsReadOnly = true;

            // The Execute handler is attached here for the page's lifetime and detached in
            // Dispose.
            extentCtrl = new RectAreaProxy(TMEMControl, null);
            extentCtrl.Execute += ExtentCtrl_Execute;
        }

        /// <summary>
        /// The handler is detached before the control is disposed, and both fields are nulled, so a
        /// second Dispose skips them.
        /// </summary>
        public override void Dispose()
        {
            if (null != adjustCtrl)
                adjustCtrl.Dispose();
            adjustCtrl = null;

            if (null != extentCtrl)
            {
                extentCtrl.Execute -= ExtentCtrl_Execute;
                extentCtrl.Dispose();
            }
            extentCtrl = null;
            base.Dispose();
        }

        public override NavigationStatus Status
        {
            get
            {
                // Input is required only when the location is exactly 0,0 and no overlay has been
                // defined yet.
                if (0 == tisf.Location.Latitude && 0 == tisf.Location.Longitude && !TMEMControl.Settings.TISF.Location.Overlay.isDefined)
                    return NavigationStatus.needsUserInput;

                return base.Status;
            }
            set
            {
                base.Status = value;
            }
        }

        public override bool hasMouseInfo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The coordinate inputs are read-only here, and the controls are registered and
        /// initialized for rendering. The stored overlay image is then reloaded through SetFile,
        /// which needs adjustCtrl, so that creation must come first.
        /// </summary>
        public override void OnPageEnter()
        {
            Coord.xCoordinate.Input.IsEnabled = false;
            Coord.yCoordinate.Input.IsEnabled = false;

            if (null == this.adjustCtrl)
                this.adjustCtrl = new OverlayAdjust(Master.form.MDXControl);
            TMEMControl.HMIControls.Add(this.adjustCtrl);
            TMEMControl.HMIControls.Add(extentCtrl);
            adjustCtrl.initDX3D(Master.form.MDXControl);
            extentCtrl.initDX3D(TMEMControl);

            SetFile(SmartFrame.Basic.FileUtil.GetAbsolutePath(tisf.Location.Overlay.ImageFile));
            if (isFileProvider)
                searchControl.Input.Text = SmartFrame.Basic.FileUtil.RelativePath(currentFile);
            ShowHelp.FileName = Helper.EMCONSTS.VIDEOFILENAME_OVERLAY;
            base.OnPageEnter();

            EnableWGS.IsChecked = tisf.WGSCoordinatesEnabled;
            EnableWGS.IsEnabled = false;
            EnableWGS.Visibility = Visibility.Collapsed;
            // With no stored image, the opacity to restore is full (1.0).
            orgOpacityOverlay = string.IsNullOrEmpty(tisf.Location.Overlay.ImageFile) ? 1.0f : tisf.Location.Overlay.Opacity;

            InfoText.Text = Properties.Resources.IW_Configuration_InfoStr_Ovrl;
            searchControl.Input.Focusable = true;
            Keyboard.Focus(searchControl.Input);
            // Subscribed on every entry and removed in OnPageLeave, so entries and leaves must
            // stay paired to avoid duplicate handlers.
            searchControl.Input.KeyDown += Input_KeyDown;
        }

        protected override string NoProviderText
        {
            get { return Properties.Resources.IWOverlay_NoOverlay; }
        }

        protected override LocationImageSettings ImageSettings
        {
            get { return TMEMControl.Settings.TISF.Location.Overlay; }
        }

        /// <summary>
        /// Picks the satellite provider matching the provider that produced the map page's file,
        /// offset by 2 in the combo; 1 is the fallback. Example: GoogleMap gives 2 + 0 = 2 and
        /// YandexMap gives 2 + 2 = 4. BingSatelliteMap is not in ProviderSelection, so IndexOf
        /// returns -1 and the result is 2 + (-1) = 1, the same as the fallback.
        /// </summary>
        protected override int DefaultCmbProviderIndex
        {
            get
            {
                LocationImageSettings mapSettings = TMEMControl.Settings.TISF.Location.Map;
                string provName = ProviderNameOfFile(mapSettings);
                if (string.IsNullOrEmpty(provName))
                    return 1;
                else if (provName.Equals(GMapProviders.GoogleMap.Name))
                    return 2 + ProviderSelection.IndexOf(GMapProviders.GoogleSatelliteMap);
                else if (provName.Equals(GMapProviders.BingMap.Name))
                    return 2 + ProviderSelection.IndexOf(GMapProviders.BingSatelliteMap);
                else if (provName.Equals(GMapProviders.BaiduMap.Name))
                    return 2 + ProviderSelection.IndexOf(GMapProviders.BaiduSatelliteMap);
                else if (provName.Equals(GMapProviders.YandexMap.Name))
                    return 2 + ProviderSelection.IndexOf(GMapProviders.YandexSatelliteMap);
                else
                    return 1;
            }
        }

        /// <summary>
        /// Return runs the search with a null event argument; searchButton_Click does not read it.
        /// </summary>
        private void Input_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                searchButton_Click(sender, null);
            }
        }

        /// <summary>
        /// Undoes OnPageEnter. The extent tool is deactivated and reset before it is deinitialized
        /// and removed. Both the overlay settings and the background image settings get back the
        /// opacity captured on entry before the view is redrawn.
        /// </summary>
        public override void OnPageLeave()
        {
            searchControl.Input.KeyDown -= Input_KeyDown;
            Master.tsmiOrientationTool.Enabled = true;
                       
            if (null != adjustCtrl)
            {
                adjustCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(adjustCtrl);
            }
            if (null != extentCtrl)
            {
                extentCtrl.Active = false;
                extentCtrl.Reset();
                extentCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(extentCtrl);
            }
            Master.settings.BackGroundImageSettings.Opacity = tisf.Location.Overlay.Opacity = orgOpacityOverlay;
            TMEMControl.Invalidate();
            base.OnPageLeave();
        }

        /// <summary>
        /// In provider mode with no provider loaded, the overlay is cleared before moving on, so no
        /// stale image is carried forward.
        /// </summary>
        public override bool OnNext()
        {
            if (!isFileProvider && null == loadProvider)
                ResetOverlay(null);
            return base.OnNext();
        }

        /// <summary>
        /// The guard skips events raised while the combo or searchControl is not ready.
        /// </summary>
        protected override void cmbProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProvider.SelectedIndex < 0 || cmbProvider.SelectedValue == null || searchControl == null)
                return;

            base.cmbProvider_SelectionChanged(sender, e);

            // The previous state is kept so the extent rectangle is seeded from the stored offsets
            // only on the switch from inactive to active. The user's current rectangle is not
            // overwritten while it stays active.
            bool bExt = extentCtrl.Active;
            extentCtrl.Active = !isFileProvider && !isNoProvider;
            if (!extentCtrl.Active)
            {
                extentCtrl.Show(false);
                extentCtrl.Reset();
            }
            else if (!bExt)
            {
                // The rectangle spans the corners (OverlayOffsetX, OverlayOffsetY) and
                // (-OverlayOffset_X, -OverlayOffset_Y); Rect normalizes them, so either order
                // gives the same area.
                extentCtrl.Boundaries = new Rect(new System.Windows.Point(TMEMControl.Settings.OverlayOffsetX, TMEMControl.Settings.OverlayOffsetY), new System.Windows.Point(-TMEMControl.Settings.OverlayOffset_X, -TMEMControl.Settings.OverlayOffset_Y));
                extentCtrl.Show(true);
            }
            UpdateControls();

            // Item3 is the tuple's provider. Choosing a real provider while loadProvider is null
            // or empty clears any overlay left from earlier.
            if ((cmbProvider.SelectedValue as Tuple<string, bool, GMapProvider>).Item3 != null && !isFileProvider)
            {
                if (IsNullOrEmptyProvider(loadProvider))
                    ResetOverlay(null);
            }
        }

        /// <summary>
        /// In provider mode, this downloads tiles covering the extent around the site location. In
        /// file mode, it loads the typed image when it differs from the current file.
        /// </summary>
        protected override void searchButton_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            if (!isFileProvider)
            {
                GMapProvider provider = loadProvider;
                if (null == provider)
                {
                    OnNext();
                    return;
                }

                if (extentCtrl.Active && extentCtrl.Visible)
                    setOverlayExtentFromCtrl();

                // The stored location is the default. The coordinate inputs override it only when
                // both parsed values exceed 0.01 in magnitude, and a point near 0,0 aborts the
                // download.
                GMap.NET.PointLatLng point = new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);
                PointLatLng orgPoint = IWMap.getPosition(Coord.xCoordinate.Input.Text, Coord.yCoordinate.Input.Text);
                if (!orgPoint.IsEmpty && Math.Abs(orgPoint.Lat) > 0.01 && Math.Abs(orgPoint.Lng) > 0.01)
                {
                    point = orgPoint;
                }
                if (Math.Abs(point.Lat) < 0.01 && Math.Abs(point.Lng) < 0.01)
                    return;
                
                // The transform applies the map orientation, so the rotated extent corners are not
                // axis-aligned in latitude and longitude. The box is therefore grown over all four
                // corners.
                GeoToLocalWorldTransform mt = new GeoToLocalWorldTransform(point, tisf.Location.Map.Orientation);
                Point tl = new Point(TMEMControl.Settings.OverlayOffsetX, TMEMControl.Settings.OverlayOffsetY);
                Point tr = new Point(TMEMControl.Settings.OverlayOffsetX, -TMEMControl.Settings.OverlayOffset_Y);
                Point bl = new Point(-TMEMControl.Settings.OverlayOffset_X, TMEMControl.Settings.OverlayOffsetY);
                Point br = new Point(-TMEMControl.Settings.OverlayOffset_X, -TMEMControl.Settings.OverlayOffset_Y);    

                // The north-west corner keeps the largest latitude and smallest longitude; the
                // south-east corner keeps the opposite.
                PointLatLng geoTL = mt.WorldToGeo(tl);
                PointLatLng geoBR = geoTL;
                PointLatLng geoTmp = mt.WorldToGeo(tr);
                geoTL.Lat = Math.Max(geoTL.Lat, geoTmp.Lat);
                geoTL.Lng = Math.Min(geoTL.Lng, geoTmp.Lng);
                geoBR.Lat = Math.Min(geoBR.Lat, geoTmp.Lat);
                geoBR.Lng = Math.Max(geoBR.Lng, geoTmp.Lng);
                geoTmp = mt.WorldToGeo(bl);
                geoTL.Lat = Math.Max(geoTL.Lat, geoTmp.Lat);
                geoTL.Lng = Math.Min(geoTL.Lng, geoTmp.Lng);
                geoBR.Lat = Math.Min(geoBR.Lat, geoTmp.Lat);
                geoBR.Lng = Math.Max(geoBR.Lng, geoTmp.Lng);
                geoTmp = mt.WorldToGeo(br);
                geoTL.Lat = Math.Max(geoTL.Lat, geoTmp.Lat);
                geoTL.Lng = Math.Min(geoTL.Lng, geoTmp.Lng);
                geoBR.Lat = Math.Min(geoBR.Lat, geoTmp.Lat);
                geoBR.Lng = Math.Max(geoBR.Lng, geoTmp.Lng);

                // Starts at zoom 21, lowered to the provider's MaxZoom when that is smaller.
                int zoomToUse = 21;
                if (provider.MaxZoom.HasValue && provider.MaxZoom.Value < zoomToUse)
                    zoomToUse = provider.MaxZoom.Value;

                GPoint pxTL = provider.Projection.FromLatLngToPixel(geoTL, zoomToUse);
                GPoint pxBR = provider.Projection.FromLatLngToPixel(geoBR, zoomToUse);

                long w, h;
                // Estimates the tile count as ((w+512)/256)·((h+512)/256) in integer math, halving
                // the size and dropping one zoom level until it is at most 384. Example: w = h =
                // 5000 gives 21·21 = 441, so zoom becomes 20. At w = h = 2500 the count is 11·11 =
                // 121 and the loop stops.
                for (w = Math.Abs(pxTL.X - pxBR.X), h = Math.Abs(pxTL.Y - pxBR.Y);
                    (w + 512) / 256 * ((h + 512) / 256) > 384; w /= 2, h /= 2)
                {
                    zoomToUse--;
                }

                // FromLTRB takes the west longitude, north latitude, east longitude and south
                // latitude.
                RectLatLng area = RectLatLng.FromLTRB(geoTL.Lng, geoTL.Lat, geoBR.Lng, geoBR.Lat);
                string mapFile = null;
                try
                {
                    // The tile file goes under "Maps" relative to the TISF file. Any exception
                    // shows txtError and returns before the overlay settings change.
                    mapFile = CreateGMapFile("Maps", Master.settings.TISFFile.GetAbsolutePath(), loadProvider,
                        zoomToUse, area);                           
                }
                catch
                {
                    ResetInfo();
                    txtError.Visibility = Visibility.Visible;
                    return;
                }
                // These settings are written only when the download did not throw an exception.
                tisf.Location.Overlay.isMapProviderFile = true;
                tisf.Location.Overlay.NorthBearing = 0;
                tisf.Location.Overlay.Opacity = 0.6f;
                // Position is the extent center. Example: OverlayOffsetX = 100 and OverlayOffset_X
                // = 50 give an x of (100 − 50) / 2 = 25.
                tisf.Location.Overlay.Position = new System.Drawing.PointF(Convert.ToSingle(TMEMControl.Settings.OverlayOffsetX - TMEMControl.Settings.OverlayOffset_X) / 2.0f, Convert.ToSingle(TMEMControl.Settings.OverlayOffsetY - TMEMControl.Settings.OverlayOffset_Y) / 2.0f);
                tisf.Location.Overlay.Orientation = TMEMControl.Settings.TISF.Location.Map.Orientation;
                // Ground resolution is metres per pixel at that zoom and latitude, so its inverse
                // is pixels per metre. Example: 0.5 m/px gives ppm 2.
                tisf.Location.Overlay.ppm = 1.0 / provider.Projection.GetGroundResolution(zoomToUse, point.Lat);
                SetFile(mapFile);
            }
            else
            {
                // An empty name clears the overlay. An unchanged absolute path does nothing, so
                // reloading the same file keeps its current adjustments.
                string input = searchControl.Input.Text;
                string strFile = getFileName(input);
                if (string.IsNullOrEmpty(strFile))
                    ResetOverlay(strFile);
                else if (string.IsNullOrEmpty(currentFile) || strFile.GetAbsolutePath() != currentFile.GetAbsolutePath())
                {
                    if (File.Exists(strFile))
                    {
                        try
                        {
                            // Only the image header is read. Images under 32 pixels in either
                            // dimension are rejected by throwing into the same catch, so they are
                            // reported as an invalid format.
                            ImageInformation info = TextureLoader.ImageInformationFromFile(strFile);
                            if (info.Width < 32 || info.Height < 32)
                                throw new Exception(string.Empty);
                            ResetOverlay(createTempFile(strFile));
                        }
                        catch
                        {
                            ErrorManager.Instance.HandleError(Modules.View.TargetDraw.Properties.Resources.BGI_InvalidFormat, SwitchLevel.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a Set action from the rectangle tool updates the stored extent; other actions are
        /// ignored.
        /// </summary>
        private void ExtentCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is RectAreaProxy.Data)
            {
                var action = (e as RectAreaProxy.Data).action;
                if (action == RectAreaProxy.Action.Set)
                    setOverlayExtentFromCtrl();
            }
        }

        /// <summary>
        /// A rectangle narrower or shorter than 30 units is ignored, and the previous offsets stay
        /// in place.
        /// </summary>
        private void setOverlayExtentFromCtrl()
        {
            if (30.0 > extentCtrl.Boundaries.Width ||
                30.0 > extentCtrl.Boundaries.Height)
                return;
            TMEMControl.Settings.OverlayOffsetX = extentCtrl.Boundaries.Right;
            TMEMControl.Settings.OverlayOffset_X = -extentCtrl.Boundaries.Left;
            TMEMControl.Settings.OverlayOffsetY = extentCtrl.Boundaries.Top;
            TMEMControl.Settings.OverlayOffset_Y = -extentCtrl.Boundaries.Bottom;
        }

        /// <summary>
        /// Clears all overlay settings before applying the file. An image starts at 0.6 opacity;
        /// with no image, opacity is full.
        /// </summary>
        private void ResetOverlay(string FileName)
        {
            bool hasImage = !string.IsNullOrEmpty(FileName);
            tisf.Location.Overlay.Reset();
            tisf.Location.Overlay.Opacity = hasImage ? 0.6f : 1.0f;
            SetFile(FileName);
        }

        /// <summary>
        /// The name is resolved to an existing absolute path relative to the TISF file, and
        /// ImageFile is written only when there is an image. The adjust tool stays active for any
        /// image but is visible only in file mode. ShowImage is switched off around Synchronize and
        /// back on afterwards, then the view is redrawn. adjustCtrl must already exist, so this
        /// cannot run before the first OnPageEnter.
        /// </summary>
        private void SetFile(string FileName)
        {
            bool hasImage = !string.IsNullOrEmpty(FileName);
            currentFile = hasImage ? FileName.GetAbsolutePath().GetExistingFileName(Master.settings.TISFFile) : string.Empty;
            if (hasImage)
                tisf.Location.Overlay.ImageFile = currentFile.RelativePath();
            adjustCtrl.Reset(currentFile);
            adjustCtrl.Active = hasImage;
            adjustCtrl.Visible = hasImage && isFileProvider;
            searchControl.Input.Text = hasImage ? currentFile.RelativePath() : string.Empty;
            Master.settings.BackGroundImageSettings.ShowImage = false;
            TISFSettings.Synchronize(Master.settings.BackGroundImageSettings, tisf.Location.Overlay);
            Master.settings.BackGroundImageSettings.ShowImage = true;
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Input, search button and LoadBtn are enabled in file mode, or when the loaded provider
        /// is neither null nor empty. The button always mirrors the input's enabled state.
        /// </summary>
        private void UpdateControls()
        {
            bool enabled = isFileProvider || !IsNullOrEmptyProvider(loadProvider);
            if (searchControl != null)
            {
                if(isFileProvider)
                    searchControl.Input.Text = currentFile.RelativePath();
                searchControl.Input.IsEnabled = enabled;
                searchControl.searchButton.IsEnabled = searchControl.Input.IsEnabled;
                searchControl.InvalidateVisual();
            }
            if (LoadBtn != null)
                LoadBtn.IsEnabled = enabled;
        }
    }

    /// <summary>
    /// Tools-wizard overlay page; in InstallationMode it is hidden and replaced by
    /// IWOverlay_Installation.
    /// </summary>
    public class IWOverlay_Maintenance : IWOverlay
    {
        protected override bool isToolWizard
        {
            get
            {
                return true;
            }
        }

        public override System.Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is InstallationMode) ? typeof(IWOverlay_Installation) : null;
        }

        public IWOverlay_Maintenance(View_TMEMConfigurator Master)
            : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                if ((Root as IWizard).ConfigMode is InstallationMode)
                    return NavigationStatus.unreachable;
                else
                    return base.Status;
            }
        }
    }

    /// <summary>
    /// Installation overlay page; in ToolsMode it is hidden and replaced by IWOverlay_Maintenance.
    /// </summary>
    public class IWOverlay_Installation : IWOverlay
    {
        protected override bool isToolWizard
        {
            get
            {
                return false;
            }
        }
        public override System.Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is ToolsMode) ? typeof(IWOverlay_Maintenance) : null;
        }

        public IWOverlay_Installation(View_TMEMConfigurator Master)
            : base (Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                if ((Root as IWizard).ConfigMode is ToolsMode)
                    return NavigationStatus.unreachable;
                else
                    return base.Status;
            }
        }
    }
}
