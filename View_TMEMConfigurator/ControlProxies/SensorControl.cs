/*
 * A blue rectangle proxy for a sensor. It accepts only SensorSettings as its Selectable and labels
 * the rectangle with that object's ToString.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Drawing;
using Brushes = System.Drawing.Brushes;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// NOT IN USE!!!!
    /// </summary>
    [Obsolete()]
    public class SensorControl : SelectableItemControl
    {
        /// <summary>
        /// rectangle.Stub is the LabeledRectangle that the base class created in its field
        /// initializer, so this cast holds.
        /// </summary>
        public SensorControl(MDXTMEMControl master) :
            base(master)
        {
            ((SmartFrame.Generic.ControlProxies.LabeledRectangle)rectangle.Stub).RectColor = Brushes.Blue;
        }
        public override SmartFrame.Generic.Interfaces.ISelectable Selectable
        {
            get
            {
                return base.Selectable;
            }
            set
            {
                // Any other value, null included, is ignored, and the previous Selectable and
                // label stay in place.
                if (!(value is SensorSettings))
                    return;
                base.Selectable = value;
                ((SmartFrame.Generic.ControlProxies.LabeledRectangle)rectangle.Stub).Label = ((SensorSettings)Selectable).ToString();
            }
        }
    }
}
