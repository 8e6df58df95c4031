/*
 * Keeps a serial-number combo box, the SelectedWrapper property and the bound Sensor settings in
 * step. When the user picks an entry in cbSerials, its wrapper becomes SelectedWrapper and that
 * wrapper's DeviceSerial is written into Sensor. When SelectedWrapper is set from outside, the
 * callback finds the matching DetectedSensors entry and selects it in the combo box.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for SensorStatusView.xaml
    /// </summary>
    public partial class SensorStatusView : UserControl
    {
        #region Sensor

        /// <summary>
        /// Settings object that receives the serial number of the chosen wrapper; it has no change
        /// callback, so replacing it does not touch the combo box.
        /// </summary>
        public TISF.SensorSettings Sensor
        {
            get { return (TISF.SensorSettings)GetValue(SensorProperty); }
            set { SetValue(SensorProperty, value); }
        }

        public readonly static DependencyProperty SensorProperty =
             DependencyProperty.Register("Sensor", typeof(TISF.SensorSettings), typeof(SensorStatusView),
             new PropertyMetadata() {PropertyChangedCallback = null } );

        #endregion       

        #region DetectedSensors

        /// <summary>
        /// Detected sensors keyed by a uint; the handler casts combo items to KeyValuePair entries
        /// of this dictionary.
        /// </summary>
        public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors
        {
            get { return (ObservableDictionary<uint, SensorTestProtocolWrapper>)GetValue(DetectedSensorsProperty); }
            set { SetValue(DetectedSensorsProperty, value); }
        }

        public readonly static DependencyProperty DetectedSensorsProperty =
             DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, SensorTestProtocolWrapper>), typeof(SensorStatusView),
             new PropertyMetadata() { PropertyChangedCallback = null });

        #endregion 

        #region SelectedWrapper

        public SensorTestProtocolWrapper SelectedWrapper
        {
            get { return (SensorTestProtocolWrapper)GetValue(SelectedWrapperProperty); }
            set { SetValue(SelectedWrapperProperty, value); }
        }

        public readonly static DependencyProperty SelectedWrapperProperty =
             DependencyProperty.Register("SelectedWrapper", typeof(SensorTestProtocolWrapper), typeof(SensorStatusView),
             new PropertyMetadata() { PropertyChangedCallback = OnSelectedWrapperPropertyChanged });


        /// <summary>
        /// Maps a new SelectedWrapper back to its dictionary entry so the combo box shows it; WPF
        /// only calls this when the stored value actually changes.
        /// </summary>
        private static void OnSelectedWrapperPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var selector = source as SensorStatusView;

            // Without a dictionary there is nothing to look up, so the combo box keeps its current
            // selection.
            if (selector.DetectedSensors == null)
            {
                return;
            }
           
            // The object casts make this a reference comparison, so only the same wrapper instance
            // matches; with no match, FirstOrDefault yields the default pair (key 0, null value).
            var selected = selector.DetectedSensors.FirstOrDefault(a => (object)a.Value == (object)selector.SelectedWrapper);                                                              
            selector.cbSerials.SelectedItem = selected;                     
        }

        #endregion             
       
        public SensorStatusView()
        {
            this.InitializeComponent();            
        }   

        

        private void OnSelectedSerialChanged(object sender, SelectionChangedEventArgs e)
        {

            SensorTestProtocolWrapper newValue = null;
            if (cbSerials.SelectedItem != null)
            {
                // Items are dictionary entries, so the wrapper is read from the pair's Value.
                newValue = ((KeyValuePair<uint, SensorTestProtocolWrapper>)cbSerials.SelectedItem).Value;
            }

            // Clearing the combo box sets SelectedWrapper to null and leaves Sensor untouched; a
            // non-null pick copies its serial into Sensor.
            SelectedWrapper = newValue;
            if (SelectedWrapper != null)
            {
                Sensor.SerialNumberAsUInt32 = SelectedWrapper.DeviceSerial;                
            }               
        }
    }
}
