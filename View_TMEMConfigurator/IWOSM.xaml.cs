/*
 * Runs a wizard page that keeps a DataBundle built around the TISF location: a geo-to-local
 * transform, a bounding polygon and a set of selected shapes. On entry the page hooks two proxies
 * into the MDX control's HMIControls list and hands them the bundle, and on leave it unhooks them
 * in reverse order. The fetch button fills the bundle asynchronously from files next to the TISF
 * settings file, then passes it to the lanes proxy. Two subclasses change Buddy and Status for a
 * specific config mode, and a template selector picks a ComboBox template from the container's
 * visual ancestry.
 */
using System;
using SmartFrame;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.WPF.Controls;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using System.Windows.Media;
using SmartFrame.App.Manager;
using System.Drawing;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.OSM;
using GMap.NET;
using GMap.NET.Internals;
using GMap.NET.WindowsPresentation;
using SmartFrame.Generic.ControlProxies;

namespace SmartFrame.Modules.View.TMEMConfigurator
{

    /// <summary>
    /// page for cam on pole installation / maintenance
    /// </summary>
    public partial class IWOSM : WizardPage
    {
        /// <summary>
        /// Defaults to null, but the constructor replaces it with a fresh bundle, so each page
        /// instance owns one DataBundle for its lifetime.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof(DataBundle), typeof(IWOSM), new PropertyMetadata(default(DataBundle))
        );
        
        /// <summary>
        /// True only while OnFetchClicked is awaiting DataBuilder, so XAML can bind busy indicators
        /// to it.
        /// </summary>
        public static readonly DependencyProperty IsFetchingDataProperty = DependencyProperty.Register(
            "IsFetchingData", typeof(bool), typeof(IWOSM), new PropertyMetadata(false)
        );

        private View_TMEMConfigurator Master { get; set; }

        public DataBundle Data
        {
            get { return (DataBundle)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); } 
        }

        /// <summary>
        /// Resolved through Master on every access, so it yields null if the form or its MDX
        /// control is not set yet.
        /// </summary>
        private MDXTMEMControl TMEMControl => Master?.form?.MDXControl;

        /// <summary>
        /// OnPageEnter and the button handlers dereference tisf.Location without a null check, so
        /// TISF settings must be loaded before the page is shown.
        /// </summary>
        private SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings tisf => Master?.settings?.TISF;

        private OSMSelectProxy SelectProxy { get; set; }
        private OSMLanesProxy LanesProxy { get; set; }

        public bool IsFetchingData
        {
            get { return (bool) GetValue(IsFetchingDataProperty); }
            set { SetValue(IsFetchingDataProperty, value); }
        }

        /// <summary>
        /// Master must be assigned before the proxies are built, because their constructors receive
        /// TMEMControl, which reads through Master.
        /// </summary>
        public IWOSM(View_TMEMConfigurator master)
        {
            Master = master;
            InitializeComponent();

            Data = new DataBundle();

            SelectProxy = new OSMSelectProxy(TMEMControl)
                {
                    Visible = true,
                    Active = true
                };

            LanesProxy = new OSMLanesProxy(TMEMControl)
                {
                    Visible = true,
                    Active = true
                };

            KeyText = "OSM";
            Title = "OSM";
            Subtitle = "OSM";
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // The transform's origin is the TISF latitude/longitude and its rotation is the map
            // orientation, so local coordinates are relative to that point.
            PointLatLng point = new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude);
            Data.GeoTrafo = new GeoToLocalWorldTransform(
                point,
                tisf.Location.Map.Orientation
            );
            // A default rectangle is set only when the polygon has no points, so a T or crossing
            // shape chosen earlier survives leaving and re-entering the page.
            if (Data.BoundingBox.Polygon.Count == 0)
            {
                Data.BoundingBox.SetToRectangle(tisf.Location.Latitude, tisf.Location.Longitude);
            }

            Data.SelectedShapes?.Clear();

            if (SelectProxy != null)
            {
                // Order per proxy is initDX3D, add to HMIControls, then hand over the data;
                // OnPageLeave undoes these steps in reverse, which keeps each enter/leave pair
                // from leaving a proxy registered twice.
                SelectProxy.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(SelectProxy);
                SelectProxy.Init(Data);
            }

            if (LanesProxy != null)
            {
                LanesProxy.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(LanesProxy);
                LanesProxy.SetData(Data);
            }

            // Forces a redraw so the newly added proxies appear at once.
            Master.form.MDXControl.Invalidate();
        }

        public override void OnPageLeave()
        {
            base.OnPageLeave();

            if (SelectProxy != null)
            {
                SelectProxy.Deinit();
                SelectProxy.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(SelectProxy);
            }
            
            if (LanesProxy != null)
            {
                LanesProxy.Reset();
                LanesProxy.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(LanesProxy);
            }
        }

        public override object getMouseInfo(System.Drawing.Point at)
        {
            return TMEMControl.getMouseInfo(at);
        }

        public override bool hasMouseInfo => true;

        /// <summary>
        /// As an async void handler, anything thrown here would reach the dispatcher; the inner
        /// catch drops every exception, leaving the lanes proxy with its previous data, and the
        /// finally still clears IsFetchingData.
        /// </summary>
        private async void OnFetchClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                IsFetchingData = true;

                try
                {
                    // DataBuilder receives the directory of the TISF settings file, not the file
                    // path itself.
                    string isfPath = Path.GetDirectoryName(Master.settings.TISFFile);

                    // The selection is cleared before fetching, since the fetched data can replace
                    // the shapes it refers to.
                    Data.SelectedShapes.Clear();
                    await DataBuilder.GetDataAsync(Data, isfPath, tisf.Location.Map.Orientation);

                    LogManager.Log("Set Data");

                    // The lanes proxy is given the bundle only after the await completes, so it
                    // never sees a half-filled bundle.
                    LanesProxy?.SetData(Data);
                }
                catch{}
            }
            finally
            {
                IsFetchingData = false;
            }
        }

        private void OnConvertClicked(object sender, RoutedEventArgs e)
        {
            foreach (IDisplayShape shape in Data.SelectedShapes)
            {
            }
        }

        /// <summary>
        /// Each of these three buttons overwrites the bounding polygon with a preset shape placed
        /// at the TISF location.
        /// </summary>
        private void OnCreateRectangleClicked(object sender, RoutedEventArgs e)
        {
            Data.BoundingBox.SetToRectangle(tisf.Location.Latitude, tisf.Location.Longitude);
        }

        private void OnCreateTClicked(object sender, RoutedEventArgs e)
        {
            Data.BoundingBox.SetToTIntersection(tisf.Location.Latitude, tisf.Location.Longitude);
        }

        private void OnCreateCrossingClicked(object sender, RoutedEventArgs e)
        {
            Data.BoundingBox.SetToCrossing(tisf.Location.Latitude, tisf.Location.Longitude);
        }
    }


    /// <summary>
    /// maintenance mode version of the IWOSM
    /// <remarks>The OSM page should only be visible under maintenance mode.
    ///       Our requirement says this page also appears under installation mode and hence this class
    ///       </remarks>
    /// </summary>
    public class IWOSM_Maintenance : IWOSM
    {
        /// <summary>
        /// Links this page to the sensors installation page only in InstallationMode; every other
        /// mode gets null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode)) return null;
            return typeof(IWSensors_Installation);
        }

        public IWOSM_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                // In InstallationMode every navigation direction is allowed; otherwise the base
                // page decides.
                if (!((Root as Wizard).ConfigMode is InstallationMode))
                    return base.Status;
                else
                    return NavigationStatus.ALL;
            }
        }

    }

    /// <summary>
    /// installation mode version of the IWOSM
    /// <remarks>The OSM page should only be visible under maintenance mode.
    ///       Our requirement says this page also appears under installation mode and hence this class
    ///       </remarks>
    /// </summary>

    public class IWOSM_Installation : IWOSM
    {

        /// <summary>
        /// Links this page to the relays maintenance page only in ToolsMode; every other mode gets
        /// null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode)) return null;
            return typeof(IWRelays_Maintenance);
        }

        public IWOSM_Installation(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                // In ToolsMode every navigation direction is allowed; otherwise the base page
                // decides.
                if (!((Root as Wizard).ConfigMode is ToolsMode))
                    return base.Status;
                else
                    return NavigationStatus.ALL;
            }
        }
    }


    /// <summary>
    /// selector class to switch been the template: showing an ComboBoxItem in the combobox in normal mode
    /// and something fancy in the combobox list when it is opened.
    /// </summary>
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null once the root is passed without a match.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            if (child == null) return default(T);
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return default(T);
            T parent = parentObject as T;
            if (parent != null) return parent;
            else return FindParent<T>(parentObject);
        }

        /// <summary>
        /// the template for the selected item
        /// </summary>
        public DataTemplate SelectedTemplate { get; set; }
        /// <summary>
        /// the template for the dropdown items
        /// </summary>
        public DataTemplate DropDownTemplate { get; set; }

        /// <summary>
        /// Items in the open dropdown are hosted inside a ComboBoxItem, so the search succeeds and
        /// DropDownTemplate is used; the closed box's selection presenter has no ComboBoxItem
        /// ancestor, so the search returns null and SelectedTemplate is used.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var x = FindParent<ComboBoxItem>(container);
            if (x != null) return DropDownTemplate;
            return SelectedTemplate;
        }
    }
}
