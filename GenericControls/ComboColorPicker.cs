using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Drop-down of the named colours, each shown as a swatch. A colour set that has no name is
    /// added as an entry of its own.
    /// </summary>
    public class ComboColorPicker : ComboBox
    {
        public ComboColorPicker()
        {
            foreach (PropertyInfo pi in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                AddColor((Color)pi.GetValue(null, null), pi.Name);
            }
        }

        public Color SelectedColor
        {
            get
            {
                Rectangle swatch = SelectedItem as Rectangle;
                return swatch == null ? Colors.Transparent : ((SolidColorBrush)swatch.Fill).Color;
            }
            set
            {
                Rectangle swatch = Items.OfType<Rectangle>().FirstOrDefault(r => ((SolidColorBrush)r.Fill).Color == value);
                SelectedItem = swatch ?? AddColor(value, value.ToString());
            }
        }

        private Rectangle AddColor(Color color, string name)
        {
            Rectangle swatch = new Rectangle() { Width = 40, Height = 12, Fill = new SolidColorBrush(color), ToolTip = name };
            Items.Add(swatch);
            return swatch;
        }
    }
}
