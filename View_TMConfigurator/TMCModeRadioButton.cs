/*
 * A radio button that also carries a TMCModes value, so code handling the checked button can read
 * which mode it stands for.
 */
namespace SmartFrame.Modules.View.TMConfigurator
{
    using SmartFrame.App.Settings.Module.View;
    using System.Windows.Forms;

    public class TMCModeRadioButton : RadioButton
    {
        #region public properties

        public TMCModes TMCMode { get; set; }

        #endregion public properties

        #region public constructors

        public TMCModeRadioButton()
        {
        }

        #endregion public constructors
    }
}
