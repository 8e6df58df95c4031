using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Small helpers shared by the windows and settings.
    /// </summary>
    public partial class HelperMethods
    {
        private static HelperMethods instance;

        public static HelperMethods Instance => instance ?? (instance = new HelperMethods());

        /// <summary>
        /// The colour of the value on the map between min and max; outsideColor for a value
        /// outside or an empty range.
        /// </summary>
        public Color GetColorOfMap(ColorMaps colorMap, float value, float min, float max, Color outsideColor)
        {
            if (!(max > min) || !(value >= min) || value > max)
            {
                return outsideColor;
            }
            return GetColorOfMap(colorMap, value, min, max, 255);
        }

        /// <summary>
        /// Factor of the screen resolution to the 96 dpi the windows were designed for.
        /// </summary>
        public static SizeF GetDPIScaleSizeF()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new SizeF(graphics.DpiX / 96f, graphics.DpiY / 96f);
            }
        }

        /// <summary>
        /// Sets the value of a NumericUpDown, kept within its range, without raising the given
        /// ValueChanged handler.
        /// </summary>
        public static void UpdateNUDValue(NumericUpDown nud, float value, EventHandler valueChanged)
        {
            nud.ValueChanged -= valueChanged;
            decimal newValue = (decimal)value;
            nud.Value = Math.Max(nud.Minimum, Math.Min(nud.Maximum, newValue));
            nud.ValueChanged += valueChanged;
        }

        /// <summary>
        /// The number a text holds, ignoring surrounding blanks: decimal, or hexadecimal after
        /// "0x" ("0xFFFFFFFF" gives -1). Text that holds no number throws, which callers use to
        /// reject it.
        /// </summary>
        public int ParseToInt(string text)
        {
            string trimmed = text.Trim();
            if (trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.Parse(trimmed.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return int.Parse(trimmed);
        }

        private readonly System.Collections.Generic.Dictionary<object, System.Collections.Generic.List<string>> sensorNames =
            new System.Collections.Generic.Dictionary<object, System.Collections.Generic.List<string>>();

        /// <summary>
        /// Keeps the names of the sensors a settings collection refers to by number (the sensors of
        /// the loaded CAN specification); null forgets them.
        /// </summary>
        public void SetSensorNames(object collection, System.Collections.Generic.List<string> names)
        {
            if (collection == null)
                return;
            lock (sensorNames)
            {
                if (names == null)
                    sensorNames.Remove(collection);
                else
                    sensorNames[collection] = names;
            }
        }

        /// <summary>
        /// The kept name of sensor number index of the collection, else "Sensor index".
        /// </summary>
        public string GetSensorName(object collection, int index)
        {
            lock (sensorNames)
            {
                System.Collections.Generic.List<string> names;
                if (collection != null && sensorNames.TryGetValue(collection, out names) && index >= 0 && index < names.Count)
                    return names[index];
            }
            return "Sensor " + index;
        }

        /// <summary>
        /// Starts the worker with the argument unless it is running. Called from another thread
        /// than the one of the program's first form, the start is handed to that thread, so the
        /// worker's completion events run there.
        /// </summary>
        public void CheckForInvokationAndRunBGW(System.ComponentModel.BackgroundWorker worker, object argument = null)
        {
            Form uiForm = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (uiForm != null && uiForm.IsHandleCreated && uiForm.InvokeRequired)
            {
                uiForm.BeginInvoke(new Action(() => CheckForInvokationAndRunBGW(worker, argument)));
                return;
            }
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync(argument);
            }
        }

        /// <summary>
        /// baseValue to the power of exponent, e.g. Power(2, 4) = 16; the bit masks are Power(2, n) - 1.
        /// </summary>
        public long Power(long baseValue, int exponent)
        {
            long result = 1;
            for (int i = 0; i < exponent; i++)
            {
                result *= baseValue;
            }
            return result;
        }

        /// <summary>
        /// Blocks the calling thread for the given time in milliseconds.
        /// </summary>
        public void RealTimeWait(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Gives the child controls (and grid columns) of a control the texts their names have in
        /// the resources of the control's assembly; names without an entry keep their text.
        /// </summary>
        public void LocalizeControl(Control control)
        {
            LocalizeControl(control, SmartFrame.Basic.LocalizationUtil.GetResourceManager(control.GetType()));
        }

        /// <summary>
        /// The text of an enum value (key enum_Type_Value) from the resources the owner's assembly
        /// embeds; without one, the value's name.
        /// </summary>
        public string GetLocalizedEnumValueString(Enum value, object owner)
        {
            string key = string.Format(SmartFrame.Basic.LocalizationUtil.SFEnumValueResourceFormat, value.GetType().Name, value);
            System.Reflection.Assembly assembly = owner.GetType().Assembly;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(".resources", StringComparison.Ordinal))
                {
                    string text = new System.Resources.ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly).GetString(key);
                    if (text != null)
                    {
                        return text;
                    }
                }
            }
            return value.ToString();
        }

        private static void LocalizeControl(Control control, System.Resources.ResourceManager resources)
        {
            Func<string, string> lookUp = name =>
            {
                try { return string.IsNullOrEmpty(name) ? null : resources.GetString(name); }
                catch (System.Resources.MissingManifestResourceException) { return null; }
            };
            foreach (Control child in control.Controls)
            {
                child.Text = lookUp(child.Name) ?? child.Text;
                DataGridView grid = child as DataGridView;
                if (grid != null)
                {
                    foreach (DataGridViewColumn column in grid.Columns)
                    {
                        column.HeaderText = lookUp(column.Name) ?? column.HeaderText;
                    }
                }
                LocalizeControl(child, resources);
            }
        }
    }
}
