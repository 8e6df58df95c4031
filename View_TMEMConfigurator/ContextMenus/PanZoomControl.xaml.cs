/*
 * Turns clicks on the PanZoom buttons into view changes on the TMEM control: zoom in steps of 10,
 * pan in steps of 20, reset to bird view, and rotate by 22.5 degrees. A single handler tells the
 * buttons apart by the event's OriginalSource.
 */
using System.Windows.Controls;
using SmartFrame.Basic;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for PanZoomControl.xaml
    /// </summary>
    public partial class PanZoomControl : UserControl
    {
        private MDXTMEMControl TMEMControl;
        public PanZoomControl(MDXTMEMControl ctrl)
        {
            this.TMEMControl = ctrl;
            InitializeComponent();
        }

        /// <summary>
        /// Horizontal buttons change the second MoveControl argument and vertical buttons the
        /// first, with left and up positive. The spin buttons are tested last, and only when the
        /// orientation tool is hidden and its menu item is enabled; otherwise their clicks do
        /// nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == PanZoom.btnZoomPlus)
                TMEMControl.Zoom(10);
            else if (e.OriginalSource == PanZoom.btnZoomMinus)
                TMEMControl.Zoom(-10);
            else if (e.OriginalSource == PanZoom.btnMoveLeft)
                TMEMControl.MoveControl(0, 20);
            else if (e.OriginalSource == PanZoom.btnMoveRight)
                TMEMControl.MoveControl(0, -20);
            else if (e.OriginalSource == PanZoom.btnMoveUp)
                TMEMControl.MoveControl(20, 0);
            else if (e.OriginalSource == PanZoom.btnMoveDown)
                TMEMControl.MoveControl(-20, 0);
            else if (e.OriginalSource == PanZoom.btnReset)
            { TMEMControl.HandleNewFileEvent(); TMEMControl.SetToBirdView(); }
            else if (!TMEMControl.WorldOrientationTool.Visible && TMEMControl.Master.tsmiOrientationTool.Enabled)
            {
                // This step is added to the current orientation angle, which is therefore treated
                // as radians. Sixteen presses turn the view a full circle.
                System.Double OrientationChange = BaseAngle.Deg2Rad(22.5);

                if (e.OriginalSource == PanZoom.btnSpinLeft)
                    TMEMControl.SetToBirdView(TMEMControl.CurrentViewOrientationAngle - OrientationChange);
                else if (e.OriginalSource == PanZoom.btnSpinRight)
                    TMEMControl.SetToBirdView(TMEMControl.CurrentViewOrientationAngle + OrientationChange);
            }
        }
    }
}
