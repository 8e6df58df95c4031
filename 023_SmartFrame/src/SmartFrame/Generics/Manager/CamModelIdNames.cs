namespace SmartFrame.Generics.Manager
{
    /// <summary>
    /// Device names offered for selection; the same strings CamManagerUtil compares a camera's
    /// DeviceName with.
    /// </summary>
    public static class CamModelIdNames
    {
        public const string WEBcamC920 = CamManagerUtil.DEVICE_WEBcamC920;
        public const string WEBcamADS = CamManagerUtil.DEVICE_WEBcamADS;
        public const string MJPEGCam = CamManagerUtil.DEVICE_MJPEGCam;
        public const string RTSP = CamManagerUtil.DEVICE_RTSP;
        public const string SMS_MJPEGCam = CamManagerUtil.DEVICE_SMS_MJPEGCam;
    }
}
