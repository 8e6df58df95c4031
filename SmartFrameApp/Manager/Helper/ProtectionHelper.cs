namespace SmartFrame.App.Manager.Helper
{
    /// <summary>
    /// Registration state of the installation. Registration needs an access code from the
    /// registration office for this installation's request code; none has been entered here, so
    /// the installation runs unregistered and the features that need a registration stay locked.
    /// </summary>
    public class ProtectionHelper
    {
        public enum ProtectionSwitches
        {
            unregistered,
            full_registry,
        }

        private static ProtectionHelper instance;

        public static ProtectionHelper Instance => instance ?? (instance = new ProtectionHelper());

        private ProtectionHelper()
        {
        }

        public ProtectionSwitches ProtectionSwitch => ProtectionSwitches.unregistered;

        /// <summary>
        /// The PC is verified when the installation is fully registered (the download sends its
        /// SMS wake-up only then).
        /// </summary>
        public bool Verified => ProtectionSwitch == ProtectionSwitches.full_registry;

        /// <summary>
        /// A US registration is a kind of full registration, which this installation does not
        /// have.
        /// </summary>
        public bool isRegisteredUS => false;

        /// <summary>
        /// A customer registration (the TMEM configurator hides device lists for it) is a kind of
        /// full registration, which this installation does not have.
        /// </summary>
        public bool IsSyvilinCustomer() => false;

        /// <summary>
        /// Virtual devices are a feature of a full registration.
        /// </summary>
        public bool VirtualDeviceSupported() => Verified;

        /// <summary>
        /// Country restrictions a registration can carry.
        /// </summary>
        public enum RegisterRestrictions
        {
            None,
            RestrictAccess,
        }

        /// <summary>
        /// The country restriction of the registration; an unregistered installation has no
        /// country code registered, so none.
        /// </summary>
        public RegisterRestrictions RegisteredCountryCode => RegisterRestrictions.None;
    }
}
