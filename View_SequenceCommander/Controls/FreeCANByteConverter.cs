/*
 * Formats a numeric value as an uppercase hexadecimal string for WPF binding and parses hex text
 * back through HexTypeConverter as a ushort, returning 0 whenever parsing throws.
 */
using System;
using SmartFrame.Modules.View.SequenceCommander;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmartFrame.App;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.View.SMSCommand;
using System.Windows.Media.Animation;
using System.Globalization;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Modules.View.SequenceCommander.Controls
   {
   public class FreeCANByteConverter : BaseHMIConverter, System.Windows.Data.IValueConverter
      {
         public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
            {
            // X2 only sets a minimum of two digits, so 10 gives "0A" and 300 gives "12C"; values
            // outside the UInt16 range make ToUInt16 throw.
            return System.Convert.ToUInt16(value).ToString("X2");
            }

         public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
            {
            try
               {
               return HexTypeConverter.ParseHexString(value as string, culture, typeof(ushort));
               }
            catch
               {
               }

            return 0;
            }
      }
}
