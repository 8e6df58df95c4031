namespace SmartFrame.App.Forms.Helper
{
    /// <summary>
    /// WPF controls in this Windows Forms program need a WPF Application object for their
    /// resources; EnsureApplication creates it once, without taking over the program's shutdown.
    /// </summary>
    public static class WPFIntegration
    {
        public static void EnsureApplication()
        {
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
        }
    }
}
