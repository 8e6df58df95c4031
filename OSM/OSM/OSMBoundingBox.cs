/*
 * Holds a latitude/longitude polygon and formats it as a query string. Any of three fixed outlines
 * can be stamped onto it around a given point. The public members that read or change the polygon
 * take DataLock. The shape methods refill the current list in place rather than assigning a new
 * one, so they do not raise the Polygon property notification.
 */
using GMap.NET;
using SmartFrame.Basic;
using System;
using System.Linq;

namespace SmartFrame.OSM.OSM
{
	/// <summary>
	/// Bounding box.
	/// </summary>
	public class OSMBoundingBox : INotifyPropertyChangedImpl
	{
		/// <summary>
		/// Gets the data lock.
		/// </summary>
		/// <value>The data lock.</value>
		public object DataLock { get; } = new object();
		/// <summary>
		/// Gets or sets the polygon.
		/// </summary>
		/// <value>The polygon.</value>
		public ObservableList<PointLatLng> Polygon { get {
			return polygon;
		}
		set {
			// Only a different instance counts as a change. Reassigning the same list raises no
			// notification, and the notification is sent after the lock is released.
			bool change = false;
			lock(DataLock)
			{
				if(polygon != value)
				{
					polygon = value;
					change = true;
				}
			}
			if(change)
				NotifyPropertyChanged(nameof(Polygon));
		}
		}
		/// <summary>
		/// Gets the polygon query.
		/// </summary>
		/// <value>The polygon query.</value>
		public string PolygonQuery
		{
			get
			{
				lock(this.DataLock)
				{
					// Each vertex becomes "lat lng" and vertices are joined by two spaces.
					// Invariant culture keeps '.' as the decimal separator, so (50.5, 8.25) and
					// (51, 9) give "50.5 8.25  51 9". An empty polygon yields an empty string.
					return String.Join("  ", Polygon.Select(a => a.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture)+$" "+a.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				}	
			}
		}
		/// <summary>
		/// The polygon.
		/// </summary>
		private ObservableList<PointLatLng> polygon = new ObservableList<PointLatLng>();

		/// <summary>
		/// OSM bounding box.
		/// </summary>
		public OSMBoundingBox()
		{
		}
		/// <summary>
		/// Sets to rectangle.
		/// </summary>
		/// <param name="lat">Lat.</param>
		/// <param name="lng">Lng.</param>
		public void SetToRectangle(double lat, double lng)
		{
			lock(DataLock)
			{
				var actual = new PointLatLng(lat, lng);
				// Clearing first makes each call replace the previous outline instead of appending
				// to it.
				Polygon.Clear();
				// Corners go NW, NE, SE, SW at ±0.001° latitude and ±0.002° longitude. For
				// example, center (50, 8) gives (50.001, 7.998) … (49.999, 7.998).
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng-0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng-0.002));
			}
		}
		/// <summary>
		/// Sets to t intersection.
		/// </summary>
		/// <param name="lat">Lat.</param>
		/// <param name="lng">Lng.</param>
		public void SetToTIntersection(double lat, double lng)
		{
			lock(DataLock)
			{
				var actual = new PointLatLng(lat, lng);
				Polygon.Clear();
				// Traces a T outline with eight vertices. The top bar spans latitude +0.0007 to
				// +0.001 across the full ±0.002° longitude. The stem is ±0.0003° wide and runs
				// down to −0.001.
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng-0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.0007, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.0007, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng-0.0003));
				Polygon.Add(new PointLatLng(actual.Lat+0.0007, actual.Lng-0.0003));
				Polygon.Add(new PointLatLng(actual.Lat+0.0007, actual.Lng-0.002));
			}
		}
		/// <summary>
		/// Sets to crossing.
		/// </summary>
		/// <param name="lat">Lat.</param>
		/// <param name="lng">Lng.</param>
		public void SetToCrossing(double lat, double lng)
		{
			lock(DataLock)
			{
				var actual = new PointLatLng(lat, lng);
				Polygon.Clear();
				// Traces a plus outline with twelve vertices. The vertical arm is ±0.0003°
				// longitude over ±0.001° latitude. The horizontal arm is ±0.00015° latitude over
				// ±0.002° longitude.
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng-0.0003));
				Polygon.Add(new PointLatLng(actual.Lat+0.001, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat+0.00015, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat+0.00015, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat-0.00015, actual.Lng+0.002));
				Polygon.Add(new PointLatLng(actual.Lat-0.00015, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng+0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.001, actual.Lng-0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.00015, actual.Lng-0.0003));
				Polygon.Add(new PointLatLng(actual.Lat-0.00015, actual.Lng-0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.00015, actual.Lng-0.002));
				Polygon.Add(new PointLatLng(actual.Lat+0.00015, actual.Lng-0.0003));
			}
		}
	}
}
