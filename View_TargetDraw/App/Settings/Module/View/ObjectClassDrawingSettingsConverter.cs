/*
 * Supplies the one-line property-grid text for ObjectClassDrawingSettings while keeping its
 * members expandable beneath it. The text is the localized label of the enabled flag followed by
 * its localized value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw.Properties;

namespace SmartFrame.App.Settings.Module.View
{
    public class ObjectClassDrawingSettingsConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Check if we can convert an object to the given type
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context,
                                          Type destinationType)
        {
            // Adds ObjectClassDrawingSettings as a target type on top of what the base supports;
            // ConvertTo below handles only the string case itself.
            return (destinationType == typeof(ObjectClassDrawingSettings)) || (base.CanConvertTo(context, destinationType));
        }

        /// <summary>
        /// Convert to destinationType
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
                                         CultureInfo culture,
                                         object value,
                                         Type destinationType)
        {
            if ((destinationType == typeof(string)) &&
                (value is ObjectClassDrawingSettings))
            {
                ObjectClassDrawingSettings settings = (ObjectClassDrawingSettings)value;
                // For example, with drawing enabled the text is the resource label, a colon and a
                // space, then the localized form of true.
                return Resources.disp_ObjectClassDrawingEnabled
                       + ": "
                       + LocalizationUtil.GetLocalizedString(settings.ObjectClassDrawingEnabled);
            }

            // Always call base, in case of standard processing
            return base.ConvertTo(context, culture, value, destinationType);
        }


    }

}
