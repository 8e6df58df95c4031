/*
 * Stores where a configured site lies: geo coordinates, description, country code, the last used
 * map and overlay providers, and the Map and Overlay image settings, each kept by name with a
 * default. CompareSettings flags a map reload when the location fields differ and merges the
 * comparisons of both images. AdjustForNewCoordinateSystem converts both images and then copies
 * the overlay into the control's background image settings.
 */
using SmartFrame.App.Settings;
using System;
using System.ComponentModel;
using SmartFrame.Basic;
using System.Runtime.Serialization;
using System.Windows;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class LocationSettings : BaseSettingsSerializable, ICompareSettings<LocationSettings, CompareTISFResult>
    {
        public const string MapDirectory = "Maps";
        public const string OwnFileProviderName = "OwnFile";
        public const int MinBitmapSize = 32;

        #region geo coordinates
        [Browsable(false)]
        public double Longitude
        {
            get { return GetValue<double>(0d, "Longitude"); }
            set { SetValue(value, "Longitude"); }
        }

        [Browsable(false)]
        public double Latitude
        {
            get { return GetValue<double>(0d, "Latitude"); }
            set { SetValue(value, "Latitude"); }
        }

        /// <summary>
        /// Latitude 0.0005 with Longitude 0 counts as invalid: a position within 0.001 of zero in
        /// both coordinates is treated as unset.
        /// </summary>
        internal bool IsGeoCoordinateValid {
            get { return (Math.Abs(Latitude) > 0.001 || Math.Abs(Longitude) > 0.001); }
        }

        [Browsable(false)]
        public string Description
        {
            get { return GetValue<string>(string.Empty, "Description"); }
            set { SetValue(value, "Description"); }
        }

        [Browsable(false)]
        public string CountryCode
        {
            get { return GetValue<string>(string.Empty, "CountryCode"); }
            set { SetValue(value, "CountryCode"); }
        }

        [Browsable(false)]
        public string LastUsedMapProvider
        {
            // Both provider names default to OwnFileProviderName.
            get { return GetValue<string>(OwnFileProviderName, "LastUsedMapProvider"); }
            set { SetValue(value, "LastUsedMapProvider"); }
        }

        [Browsable(false)]
        public string LastUsedOverlayProvider
        {
            get { return GetValue<string>(OwnFileProviderName, "LastUsedOverlayProvider"); }
            set { SetValue(value, "LastUsedOverlayProvider"); }
        }

        #endregion

        [Browsable(false)]
        public LocationImageSettings Map
        {
            get { return GetValue<LocationImageSettings>(() => new LocationImageSettings(), "Map"); }
            set { SetValue(value,"Map"); }
        }

        [Browsable(false)]
        public LocationImageSettings Overlay
        {
            get { return GetValue<LocationImageSettings>(() => new LocationImageSettings(), "Overlay"); }
            set { SetValue(value, "Overlay"); }
        }

        #region Constructors
        public LocationSettings() { }
        public LocationSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion

        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, SmartFrame.Generic.Trafo4Param Trafo)
        {
            // The non-short-circuit & runs the overlay conversion even when the map conversion
            // fails.
            bool res = Map.AdjustForNewCoordinateSystem(Trafo) & Overlay.AdjustForNewCoordinateSystem(Trafo);
            // synchronize
            TISFSettings.Synchronize(((TargetDrawSettings)TMEMControl.Settings).BackGroundImageSettings, this.Overlay);
            return res;
        }

        public CompareTISFResult CompareSettings(LocationSettings other)
        {
            CompareTISFResult res = new CompareTISFResult();
            // A null argument yields a fresh result rather than null.
            if (null == other)
                return res;
            // Each coordinate may differ by up to 0.1, so 48.10 against 48.25 counts as a
            // different location. Description and country code must match exactly.
            if (Math.Abs(Latitude - other.Latitude) > 0.1 ||
                Math.Abs(Longitude - other.Longitude) > 0.1 ||
                !Description.Equals(other.Description) ||
                !CountryCode.Equals(other.CountryCode))
            {
                res.HasEqualLocations = false;
                res.NeedsMapReload = true;
            }
            // The image comparisons are merged even when the location already differs.
            res.Merge(Map.CompareSettings(other.Map));
            res.Merge(Overlay.CompareSettings(other.Overlay));

            return res;
        }
    }
}
