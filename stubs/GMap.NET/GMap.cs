// Stand-in for GMap.NET (GMap.NET core, GMap.NET.MapProviders, GMap.NET.WindowsPresentation).
// Map tiles and geocoding come from internet servers, which are not reachable here: nothing is
// downloaded, cached or drawn (GMapLoader.LoadMap fails as with no connection, geocoding reports
// ExceptionInCode, GMapControl shows no tiles). The geo types and the Web Mercator projection
// compute for real (standard 256-pixel tile scheme). Only the members the callers use are present.
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GMap.NET.Internals;
using GMap.NET.MapProviders;

namespace GMap.NET
{
    public struct PointLatLng
    {
        private double lat;
        private double lng;
        private bool notEmpty;

        public PointLatLng(double lat, double lng)
        {
            this.lat = lat;
            this.lng = lng;
            notEmpty = true;
        }

        public bool IsEmpty => !notEmpty;

        public double Lat
        {
            get { return lat; }
            set { lat = value; notEmpty = true; }
        }

        public double Lng
        {
            get { return lng; }
            set { lng = value; notEmpty = true; }
        }

        public static SizeLatLng operator -(PointLatLng pt1, PointLatLng pt2)
        {
            return new SizeLatLng(pt1.Lat - pt2.Lat, pt1.Lng - pt2.Lng);
        }

        public static PointLatLng operator +(PointLatLng pt, SizeLatLng sz)
        {
            return new PointLatLng(pt.Lat + sz.HeightLat, pt.Lng + sz.WidthLng);
        }
    }

    public struct SizeLatLng
    {
        public SizeLatLng(double heightLat, double widthLng)
        {
            HeightLat = heightLat;
            WidthLng = widthLng;
        }

        public double HeightLat { get; set; }
        public double WidthLng { get; set; }
    }

    /// <summary>Area given by its north-west corner and its size in degrees.</summary>
    public struct RectLatLng
    {
        private double lat;
        private double lng;
        private double widthLng;
        private double heightLat;

        public static RectLatLng FromLTRB(double leftLng, double topLat, double rightLng, double bottomLat)
        {
            return new RectLatLng { lat = topLat, lng = leftLng, widthLng = rightLng - leftLng, heightLat = topLat - bottomLat };
        }

        public PointLatLng LocationMiddle => new PointLatLng(lat - heightLat / 2, lng + widthLng / 2);
    }

    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }
        public long Y { get; set; }

        public void Offset(long dx, long dy)
        {
            X += dx;
            Y += dy;
        }
    }

    public struct GSize
    {
        public GSize(long width, long height)
        {
            Width = width;
            Height = height;
        }

        public long Width { get; }
        public long Height { get; }
    }

    /// <summary>
    /// Spherical (Web) Mercator of 256 x 256 pixel tiles: at zoom z the world is 256 * 2^z pixels
    /// square, x grows eastwards from longitude -180 and y southwards from latitude 85.05112878.
    /// </summary>
    public class PureProjection
    {
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double EarthRadius = 6378137.0;

        public GSize TileSize { get; } = new GSize(256, 256);

        public GPoint FromLatLngToPixel(PointLatLng p, int zoom)
        {
            double lat = Clip(p.Lat, MinLatitude, MaxLatitude);
            double lng = Clip(p.Lng, -180, 180);
            double sinLat = Math.Sin(lat * Math.PI / 180);
            double x = (lng + 180) / 360;
            double y = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
            double mapSize = MapSize(zoom);
            return new GPoint((long)Clip(x * mapSize + 0.5, 0, mapSize - 1), (long)Clip(y * mapSize + 0.5, 0, mapSize - 1));
        }

        public PointLatLng FromPixelToLatLng(GPoint p, int zoom)
        {
            double mapSize = MapSize(zoom);
            double x = Clip(p.X, 0, mapSize - 1) / mapSize - 0.5;
            double y = 0.5 - Clip(p.Y, 0, mapSize - 1) / mapSize;
            return new PointLatLng(90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI, 360 * x);
        }

        public GPoint FromPixelToTileXY(GPoint p)
        {
            return new GPoint(p.X / TileSize.Width, p.Y / TileSize.Height);
        }

        public GPoint FromTileXYToPixel(GPoint p)
        {
            return new GPoint(p.X * TileSize.Width, p.Y * TileSize.Height);
        }

        /// <summary>Metres on the ground per pixel at the given zoom and latitude.</summary>
        public double GetGroundResolution(int zoom, double latitude)
        {
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / MapSize(zoom);
        }

        private double MapSize(int zoom)
        {
            return TileSize.Width * Math.Pow(2, zoom);
        }

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }
    }

    public enum GeoCoderStatusCode
    {
        Unknow = -1,
        G_GEO_SUCCESS = 200,
        G_GEO_BAD_REQUEST = 400,
        G_GEO_SERVER_ERROR = 500,
        G_GEO_MISSING_QUERY = 601,
        G_GEO_UNKNOWN_ADDRESS = 602,
        G_GEO_UNAVAILABLE_ADDRESS = 603,
        G_GEO_UNKNOWN_DIRECTIONS = 604,
        G_GEO_BAD_KEY = 610,
        G_GEO_TOO_MANY_QUERIES = 620,
        ExceptionInCode,
    }

    public interface GeocodingProvider
    {
        PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status);
    }

    public class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    /// <summary>Tile caches; no tile is ever loaded here, so they stay empty.</summary>
    public class GMaps
    {
        public TileCache PrimaryCache { get; } = new TileCache();
        public TileCache MemoryCache { get; } = new TileCache();
    }
}

namespace GMap.NET.Internals
{
    public class TileCache
    {
        /// <summary>Returns how many tiles stored before the date were removed: none is ever stored.</summary>
        public int DeleteOlderThan(DateTime date, int? type)
        {
            return 0;
        }

        public void Clear()
        {
        }
    }
}

namespace GMap.NET.ObjectModel
{
    // The callers import this namespace but use none of its types.
    internal static class NamespaceUse
    {
    }
}

namespace GMap.NET.MapProviders
{
    public class GMapProvider
    {
        protected GMapProvider(string name)
        {
            Name = name;
        }

        public static IWebProxy WebProxy { get; set; }
        public static int TimeoutMs { get; set; } = 5000;

        public string Name { get; }
        public PureProjection Projection { get; } = new PureProjection();
        public int? MaxZoom { get; protected set; }

        /// <summary>Address checked to see whether the tile server is reachable; none here.</summary>
        public string RefererUrl { get; protected set; } = string.Empty;

        public virtual void OnInitialized()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class EmptyProvider : GMapProvider
    {
        public static readonly EmptyProvider Instance = new EmptyProvider();

        private EmptyProvider() : base("None")
        {
        }
    }

    public class GoogleMapProvider : GMapProvider
    {
        public static readonly GoogleMapProvider Instance = new GoogleMapProvider();

        private GoogleMapProvider() : base("GoogleMap")
        {
        }
    }

    public class OpenStreetMapProvider : GMapProvider, GeocodingProvider
    {
        public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider();

        private OpenStreetMapProvider() : base("OpenStreetMap")
        {
        }

        /// <summary>The geocoding server is not reachable, so no place is ever found.</summary>
        public PointLatLng? GetPoint(string keywords, out GeoCoderStatusCode status)
        {
            status = GeoCoderStatusCode.ExceptionInCode;
            return null;
        }
    }

    /// <summary>A tile provider known only by its name.</summary>
    internal class NamedProvider : GMapProvider
    {
        public NamedProvider(string name) : base(name)
        {
        }
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider OpenStreetMap = OpenStreetMapProvider.Instance;
        public static readonly GMapProvider GoogleMap = GoogleMapProvider.Instance;
        public static readonly GMapProvider GoogleSatelliteMap = new NamedProvider("GoogleSatelliteMap");
        public static readonly GMapProvider BingMap = new NamedProvider("BingMap");
        public static readonly GMapProvider BingSatelliteMap = new NamedProvider("BingSatelliteMap");
        public static readonly GMapProvider OviMap = new NamedProvider("OviMap");
        public static readonly GMapProvider YandexMap = new NamedProvider("YandexMap");
        public static readonly GMapProvider YandexSatelliteMap = new NamedProvider("YandexSatelliteMap");
        public static readonly GMapProvider BaiduMap = new NamedProvider("BaiduMap");
        public static readonly GMapProvider BaiduSatelliteMap = new NamedProvider("BaiduSatelliteMap");

        public static readonly List<GMapProvider> List = new List<GMapProvider>
        {
            OpenStreetMap, GoogleMap, GoogleSatelliteMap, BingMap, BingSatelliteMap, OviMap,
            YandexMap, YandexSatelliteMap, BaiduMap, BaiduSatelliteMap,
        };
    }
}

namespace GMap.NET.WindowsPresentation
{
    /// <summary>WPF map control; no tiles reach it, so it shows nothing.</summary>
    public class GMapControl : ItemsControl
    {
    }

    /// <summary>Decoder of downloaded tile images for WPF; there are no tiles to decode here.</summary>
    public static class GMapImageProxy
    {
        public static void Enable()
        {
        }
    }

    /// <summary>Loads the tiles of an area into one bitmap; the tile servers are not reachable here.</summary>
    public class GMapLoader
    {
        public class ProgressEventArgs : EventArgs
        {
            public double Percent { get; set; }
            public double PercentOK { get; set; }
            public int TileNo { get; set; }
            public int TilesToRead { get; set; }
            public bool CurrTileRead { get; set; }
        }

        public delegate bool ProgressEventHandler(object sender, ProgressEventArgs e);

        public event ProgressEventHandler Progress;

        public BitmapSource LoadMap(GMapProvider provider, int zoom, RectLatLng area)
        {
            throw new WebException("Map tiles of " + provider + " cannot be loaded: the tile server is not reachable.", WebExceptionStatus.ConnectFailure);
        }
    }
}
