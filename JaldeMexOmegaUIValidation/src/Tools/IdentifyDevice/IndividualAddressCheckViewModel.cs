using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.UI.Validation.Helpers;
using JaldeMex.Omega.UI.Validation.Resources;
using Knx.Bus.Common;
using Knx.Falcon.Sdk;
using NLog;
using Welsaria.Omega.Core.Model;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    /// <summary>
    /// Identification by an individual address: asks the device at the typed address on the bus
    /// (whether it answers, its mask version, serial number and programming mode) and names the
    /// project device there. The address and device are restored from the project.
    /// </summary>
    public class IndividualAddressCheckViewModel : NotifyPropertyChangedBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Installation installation;
        private string individualAddress;
        private BusDevice device;
        private bool answers;
        private ushort maskVersion;
        private string serialNumber;
        private ProgrammingMode programmingMode = ProgrammingMode.Unknown;
        private ICommand checkCommand;

        public IndividualAddressCheckViewModel(Installation installation, BusDevice previousDevice)
        {
            this.installation = installation;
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

        /// <summary>
        /// The project device at the address, an unknown one when only the bus has one there, else
        /// null.
        /// </summary>
        public BusDevice Device
        {
            get => device;
            set
            {
                device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        public bool Answers
        {
            get => answers;
            set
            {
                answers = value;
                OnPropertyChanged(nameof(Answers));
            }
        }

        public ushort MaskVersion
        {
            get => maskVersion;
            set
            {
                maskVersion = value;
                OnPropertyChanged(nameof(MaskVersion));
            }
        }

        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public ProgrammingMode ProgrammingMode
        {
            get => programmingMode;
            set
            {
                programmingMode = value;
                OnPropertyChanged(nameof(ProgrammingMode));
            }
        }

        public ICommand CheckCommand => checkCommand ??= new DelegateCommand(CheckExecute, () => KnxHelper.IsValidIndividualAddress(IndividualAddress));

        private async void CheckExecute()
        {
            await CheckAsync();
        }

        /// <summary>
        /// Connects through the selected interface (chosen first when there is none) and reads the
        /// device at the address; what was read before is cleared first.
        /// </summary>
        public async Task CheckAsync()
        {
            string address = IndividualAddress;
            Answers = false;
            MaskVersion = 0;
            SerialNumber = null;
            ProgrammingMode = ProgrammingMode.Unknown;
            Device = DevicesHelper.GetInstallationDevice(installation, address);

            Bus bus = null;
            try
            {
                if (!await InterfaceSelectionHelper.GetOrInitializeInterfaceAsync())
                {
                    return;
                }

                bus = InterfaceHelper.GetBusFromInterface(InterfaceHelper.SelectedInterface);
                if (!bus.IsConnected)
                {
                    bus.Connect();
                }
                await Task.Run(() => ReadDevice(bus, address));
            }
            catch (Exception ex)
            {
                logger.Error("CheckAsync : " + ex);
                ExceptionHelper.HandleConnectionException(ex);
            }
            finally
            {
                bus?.Disconnect();
                bus?.Dispose();
            }
        }

        private void ReadDevice(Bus bus, string address)
        {
            if (!bus.Network.PingIndividualAddress(address, true, TimeSpan.FromMilliseconds(250)))
            {
                return;
            }

            using var knxDevice = bus.OpenDevice(address, ConnectionModes.Control);
            Answers = true;
            Device ??= new BusDevice { Name = Resources_Validation.txtUnknownDeviceName, Address = address, Label = Resources_Validation.txtUnknownDeviceDescription, IsUnknown = true };
            MaskVersion = knxDevice.MaskVersion;
            ProgrammingMode = KnxHelper.GetFalconProgrammingMode(knxDevice);
            SerialNumber = Convert.ToHexString(KnxHelper.GetFalconSerialNumber(knxDevice));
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
