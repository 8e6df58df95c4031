/*
 * Classifies cameras by their device-name string, derives per-model default protocols, ports and
 * stream paths, and builds connection URLs from those parts. CamManager holds the shared camera
 * configuration: cameras by int key, the channel display order and one optional single-mode
 * channel. One static recursive write lock guards all of it. AddCamera, RemoveCamera, UpdateCamera
 * and SetIndex change the store and forward the same call to every registered subscriber except
 * the one passed as master, so the subscriber that started a change is not called back. Register
 * replays every stored camera and then the channel order to a newly added subscriber, so
 * subscribers can join after cameras exist. An exception thrown by one subscriber is swallowed and
 * the remaining subscribers are still called.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Media.Media3D;

namespace SmartFrame.Generics.Manager
{
    /// <summary>
    /// CamManager: static utilities to support camera management
    /// </summary>
    public static class CamManagerUtil
    {
        // Camera model
        public const string DEVICE_RTSP = "SMS RTSP Source Filter";
        /// <summary>
        /// The Is... checks compare with ordinal, case-sensitive string equality, so a stored
        /// DeviceName must match these spellings exactly.
        /// </summary>
        public const string DEVICE_SMS_MJPEGCam = "SMS MJPEG-CAM Source Filter";
        public const string DEVICE_WEBcamC920 = "Logitech HD Pro Webcam C920";
        public const string DEVICE_WEBcamADS = "ADS DVD XPRESS DX2";
        public const string DEVICE_MJPEGCam = "MJPEG Cam";
        public const string DEVICE_Multichannel = "Multichannel";

        public static bool IsMultichannel(string DeviceName)
        { return DEVICE_Multichannel.Equals(DeviceName); }
        public static bool IsRTSP(string DeviceName)
        { return DEVICE_RTSP.Equals(DeviceName); }
        public static bool IsSMSMJPEGCam(string DeviceName)
        { return DEVICE_SMS_MJPEGCam.Equals(DeviceName); }
        /// <summary>
        /// SMS network sources are the RTSP source filter and the SMS MJPEG-CAM source filter; the
        /// plain MJPEG Cam is not one of them.
        /// </summary>
        public static bool IsSMSNet(string DeviceName)
        { return IsRTSP(DeviceName) || IsSMSMJPEGCam(DeviceName); }
        public static bool IsMJPEGCam(string DeviceName)
        { return DEVICE_MJPEGCam.Equals(DeviceName); }
        /// <summary>
        /// Analog means any name that is not Multichannel, RTSP or the plain MJPEG Cam, so the
        /// webcam names, unknown names and null all return true.
        /// </summary>
        public static bool IsAnalog(string DeviceName)
        { return !IsMultichannel(DeviceName) && !IsRTSP(DeviceName) && !IsMJPEGCam(DeviceName); }
        public static bool IsWEBcam(string DeviceName)
        { return IsWEBcamC920(DeviceName) || IsWEBcamADS(DeviceName); }
        public static bool IsWEBcamC920(string DeviceName)
        { return DEVICE_WEBcamC920.Equals(DeviceName); }
        public static bool IsWEBcamADS(string DeviceName)
        { return DEVICE_WEBcamADS.Equals(DeviceName); }

        /// <summary>
        /// The ICamItem overloads pass cam.DeviceName to the string checks, so a null cam throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsMultichannel(ICamItem cam)
        { return IsMultichannel(cam.DeviceName); }
        public static bool IsRTSP(ICamItem cam)
        { return IsRTSP(cam.DeviceName); }
        public static bool IsMJPEGCam(ICamItem cam)
        { return IsMJPEGCam(cam.DeviceName); }
        public static bool IsAnalog(ICamItem cam)
        { return IsAnalog(cam.DeviceName); }
        public static bool IsWEBcam(ICamItem cam)
        { return IsWEBcam(cam.DeviceName); }
        public static bool IsWEBcamC920(ICamItem cam)
        { return IsWEBcamC920(cam.DeviceName); }
        public static bool IsWEBcamADS(ICamItem cam)
        { return IsWEBcamADS(cam.DeviceName); }

        /// <summary> Check whether two streaming connections point to the same stream </summary>
        public static bool IsSimilar(IStreamingConnection stream, IStreamingConnection other)
        {
            // Both connections must be non-null, and address, port, user name and password must be
            // equal. Only the path ignores case, so "Video.CGI" and "video.cgi" name the same
            // stream; a null UserName, Password or Path on stream throws.
            if ((other != null) && (stream != null))
                if (stream.NetworkAddress.Equals(other.NetworkAddress))
                    if (stream.Port.Equals(other.Port) && stream.UserName.Equals(other.UserName) &&
                        stream.Password.Equals(other.Password))
                        return (stream.Path.ToLower().Equals(other.Path.ToLower()));

            return false;
        }
        public static CamModels PossibleVendor(string name, Streaming protocol, int port, string path)
        {
            // A match on the name wins; protocol, port and path are tried only when the name
            // contains no model name.
            CamModels result = PossibleVendor(name);
            if (result != CamModels.Unknown)
                return result;

            return PossibleVendor(protocol, port, path);
        }

        public static CamModels PossibleVendor(string name)
        {
            // Walks CamModels in declaration order and returns the first value whose name appears
            // case-insensitively inside name; for example, "my axis cam" yields Axis. A null name
            // throws.
            foreach (CamModels value in (CamModels[])Enum.GetValues(typeof(CamModels)))
            {
                if (name.ToLower().Contains(value.ToString().ToLower()))
                    return value;
            }

            return CamModels.Unknown;
        }

        public static CamModels PossibleVendor(Streaming protocol, int port, string path)
        {
            if (protocol == Streaming.Unknown)
                return CamModels.Unknown;

            // A model matches when port equals its default port for the protocol and path equals
            // its default path, with or without a leading slash; for example, rtsp with port 8554
            // and path "/us360.264" yields Bomex. Every http default port is 0, so for http only
            // port 0 can match.
            foreach (CamModels value in (CamModels[])Enum.GetValues(typeof(CamModels)))
            {
                // Check for default entries
                if (port == DefaultPort(protocol, value))
                {
                    // DefaultStreamPath returns an empty string instead of null, so the Equals
                    // calls below cannot throw on models without a path.
                    string _path = DefaultStreamPath(protocol, value);

                    if (_path.Equals(path))
                        return value;
                    if (("/" + _path).Equals(path))
                        return value;
                }
            }

            return CamModels.Unknown;
        }

        public static NetworkAddress DefaultIP(CamModels cam)
        {
            // Only Branetor has a fixed default address; all other models fall back to localhost.
            if (cam == CamModels.Branetor)
                return new NetworkAddress("192.168.17.168");

            return new NetworkAddress("localhost");
        }

        public static Streaming DefaultProtocol(CamModels cam)
        {
            // The rtsp models are exactly those with an rtsp path in camModelSpecificRtspPath;
            // every other model, Unknown included, defaults to http.
            switch (cam)
            {
                case CamModels.Branetor:
                case CamModels.Axis:
                case CamModels.Basler:
                case CamModels.Bomex:
                    return Streaming.rtsp;
                default:
                    return Streaming.http;
            }
        }

        public static string DefaultDeviceName(Streaming protocol)
        {
            // Only http selects the SMS MJPEG-CAM filter; rtsp, Unknown and any other value select
            // the SMS RTSP filter.
            if (protocol == Streaming.http)
                return DEVICE_SMS_MJPEGCam;
            else
                return DEVICE_RTSP;
        }

        public static Streaming String2Enum(string strProtocol)
        {
            // Is this a known protocol?
            try
            {
                // Parsing ignores case, so "RTSP" gives Streaming.rtsp; null, empty or unmatched
                // text throws and is mapped to Unknown below.
                return (Streaming)Enum.Parse(typeof(Streaming), strProtocol, true);
            }
            catch { }

            return Streaming.Unknown;
        }

        public static int DefaultPort(Streaming prot, CamModels cam)
        {
            int port = 0;

            // Only http and rtsp have defaults; any other protocol keeps 0, which
            // CreateConnectionString treats as "no port in the URL".
            switch (prot)
            {
                case Streaming.http:
                    port = camModelSpecificHttpPort(cam);
                    break;
                case Streaming.rtsp:
                    port = camModelSpecificRtspPort(cam);
                    break;
            }

            return port;
        }

        public static bool IsValuePort(int port)
        {
            // 0 is accepted and means that no port is written. Otherwise 80 through 65535 pass, so
            // 79 and 65536 fail.
            if (port == 0)
                return true;

            return ((port >= 80) && (port < 65536));
        }

        public static bool IsValid(ICamItem cam)
        {
            if (cam == null)
                return false;

            return cam.IsValid;
        }

        public static string CreateConnectionString(IStreamingConnection stream)
        {
            // Throws if stream is null, because its properties are read directly.
            return CreateConnectionString(stream.Protocol, stream.NetworkAddress, stream.Port, stream.Path, stream.UserName, stream.Password);
        }

        public static string CreateConnectionString(Streaming protocol, NetworkAddress ip, int port, string path,
                                                    string userName = null, string password = null)
        {
            // Unknown falls back to http, so the URL always gets a scheme.
            Streaming _prot = (protocol == Streaming.Unknown) ? Streaming.http : protocol;

            string strConnection = _prot.ToString() + @"://";

            // Credentials are written only when a user name exists, so a password without a user
            // name is dropped; user "admin" with password "pw" adds "admin:pw@".
            if (!string.IsNullOrEmpty(userName))
            {
                strConnection += userName;
                if (!string.IsNullOrEmpty(password))
                    strConnection += ":" + password;

                strConnection += "@";
            }

            // An address equal to IPAddress.None is replaced by a readable placeholder so the
            // string can still be shown; a null ip throws.
            strConnection += (!IPAddress.None.Equals(ip.AsIPAddress)) ? ip.ToString() : @"<ip address>";

            // Both 0 and ports outside the valid range are left out of the URL.
            if (IsValuePort(port))
                if (port > 0)
                    strConnection += ":" + port.ToString();

            strConnection += "/" + (path ?? string.Empty);

            return strConnection;
        }

        public static string DefaultStreamPath(Streaming prot, CamModels cam)
        {
            // Unknown protocols and models without a specific path end as an empty string rather
            // than null; PossibleVendor relies on this.
            string returnValue = null;

            switch (prot)
            {
                case Streaming.http:
                    returnValue = camModelSpecificHttpPath(cam);
                    break;
                case Streaming.rtsp:
                    returnValue = camModelSpecificRtspPath(cam);
                    break;
            }

            if (!string.IsNullOrEmpty(returnValue))
                return returnValue;

            return string.Empty;
        }

        public static float VideoSizeFit(VideoSizeDefinition requested, System.Drawing.Size actual)
        {
            // Returns the actual pixel count divided by the reference area of the requested
            // format, so 1280x720 against HD gives 921600 / 2073600 ≈ 0.44. Values above 1 mean
            // the image is larger than the reference; Native and any other format give 0.
            switch (requested)
            {
                case VideoSizeDefinition.HD:
                    return (((float)actual.Width) * ((float)actual.Height) / (1920f * 1080f));
                case VideoSizeDefinition.FullSize:
                    return (((float)actual.Width) * ((float)actual.Height) / (640f * 480f));
                case VideoSizeDefinition.QuarterSize:
                    return (((float)actual.Width) * ((float)actual.Height) / (320f * 270f));
            }
            return 0f;
        }

        /* Camera Model specific entries */

        private static int camModelSpecificHttpPort(CamModels camModel)
        {
            // No model has a specific http port, so every http default is 0 and the URL carries no
            // port.
            return 0;
        }

        private static int camModelSpecificRtspPort(CamModels camModel)
        {
            // 554 is the standard RTSP port; Branetor and Bomex are the two exceptions.
            switch (camModel)
            {
                case CamModels.Branetor:
                    return 553;
                case CamModels.Bomex:
                    return 8554;
                default:
                    return 554;
            }
        }

        private static string camModelSpecificHttpPath(CamModels camModel)
        {
            // Only these five models have an http MJPEG path; the null for all others becomes an
            // empty string in DefaultStreamPath.
            switch (camModel)
            {
                case CamModels.Axis:
                    return "axis-cgi/mjpg/video.cgi";
                case CamModels.Basler:
                    return "cgi-bin/mjpeg";
                case CamModels.Foscam:
                    return "videostream.cgi";
                case CamModels.Mobotix:
                    return "cgi-bin/faststream.jpg";
                case CamModels.Vivotek:
                    return "video.mjpg";
            }

            return null;
        }

        private static string camModelSpecificRtspPath(CamModels camModel)
        {
            switch (camModel)
            {
                case CamModels.Branetor:
                    return "stream";
                case CamModels.Axis:
                    return "axis-media/media.amp";
                case CamModels.Basler:
                    return "h264";
                case CamModels.Bomex:
                    return "us360.264";
            }
            return null;
        }
    }

    /// <summary>
    /// CamManager: manage access to the camera configuration
    /// </summary>
    public class CamManager : ICamSubscriber, ICamStatusInfoSubscriber
    {
        /// <summary>
        /// Created lazily by Instance. The public constructor still allows further instances, and
        /// they all share the static lock below.
        /// </summary>
        private static CamManager instance = null;
        /// <summary>
        /// Recursion support lets a subscriber that is called from inside a locked method call back
        /// into the manager on the same thread without deadlock.
        /// </summary>
        private static ReaderWriterLockSlim managerLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        // Current Camera configuration data
        private Dictionary<int, ICamItem> cameras = new Dictionary<int, ICamItem>();
        /// <summary>
        /// Display order of the camera keys. AddCamera appends to it, RemoveCamera removes from it,
        /// SetIndex replaces it only with a permutation of itself, and Reset clears it together
        /// with cameras.
        /// </summary>
        private List<int> channels = new List<int>();
        /// <summary>
        /// 0 means that no single channel is selected; RemoveCamera resets it to 0 when that camera
        /// is removed.
        /// </summary>
        private int singleModeChannel = new int(); // for single channel switch mode

        // all Subcribers to the camera configuration
        private List<ICamSubscriber> clients = new List<ICamSubscriber>();

        public CamManager() { }

        /// <summary>
        /// Public so that callers can hold the write lock across several manager calls. Each Lock
        /// must be matched by Unlock on the same thread, or ExitWriteLock throws.
        /// </summary>
        public static void Lock()
        {
            managerLock.EnterWriteLock();
        }
        public static void Unlock()
        {
            managerLock.ExitWriteLock();
        }

        /// <summary> Get the singleton </summary>
        public static CamManager Instance
        {
            get
            {
                // Taking the write lock before the null check prevents two threads from each
                // creating an instance.
                Lock();
                try
                {
                    if (instance == null)
                        instance = new CamManager();

                    return instance;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Reset manager
        /// </summary>
        public void Reset()
        {
            Lock();

            try
            {
                cameras.Clear();
                channels.Clear();
                singleModeChannel = 0;

                // Subscribers are dropped as well, so after a reset nobody is notified until they
                // register again.
                clients.Clear();
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// register another subscriber and update it's camera list
        /// </summary>
        /// <param name="client"></param>
        public void Register(ICamSubscriber client)
        {
            Lock();
            try
            {
                // A repeated registration is ignored, so the camera replay happens only once per
                // subscriber.
                if (clients.Contains(client))
                    return;

                clients.Add(client);
                // ToArray takes a snapshot, so a callback cannot disturb the enumeration. The cast
                // to CamExchangeSettings holds because AddCamera stores only such objects, and a
                // camera whose replay throws is skipped.
                foreach (CamExchangeSettings camData in cameras.Values.ToArray())
                {
                    try
                    {
                        client?.AddCamera(this, camData);
                    }
                    catch { continue; }
                }

                if (client == null)
                    return;

                // After the cameras, the client receives the current channel order and single-mode
                // channel, with this manager as master.
                client.SetIndex(this, channels, singleModeChannel);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// unregister subscriber after being switched to passive mode
        /// </summary>
        /// <param name="client"></param>
        public void Unregister(ICamSubscriber client)
        {
            Lock();
            try
            {
                // Removing a subscriber that is not registered does nothing.
                clients.Remove(client);
            }
            finally
            {
                Unlock();
            }
        }

        public int NextKey
        {
            get
            {
                Lock();
                try
                {
                    // Reads the current keys under the lock and lets CollectionHelper pick the
                    // next key value from them.
                    return SmartFrame.Basic.CollectionHelper.GetNextKeyValue(cameras.Keys);
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public ICollection<ICamItem> GetCameras()
        {
            Lock();
            try
            {
                // The array is a copy of the references. Callers can enumerate it without the
                // lock, but changing an item changes the stored object without notifying
                // subscribers.
                return cameras.Values.ToArray();
            }
            finally
            {
                Unlock();
            }
        }

        public int[] GetChannels(out int singleModeChannel)
        {
            Lock();
            try
            {
                // Both values are read under one lock, so the order and the single-mode channel
                // are consistent with each other.
                singleModeChannel = this.singleModeChannel;
                return channels.ToArray();
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// add a camera and notify all clients
        /// </summary>
        /// <param name="master"></param>
        /// <param name="camData"></param>
        public bool AddCamera(ICamSubscriber master, ICamItem camData)
        {
            Lock();
            try
            {
                if (master == null)
                    return false;

                // IsValid also rejects a null camData. As with a null master or a duplicate key,
                // nothing is stored and nobody is notified.
                if (!CamManagerUtil.IsValid(camData))
                    return false;

                if (cameras.ContainsKey(camData.Key))
                    return false;  // key should be unique

                // A new CamExchangeSettings is built from camData, so later changes to the
                // caller's object reach the store only through UpdateCamera.
                CamExchangeSettings cam = CamExchangeSettings.Create(camData);
                if (cam == null)
                    return false;

                cameras[camData.Key] = cam;
                // New cameras are appended at the end of the channel order.
                channels.Add(cam.Key);

                foreach (ICamSubscriber client in clients)
                {
                    // Notify all except the master
                    try
                    {
                        // Subscribers receive the caller's camData, not the stored copy.
                        if (!master.Equals(client))
                            client?.AddCamera(master, camData);
                    }
                    catch { continue; }
                }

                return true;
            }
            catch { }
            finally
            {
                Unlock();
            }
            // Reached only when an exception escaped the body, for example from Create.
            return false;
        }

        /// <summary>
        /// remove a camera and notify all clients
        /// </summary>
        /// <param name="master"></param>
        /// <param name="key"></param>
        public bool RemoveCamera(ICamSubscriber master, int key)
        {
            Lock();
            try
            {
                if (master == null)
                    return false;

                if (!cameras.ContainsKey(key))
                    return false;

                // Subscribers are notified before the camera leaves the store, so a callback on
                // this thread can still find it through GetCameras.
                foreach (ICamSubscriber client in clients)
                {
                    // Notify all except the master
                    try
                    {
                        if (!master.Equals(client))
                            client?.RemoveCamera(master, key);
                    }
                    catch { continue; }
                }

                channels.Remove(key);
                cameras.Remove(key);

                // The single-mode selection must not point to a camera that no longer exists.
                if (singleModeChannel == key)
                    singleModeChannel = 0;

                return true;
            }
            catch { }
            finally
            {
                Unlock();
            }

            return false;
        }

        public bool UpdateCamera(ICamSubscriber master, ICamItem camData, params string[] fields)
        {
            Lock();
            try
            {
                if (master == null)
                    return false;

                int key = (camData == null) ? -1 : camData.Key;

                // If the key is not stored, the store is left unchanged, but subscribers are still
                // notified and the method returns true.
                if (cameras.ContainsKey(key))
                {
                    CamExchangeSettings cameraData = cameras[camData.Key] as CamExchangeSettings;
                    if (cameraData == null)
                        return false;

                    // fields limits which properties are copied; an empty list copies everything,
                    // as CamExchangeSettings.Update specifies.
                    if (!cameraData.Update(camData, fields))
                        return false;
                }

                foreach (ICamSubscriber client in clients)
                {
                    // Notify all except the master
                    try
                    {
                        if(!master.Equals(client))
                            client?.UpdateCamera(master, camData, fields);
                    }
                    catch { continue; }
                }

                return true;
            }
            catch { }
            finally
            {
                Unlock();
            }

            return false;
        }

        public bool SetIndex(ICamSubscriber master, List<int> keyOrder, int singleMode)
        {
            // Checked before locking because it needs no shared state.
            if (keyOrder == null)
                return false;

            Lock();
            try
            {
                // keyOrder must be a permutation of the current channels: same count, and every
                // existing key present. With channels [1,2,3], [3,1,2] passes, but [1,2] and
                // [1,2,4] fail.
                if (keyOrder.Count != channels.Count)
                    return false;

                foreach (int key in channels)
                    if (!keyOrder.Contains(key))
                        return false;

                // A non-zero single mode must be one of the keys; 0 clears the selection.
                if ((singleMode != 0) && !keyOrder.Contains(singleMode))
                    return false;

                // ToList stores a copy, so later changes to the caller's list do not alter the
                // stored order.
                channels = keyOrder.ToList();
                singleModeChannel = singleMode;

                foreach (ICamSubscriber client in clients)
                {
                    // Notify all except the master
                    try
                    {
                        if (!master.Equals(client))
                            client?.SetIndex(master, keyOrder, singleMode);
                    }
                    catch { continue; }
                }

                return true;
            }
            catch { }
            finally
            {
                Unlock();
            }

            return false;
        }

        public void UpdateCameraStatus(ICamSubscriber master, ICamItem camData, string text, SwitchLevel level)
        {
            // Status messages are only forwarded; the manager stores no status.
            if (master == null)
                return;

            Lock();
            try
            {
                foreach (ICamSubscriber client in clients)
                {
                    // Notify all except the master
                    try
                    {
                        if (!master.Equals(client))
                            (client as ICamStatusInfoSubscriber)?.UpdateCameraStatus(master, camData, text, level);
                    }
                    catch { continue; }
                }
            }
            catch { }
            finally
            {
                Unlock();
            }
        }
    }
}
