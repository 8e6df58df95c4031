/*
 * Converts System.Drawing.Font values to and from their string form through the Font type
 * converter that TypeDescriptor returns, so fonts can be kept as text. Both directions swallow any
 * exception and return null, so callers must treat null as a missing or unreadable font.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;

namespace SmartFrame.App.Manager.Helper
{
    public static class FontXmlConverter
    {

        public static string ConvertToString(System.Drawing.Font font)
        {
            try
            {
                // A null font returns null without consulting the converter.
                if (font != null)
                {
                    System.Drawing.FontConverter converter = (System.Drawing.FontConverter)TypeDescriptor.GetConverter(typeof(System.Drawing.Font));
                    return converter.ConvertToString(font);
                }
            }
            catch
            {
                // empty
            }
            return null;
        }

        public static System.Drawing.Font ConvertToFont(string fontString)
        {
            try
            {
                System.Drawing.FontConverter converter = (System.Drawing.FontConverter)TypeDescriptor.GetConverter(typeof(System.Drawing.Font));
                return (System.Drawing.Font)converter.ConvertFromString(fontString);
            }
            catch
            {
                // empty
            }
            return null;
        }

    }

}
