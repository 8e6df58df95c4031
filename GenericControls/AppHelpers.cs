using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    public class AppHelpers
    {
        public static bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#endif
                return false;
            }
        }

        public static Visibility DebugVisibility
        {
            get
            {
                if (IsDebug)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public static Visibility ReleaseVisibility
        {
            get
            {
                if (IsDebug)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public static void StartWait()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void EndWait()
        {
            Mouse.OverrideCursor = null;
        }

        public static void setOwner(Window window, object ownerObject)
        {
            if (window == null)
                return;

            window.Dispatcher.Invoke(() => { _setOwner(window, ownerObject); });
        }

        private static void _setOwner(Window window, object ownerObject)
        {
            if (window == null)
                return;

            if (ownerObject == null)
            {
                window.Owner = null;
                window.Topmost = false;
                window.Topmost = true;
                return;
            }

            try
            {
                if (ownerObject is System.Windows.Forms.Form)
                {
                    System.Windows.Interop.WindowInteropHelper owner = new System.Windows.Interop.WindowInteropHelper(window);
                    owner.Owner = (ownerObject as System.Windows.Forms.Form).Handle;
                }
                else if (ownerObject is Window && window != (ownerObject as Window))
                {
                    //If we do not check the object equality, Windows' is not closed properly

                    window.Owner = ownerObject as Window;
                }
            }
            catch
            {
                _setOwner(window, null);
            }
        }

        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
                return null;

            if (parentObject is T)
                return parentObject as T;
            else
                return FindParent<T>(parentObject);
        }

        public static void RemoveAllChildren(Grid grid)
        {
            for (int index = grid.Children.Count - 1; index >= 0; index--)
            {
                UIElement element = grid.Children[index];

                if (element is Grid)
                {
                    RemoveAllChildren(element as Grid);
                }
                else if (element is Decorator)
                {
                    Decorator decorator = element as Decorator;

                    ContentControl Child = decorator.Child as ContentControl;

                    if (Child != null)
                        Child.Content = null;

                    decorator.Child = null;
                }

                grid.Children.Remove(element);
            }

            grid.Children.Clear();
        }
    }
}
