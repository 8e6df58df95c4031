/*
 * Supplies shared WPF resources and helpers for declaring dependency properties and routed events.
 * SharedResourceDictionary loads each source URI once, and later dictionaries with that URI merge
 * the cached instance. ResourcesHelper lazily loads a theme dictionary for style lookup and
 * exposes an embedded font both to WPF, through a pack URI, and to System.Drawing, through a
 * private font collection. The proxy classes register a property or event at construction and then
 * get, set or raise it through the stored identifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartFrame.WPF.Controls
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        private Uri _sourceUri;

        public Uri Source
        {
            get
            {
                return _sourceUri;
            }
            set
            {
                // The first dictionary given a URI loads it and becomes the cached instance, and
                // later ones merge that instance, so the XAML is parsed once per URI; a null URI
                // throws as a dictionary key.
                _sourceUri = value;
                if (!SharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    SharedDictionaries.Add(value, this);
                }
                else
                    this.MergedDictionaries.Add(SharedDictionaries[value]);
            }
        }

        /// <summary>
        /// Static and only ever added to, so cached dictionaries stay alive and are shared by every
        /// instance.
        /// </summary>
        private static Dictionary<Uri, ResourceDictionary> SharedDictionaries { get; } =
                new Dictionary<Uri, ResourceDictionary>();
    }

    public static class ResourcesHelper
    {
        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        private static ResourceDictionary _res = null;

        /// <summary>
        /// Gets the relevant style from the commons resource dictionary.
        /// </summary>
        /// <param name="styleName">Name of the style.</param>
        public static Style GetStyle(string styleName)
        {
            // A missing key yields null from the indexer; a resource that is not a Style throws
            // InvalidCastException.
            return (Style)Res[styleName];
        }

        /// <summary>
        /// Gets the resource dictionary for the commons.
        /// </summary>
        /// <value>The resource dictionary.</value>
        internal static ResourceDictionary Res
        {
            get
            {
                // Loaded on first access and reused; if the load is not a ResourceDictionary, _res
                // stays null and the next access loads again.
                if (_res == null)
                {
                    _res = Application.LoadComponent(new Uri("GenericControls;component/Themes/generics_TrafficUI_Basics.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                return _res;
            }
        }

        private static System.Drawing.Text.PrivateFontCollection fontCollection = null;
        private static PrivateFontCollection FontCollection
        {
            get
            {
                if (fontCollection == null)
                {
                    // The bytes are registered twice: with the private collection so
                    // System.Drawing can enumerate the family, and with GDI through
                    // AddFontMemResourceEx; the font count it returns is ignored.
                    fontCollection = new PrivateFontCollection();
                    byte[] FontData = Properties.Resources.Font_Awesome_5_Free_Solid_900;

                    IntPtr fontMemoryPointer = Marshal.AllocCoTaskMem(FontData.Length);
                    Marshal.Copy(FontData, 0, fontMemoryPointer, FontData.Length);

                    uint dummy = 0;
                    fontCollection.AddMemoryFont(fontMemoryPointer, FontData.Length);
                    AddFontMemResourceEx(fontMemoryPointer, (uint)FontData.Length, IntPtr.Zero, ref dummy);
                    // GDI+ reads the bytes for as long as the collection lives, so they are never
                    // freed; the collection lives until the process ends.

                }
                return fontCollection;
            }
        }

        /// <summary>
        /// The part after # names the font family that WPF looks for in the font files under that
        /// resource folder.
        /// </summary>
        public readonly static System.Windows.Media.FontFamily FontAwesomeSolid =
            new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/"), "/GenericControls;component/Resources/#Font Awesome 5 Free Solid");

        public readonly static System.Windows.Media.Typeface FontAwesomeSolidTypeFace =
            new System.Windows.Media.Typeface(FontAwesomeSolid, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);


        public static System.Drawing.FontFamily FontAwesomeSolidDrawing 
        {
            get
            {
                // First access triggers the font load above.
                return FontCollection.Families[0];
            }
        }

        /// <summary>
        /// Get returns null when the load gave no dictionary, the key is missing, or the resource
        /// is not a T.
        /// </summary>
        public class TrafficUI
        {
            private ResourceDictionary resources;

            public TrafficUI(string source)
            {
                resources =
                     Application.LoadComponent(new Uri(source, UriKind.Relative))
                     as ResourceDictionary;
            }

            public T Get<T>(string resKey) where T : DispatcherObject
            {
                if (resources == null)
                    return null;

                return resources[resKey] as T;
            }

        }

        /// <summary>
        /// Created by the type initializer, so its XAML loads when ResourcesHelper is first used.
        /// </summary>
        public static TrafficUI VectorGraphics = new TrafficUI("GenericControls;component/Themes/TrafficUIElements/TMCElements/TrafficUIVectorGraphics.xaml");
    }

    public class PropertyProxyBase
    {
        protected static void DoNothing(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Registration happens per instance, so a second proxy with the same name and owner throws
    /// from DependencyProperty.Register.
    /// </summary>
    public class PropertyProxy<StubType, OwnerType> : PropertyProxyBase
    where OwnerType : DependencyObject
    {
        private readonly DependencyProperty proxy;

        /// <summary>
        /// The default comes from StubType's parameterless constructor, which throws for reference
        /// types without one.
        /// </summary>
        public PropertyProxy(string name)
            : this(name, (StubType)Activator.CreateInstance(typeof(StubType)),
                        new PropertyChangedCallback(DoNothing)) { }

        public PropertyProxy(string name, PropertyChangedCallback OnPropertyChanged)
            : this(name, (StubType)Activator.CreateInstance(typeof(StubType)),
                        OnPropertyChanged) { }

        public PropertyProxy(string name, StubType defaultValue)
            : this(name, defaultValue, new PropertyChangedCallback(DoNothing)) { }

        public PropertyProxy(string name, StubType defaultValue, PropertyChangedCallback OnPropertyChanged)
        {
            proxy = DependencyProperty.Register(name, typeof(StubType), typeof(OwnerType), new PropertyMetadata(defaultValue, OnPropertyChanged));
        }

        public DependencyProperty Property { get { return proxy; } }

        public StubType Get(OwnerType obj)
        {
            return (StubType)obj.GetValue(proxy);
        }

        public void Set(OwnerType obj, StubType value)
        {
            obj.SetValue(proxy, value);
        }
    }

    public abstract class RoutedEventProxy<OwnerType>
    {
        private readonly RoutedEvent proxy;

        protected RoutedEventProxy(String name, RoutingStrategy strategy)
        {
            proxy = EventManager.RegisterRoutedEvent(
                        name, strategy, typeof(RoutedEventHandler), typeof(OwnerType)
                    );
        }

        public void Raise(UIElement owner)
        {
            owner.RaiseEvent(new RoutedEventArgs(proxy));
        }

        /// <summary>
        /// The one-argument overload leaves the source unset, so RaiseEvent uses the owner.
        /// </summary>
        public void Raise(UIElement owner, object sender)
        {
            owner.RaiseEvent(new RoutedEventArgs(proxy, sender));
        }
    }

    public class BubbleEventProxy<OwnerType> : RoutedEventProxy<OwnerType>
    {
        protected BubbleEventProxy(String name)
            : base(name, RoutingStrategy.Bubble) { }
    }

    public class TunnelEventProxy<OwnerType> : RoutedEventProxy<OwnerType>
    {
        protected TunnelEventProxy(String name)
            : base(name, RoutingStrategy.Tunnel) { }
    }

    public class DirectEventProxy<OwnerType> : RoutedEventProxy<OwnerType>
    {
        protected DirectEventProxy(String name)
            : base(name, RoutingStrategy.Direct) { }
    }
}
