/*
 * Trigger feature bit flags: either none, or all eight low bits set.
 */
using System;
using SmartFrame.Basic;


namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{    
     [Flags]
     public enum TriggerFeatures : int
    {
         NONE = 0,
         ALL_FEATURES = 0xff
    }
}
