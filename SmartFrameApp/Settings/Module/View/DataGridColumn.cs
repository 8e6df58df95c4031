using System;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// A grid column as the user arranged it: property Name, header Text, Width and Format
    /// ("Dec", "Hex", or text otherwise).
    /// </summary>
    [Serializable]
    public class DataGridColumn
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public int Width { get; set; }

        public string Format { get; set; }

        public DataGridColumn(string text, string name, int width)
        {
            Text = text;
            Name = name;
            Width = width;
        }
    }
}
