using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Standalone;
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
    /// Identification by the telegrams devices send: while it listens, each device sending one is
    /// listed (the project device at its address, else an unknown one), the latest sender first.
    /// The list is restored from the project.
    /// </summary>
    public class BusMessagesIdentificationViewModel : NotifyPropertyChangedBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Installation installation;
        private ObservableCollection<BusDevice> devicesFound;
        private Bus bus;
        private bool isListening;
        private ICommand listenCommand;

        public BusMessagesIdentificationViewModel(Installation installation, List<BusDevice> previousDevices)
        {
            this.installation = installation;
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

        public bool IsListening
        {
            get => isListening;
            set
            {
                isListening = value;
                OnPropertyChanged(nameof(IsListening));
            }
        }

        /// <summary>
        /// Starts listening, or stops while listening.
        /// </summary>
        public ICommand ListenCommand => listenCommand ??= new DelegateCommand(ListenExecute);

        private async void ListenExecute()
        {
            if (IsListening)
            {
                LeaveView();
            }
            else
            {
                await StartListeningAsync();
            }
        }

        /// <summary>
        /// Connects through the selected interface (chosen first when there is none) and listens
        /// to the telegrams on the bus.
        /// </summary>
        public async Task StartListeningAsync()
        {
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
                bus.GroupValueReceived += BusOnGroupValueReceived;
                IsListening = true;
            }
            catch (Exception ex)
            {
                logger.Error("StartListeningAsync : " + ex);
                LeaveView();
                ExceptionHelper.HandleConnectionException(ex);
            }
        }

        /// <summary>
        /// Stops listening and lets the bus go; called when the tool is left.
        /// </summary>
        public void LeaveView()
        {
            if (bus != null)
            {
                bus.GroupValueReceived -= BusOnGroupValueReceived;
                bus.Disconnect();
                bus.Dispose();
                bus = null;
            }
            IsListening = false;
        }

        private void BusOnGroupValueReceived(GroupValueEventArgs args)
        {
            string address = args.IndividualAddress.ToString();
            var device = DevicesFound.FirstOrDefault(d => d.Address == address)
                         ?? DevicesHelper.GetInstallationDevice(installation, address)
                         ?? new BusDevice { Name = Resources_Validation.txtUnknownDeviceName, Address = address, Label = Resources_Validation.txtUnknownDeviceDescription, IsUnknown = true };
            device.LastTimestamp = DateTime.Now.ToString();

            // A new list each time: telegrams come on the bus's thread, and a known sender's row
            // shows its new time at the top.
            DevicesFound = new ObservableCollection<BusDevice>(new[] { device }.Concat(DevicesFound.Where(d => d != device)));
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
