/*
 * Lets the user place the site by typing coordinates on a map wizard page built on
 * IWConfiguration. The page supplies the map provider list, the no-provider text and the map image
 * settings through overrides. On entering, it sets the help video, runs the base entry, then shows
 * the stored WGS choice and the info text. The search button parses latitude and longitude with
 * getPosition, writes them to the site location and redraws the view.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using GMap.NET;
using GMap.NET.MapProviders;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Wizard page for the site location and the world map under it.
    /// </summary>
    public class IWMap : IWConfiguration
    {
        /// <summary>
        /// Static, so every map page returns this same list: four providers in this order.
        /// </summary>
        private static List<GMapProvider> ProviderSelection = new List<GMapProvider>() { GMapProviders.GoogleMap, GMapProviders.BingMap, GMapProviders.BaiduMap, GMapProviders.YandexMap };

        protected override List<GMapProvider> Providers
        {
            get { return ProviderSelection; }
        }

        protected override string NoProviderText
        {
            get { return Properties.Resources.IWBackground_None; }
        }

        protected override LocationImageSettings ImageSettings
        {
            // The map image settings come from the TISF location in the view's settings, not from
            // this page.
            get { return TMEMControl.Settings.TISF.Location.Map; }
        }

        public IWMap(View_TMEMConfigurator Master)
            : base(Master)
        {
            KeyText = Properties.Resources.str_IWConfiguration_KeyText;
            Title = Properties.Resources.str_IWConfiguration_Title;
            Subtitle = Properties.Resources.str_IWConfiguration_Subtitle;
        }

        public override void OnPageEnter()
        {
            ShowHelp.FileName = Helper.EMCONSTS.VIDEOFILENAME_MAP;
            base.OnPageEnter();
            // The stored WGS choice is shown again each time the page is entered, not only at
            // construction.
            EnableWGS.IsChecked = tisf.WGSCoordinatesEnabled;
            InfoText.Text = Properties.Resources.IW_Configuration_InfoStr_Map;
        }

        /// <summary>
        /// Takes the typed coordinates as the site location.
        /// </summary>
        protected override void searchButton_Click(object sender, RoutedEventArgs e)
        {
            ResetInfo();
            PointLatLng point = getPosition(Coord.xCoordinate.Input.Text, Coord.yCoordinate.Input.Text);
            // An entry that does not parse leaves the stored location unchanged and skips the
            // redraw.
            if (point.IsEmpty)
                return;
            tisf.Location.Latitude = point.Lat;
            tisf.Location.Longitude = point.Lng;
            // Redraws the view so the new location shows.
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Latitude and longitude from their input texts; empty when one does not parse.
        /// </summary>
        public static PointLatLng getPosition(string latitude, string longitude)
        {
            double lat, lng;
            // Both texts parse with the current culture, so under German settings "48,5" parses
            // and "48.5" fails. The longitude is tried only after the latitude succeeds.
            if (double.TryParse(latitude, NumberStyles.Float, CultureInfo.CurrentCulture, out lat)
                && double.TryParse(longitude, NumberStyles.Float, CultureInfo.CurrentCulture, out lng))
                return new PointLatLng(lat, lng);
            // The default PointLatLng reports IsEmpty, which callers test. A parsed 0,0 is built
            // with the two-argument constructor and does not count as empty.
            return new PointLatLng();
        }
    }
}
