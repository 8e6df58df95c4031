/*
 * A rectangle proxy that accepts only TMIBSettings as its Selectable and labels the rectangle with
 * that object's ToString.
 */
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// NOT IN USE!!!!
    /// </summary>
    [Obsolete()]
    public class TMIBControl : SelectableItemControl
    {
        public TMIBControl(MDXTMEMControl master)
            : base(master)
        {
        }

        public override ISelectable Selectable
        {
            get
            {
                return base.Selectable;
            }
            set
            {
                // Values of any other type, and null, are dropped, and the earlier Selectable and
                // label are kept.
                if (!(value is TMIBSettings))
                    return;
                base.Selectable = value;
                ((SmartFrame.Generic.ControlProxies.LabeledRectangle)rectangle.Stub).Label = ((TMIBSettings)Selectable).ToString();
            }
        }
    }
}
