using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    /// <summary>
    /// Identification by the telegrams devices send: holds the devices seen, restored from the
    /// project.
    /// </summary>
    public class BusMessagesIdentificationViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<BusDevice> devicesFound;

        public BusMessagesIdentificationViewModel(List<BusDevice> previousDevices)
        {
            DevicesFound = previousDevices != null ? new ObservableCollection<BusDevice>(previousDevices) : new ObservableCollection<BusDevice>();
        }

        public ObservableCollection<BusDevice> DevicesFound
        {
            get => devicesFound;
            set
            {
                devicesFound = value;
                OnPropertyChanged(nameof(DevicesFound));
            }
        }

        /// <summary>
        /// Empties the list when the tool is opened again from the wizard.
        /// </summary>
        public void CleanOnBack()
        {
            DevicesFound = new ObservableCollection<BusDevice>();
        }

        /// <summary>
        /// Null rather than an empty list when nothing was found.
        /// </summary>
        public List<BusDevice> GetFoundDevices()
        {
            return DevicesFound.Any() ? new List<BusDevice>(DevicesFound) : null;
        }
    }
}
