/*
 * Walks up the visual tree from an element, starting with the element itself, and returns the
 * first node of type TAncestor, or null once the root or a parent that is not a UIElement is
 * reached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    public static class WPFUtils
    {
        public static TAncestor FindAncestor<TAncestor>(this UIElement uiElement) where TAncestor : DependencyObject
        {
            while (uiElement != null && !(uiElement is TAncestor))
            {
                uiElement = VisualTreeHelper.GetParent(uiElement) as UIElement;
            }

            return uiElement as TAncestor;
        }
    }
}
