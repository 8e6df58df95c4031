/*
 * A user control whose code does nothing beyond loading its XAML layout in the constructor.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using System.Windows.Controls;
    using Microsoft.Win32;
    using SmartFrame.Modules.View.TMEMConfigurator.TISF;
    using SmartFrame.Modules.View.TMEMConfigurator.Helper;
    
    public partial class ResourceSource : UserControl
    {
        #region constructor

        public ResourceSource()
        {
            this.InitializeComponent();
        }

        #endregion constructor
    }
}
