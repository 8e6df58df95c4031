using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace SmartFrame.Modules.View.TargetDraw.Settings
{
    /// <summary>
    /// Stands for a Color in XML settings files ([XmlElement(Type = typeof(XmlColor))]): written
    /// as its ARGB value in hex, e.g. "FFFF0000" for red.
    /// </summary>
    public class XmlColor
    {
        private Color color = Color.Black;

        public XmlColor()
        {
        }

        public XmlColor(Color color)
        {
            this.color = color;
        }

        [XmlText]
        public string Argb
        {
            get { return color.ToArgb().ToString("X8"); }
            set { color = Color.FromArgb(int.Parse(value, NumberStyles.HexNumber)); }
        }

        public static implicit operator Color(XmlColor xmlColor)
        {
            return xmlColor.color;
        }

        public static implicit operator XmlColor(Color color)
        {
            return new XmlColor(color);
        }
    }
}
