/*
 * Turns mouse-wheel turns over a Grid into horizontal scrolling of every ScrollViewer among the
 * Grid's direct children, and marks the event handled so no vertical scroll follows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace CANSpecReader
{
    ///<summary>
    ///Interaction logic for App.xaml
    ///</summary>
    public partial class App : Application, IStyleConnector
    {
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            foreach (object g in (sender as Grid).Children)
            {
                if(g is ScrollViewer)
                {
                    ScrollViewer scv = (ScrollViewer)g;
                    // Wheel down (negative Delta) scrolls right and wheel up scrolls left, one
                    // line per event whatever the size of Delta.
                    if(e.Delta < 0)
                        scv.LineRight();
                    else
                        scv.LineLeft();
                    e.Handled = true;
                }
            }
        }
    }
}
