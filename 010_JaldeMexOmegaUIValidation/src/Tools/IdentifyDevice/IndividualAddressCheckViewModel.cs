using JaldeMex.Omega.Common.Toolkit;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    /// <summary>
    /// Identification by an individual address: holds the address asked and the device checked
    /// there, restored from the project.
    /// </summary>
    public class IndividualAddressCheckViewModel : NotifyPropertyChangedBase
    {
        private string individualAddress;
        private BusDevice device;

        public IndividualAddressCheckViewModel(BusDevice previousDevice)
        {
            Device = previousDevice;
            IndividualAddress = previousDevice?.Address;
        }

        public string IndividualAddress
        {
            get => individualAddress;
            set
            {
                individualAddress = value;
                OnPropertyChanged(nameof(IndividualAddress));
            }
        }

        public BusDevice Device
        {
            get => device;
            set
            {
                device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// Forgets the address and device when the tool is opened again from the wizard.
        /// </summary>
        public void CleanOnBack()
        {
            IndividualAddress = null;
            Device = null;
        }
    }
}
