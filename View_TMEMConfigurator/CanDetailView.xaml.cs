/*
 * WPF user control that uses a TMIBConnectionView passed to its constructor as the data context
 * for the bindings declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for CanDetailView.xaml
    /// </summary>
    public partial class CanDetailView : UserControl
    {


        TMIBConnectionView m_canView;

        public CanDetailView()
        {
            InitializeComponent();
            init();
        }
        public CanDetailView(TMIBConnectionView canView)
        {

            m_canView = canView;
            // The data context is assigned before InitializeComponent, so bindings see it as soon
            // as the XAML elements are created; the parameterless constructor leaves it unset.
            this.DataContext = m_canView;

            InitializeComponent();
            init();
        }

        protected void init()
        {

        }



        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
        }
    }



}
