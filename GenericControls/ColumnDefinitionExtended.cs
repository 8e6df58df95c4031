/*
 * A grid column definition that can be hidden through a Visible flag without losing its configured
 * width. Changing Visible re-runs coercion of Width and MinWidth. While the column is hidden, the
 * coercion callbacks force both to zero. Otherwise they pass the stored value through, so the
 * width set earlier returns when Visible goes back to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        public static DependencyProperty VisibleProperty;

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        static ColumnDefinitionExtended()
        {
            VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, new PropertyChangedCallback(OnVisibleChanged)));
            // Overriding the metadata also makes the default Width for this type one star, and
            // attaches the coercion callbacks that read Visible.
            WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, new CoerceValueCallback(CoerceWidth)));
            MinWidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(0.0, null, new CoerceValueCallback(CoerceMinWidth)));
        }

        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(VisibleProperty);
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(WidthProperty);
            obj.CoerceValue(MinWidthProperty);
        }

        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            if (!((ColumnDefinitionExtended)obj).Visible) return new GridLength(0);
            return nValue;
        }

        private static object CoerceMinWidth(DependencyObject obj, object nValue)
        {
            if (!((ColumnDefinitionExtended)obj).Visible) return 0.0;
            return nValue;
        }
    }
}
