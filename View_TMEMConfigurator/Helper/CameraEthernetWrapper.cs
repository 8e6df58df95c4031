/*
 * Wraps one camera's CameraSettings in the EthernetWrapper base, seeding both the new and the
 * current network address from the camera's stored address. UpdateAttachmentInfo copies the unit
 * type and display name from the sensor whose serial number matches the camera's.
 * CameraSelectableCheck then combines that unit type with the camera's active flag and firmware
 * version into CameraSelectable. Selecting the camera through IsSelected also sets the base
 * ChangeNetworkSettings flag to the same value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using double4 = System.Collections.Generic.KeyValuePair<int, double>;
using uint4 = System.Collections.Generic.KeyValuePair<int, uint>;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    ///<summary>Class <c>CameraEthernetWrapper</c> to handle the changes regarding ethernetWrapper mechanism </summary>
    public class CameraEthernetWrapper : EthernetWrapper
    {
        #region Constructors
        public CameraEthernetWrapper(CameraSettings s)
        {
            Settings = s;
            // Two separate instances are built from the same address, so the edited address and
            // the current one are distinct objects.
            NetworkAddressNew = new NetworkAddress(Settings.NetworkAddress.Addr);
            NetworkAddressCurrent = new NetworkAddress(Settings.NetworkAddress.Addr);
        }
        #endregion

        #region Data
        public CameraSettings Settings { get; private set; }
        private String attachedSensor;
        private bool camSelectable;
        private bool camselected;

        #endregion

        #region Public Methods
        
        public void UpdateAttachmentInfo(ICollection<SensorSettings> sensors)
        {
            // A serial number of "0" returns at once, leaving UnitType and AttachedSensor as they
            // were.
            if (Settings.SerialNumber == "0")
                return;

            // The loop has no break, so with duplicate serial numbers the last matching sensor
            // wins; with no match nothing changes.
            foreach (var element in sensors)
            {
                if (Settings.SerialNumber == element.SerialNumber)
                {
                    UnitType = element.UnitType;
                    attachedSensor = element.HMIName;
                }
            }
        }
        /// <summary>
        /// For Displaying the name of the attached sensor
        /// </summary>
        public string AttachedSensor
        {
            get
            {
                return attachedSensor;
            }
        }

        public void CameraSelectableCheck()
        {
            // All three conditions must hold, and UnitType here is the value UpdateAttachmentInfo
            // copied, so that call should come first.
            if (Settings.IsActive == true && UnitType == UnitType.Camera && Settings.FirmwareVersion != String.Empty)
            {
                camSelectable = true;
            }
            else
            {
                camSelectable= false; 
            }
            // CameraSelectable has no setter, so this notification is what refreshes bound views.
            NotifyPropertyChanged("CameraSelectable");
        }

        public bool CameraSelectable
        {
            get
            {
                return camSelectable;
            }
        }

        public bool IsSelected
        {
            get
            {
                return camselected;
            }
            set
            {
                camselected = value;
                ChangeNetworkSettings = value;
                NotifyPropertyChanged("IsSelected");
            }
        }


        #endregion
    }
}
