/*
 * Turns live bus traffic into a list of timestamped BusMessage rows: each received group telegram
 * and each connection-state change becomes one row appended to ScanBusMessages. Starting a scan
 * resolves an interface, connects the Bus from InterfaceHelper and subscribes the two handlers;
 * stopping appends a stop row and disconnects, disposes and releases that bus. For each telegram
 * the sender is looked up first among devices seen in the current scan, then in the installation,
 * and the destination group address is described from that device's group addresses and cached for
 * the rest of the scan. Rows are restored from a project blob when the view model is built and
 * written back by SaveCurrentData. IsBusy and CurrentWork report interface selection work and gate
 * StartScanCommand.
 */
using Knx.Bus.Common.Configuration;
using Knx.Falcon.Sdk;
using NLog;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Common.Toolkit.Extension;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Helpers;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeMex.Omega.Services.Events;
using Button = System.Windows.Controls.Button;
using Cursors = System.Windows.Input.Cursors;
using JaldeMex.Omega.UI.Validation.Tools.DPT;
using JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages.Model;
using JaldeMex.Omega.Common.Controls;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages
{
    public class ScanBusMessagesViewModel : NotifyPropertyChangedBase
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Welsaria.Omega.Core.Model.Installation installation;
        /// <summary>
        /// Devices seen since the last scan start, reset in StartScanBusWork; used to skip
        /// installation lookups and, in wizard mode, published as the tool's results.
        /// </summary>
        private List<BusDevice> foundDevices;
        /// <summary>
        /// Cache from a telegram's destination string to its description, reset at each scan start;
        /// filled only when a known device's group address matches.
        /// </summary>
        private IDictionary<string, DestinationDescription> foundConnectionCodes;

        private ObservableCollection<BusMessage> scanBusMessages;
        private Bus bus;
        private bool isScanning;

        /// <summary>
        /// When true, each scan start clears earlier rows and every newly seen sender is published
        /// to the wizard through EventAggregator.
        /// </summary>
        public bool OpenedFromWizard { get; set; }

        public ObservableCollection<BusMessage> ScanBusMessages
        {
            get => scanBusMessages;
            set
            {
                scanBusMessages = value;
                OnPropertyChanged(nameof(ScanBusMessages));
            }
        }

        public bool IsScanning
        {
            get => isScanning;
            set
            {
                isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private string currentWork;
        public string CurrentWork
        {
            get => currentWork;
            set
            {
                currentWork = value;
                OnPropertyChanged(nameof(CurrentWork));
            }
        }

        private ICommand startScanCommand;
        public ICommand StartScanCommand
        {
            get
            {
                // Created once on first access; its CanExecute is re-read whenever WPF requeries,
                // which StopWork forces.
                return startScanCommand ?? (startScanCommand = new DelegateCommand(
                    StartScanExecute, StartScanCanExecute));
            }
        }

        private ICommand stopScanCommand;
        public ICommand StopScanCommand
        {
            get
            {
                return stopScanCommand ?? (stopScanCommand = new DelegateCommand(
                    StopScanExecute, this.StopScanCanExecute));
            }
        }


        private ICommand cleanMessagesCommand;
        public ICommand CleanMessagesCommand
        {
            get
            {
                return cleanMessagesCommand ?? (cleanMessagesCommand = new DelegateCommand(
                    CleanMessagesExecute, this.CleanMessagesCanExecute));
            }
        }

        /// <summary>
        /// installation must be assigned before LoadPreviousData, because the blob lookup is keyed
        /// by it; CurrentProject must therefore already be open when the view model is built.
        /// </summary>
        public ScanBusMessagesViewModel()
        {
            this.installation = ProjectManagerService.CurrentProject.Installation;
            var lastScanData = LoadPreviousData();
            // With no saved blob the list starts empty rather than null, which the clean command
            // and the handlers rely on.
            this.ScanBusMessages = lastScanData != null ? new ObservableCollection<BusMessage>(lastScanData.Messages) : new ObservableCollection<BusMessage>();
        }


        /// <summary>
        /// Start stays disabled while a scan runs and while interface selection is in progress
        /// (IsBusy).
        /// </summary>
        public bool StartScanCanExecute()
        {
            return !isScanning && !isBusy;
        }

        private void StartScanExecute()
        {
            StartScanBusWork();
        }

        #region StartScan
        /// <summary>
        /// Declared async void, so callers cannot await it; exceptions inside the try go to
        /// ExceptionHelper, and the finally runs StopWork on every path, including the early return
        /// when interface selection is cancelled, so the busy state and command states are always
        /// reset.
        /// </summary>
        public async void StartScanBusWork()
        {
            // Wizard runs start from an empty list; standalone use keeps earlier rows, including
            // those loaded from the blob.
            if (OpenedFromWizard) 
                this.ScanBusMessages.Clear();

            // Both per-scan caches are replaced before the handlers are attached, so no telegram
            // is ever matched against a previous scan's devices.
            this.foundDevices = new List<BusDevice>();
            this.foundConnectionCodes = new Dictionary<string, DestinationDescription>();
            try
            {
                if (!await GetOrInitialializeInterface())
                    return;

                var selectedInterface = InterfaceHelper.SelectedInterface;

                bus = InterfaceHelper.GetBusFromInterface(selectedInterface);

                // Handlers are attached after Connect, so a state change raised during Connect
                // itself is not added as a row.
                if (!bus.IsConnected)
                    bus.Connect();
                bus.StateChanged += BusOnStateChanged;
                bus.GroupValueReceived += BusOnGroupValueReceived;
                // Set only after connecting and subscribing succeeded; if anything throws,
                // IsScanning stays false and Stop stays disabled.
                IsScanning = true;
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleConnectionException(ex);
            }
            finally
            {
                StopWork();
            }
        }
        #endregion

        #region StopScan

        private bool StopScanCanExecute()
        {
            return this.isScanning;
        }

        private void StopScanExecute()
        {
            // ReceivedTime is the culture's short date followed by the time with milliseconds, for
            // example a date then 14:03:07.125.
            var time = DateTime.Now;
            var message = new BusMessage
            {
                ReceivedTime = $"{time:d} {time:HH:mm:ss.fff}",
                Service = Resources.Resources_Validation.txtStop,
                Info = Resources.Resources_Validation.txtStoppedListening
            };
            message.AddOnUi(this.ScanBusMessages);

            // bus is null when no scan has connected, so stopping then only adds the stop row;
            // afterwards bus is null again for the next start.
            if (bus != null)
            {
                bus.Disconnect();
                bus.Dispose();
                bus.StateChanged -= this.BusOnStateChanged;
                bus.GroupValueReceived -= this.BusOnGroupValueReceived;
                bus = null;
            }
            IsScanning = false;
        }
        #endregion

        #region Clean Messages
        /// <summary>
        /// Clean is enabled only when at least one row exists.
        /// </summary>
        private bool CleanMessagesCanExecute()
        {
            return this.ScanBusMessages != null && this.ScanBusMessages.Any();
        }


        /// <summary>
        /// Rows are removed only after the user confirms with Ok; any other answer leaves the list
        /// unchanged.
        /// </summary>
        private void CleanMessagesExecute()
        {
            var resp = ModalDialogWindow.ShowModalDialog(
                       System.Windows.Application.Current.MainWindow,
                       Resources.Resources_Validation.msgCleanMessagesList,
                       true,
                       Resources.Resources_Validation.titleCleanList,
                       DialogButtons.OkCancel,
                       DialogIcon.Question,
                       "",
                       "");
            if (resp == DialogButtonResult.Ok)
            {
                this.ScanBusMessages.Clear();

            }
        }
        #endregion


        private void StartWork(string msg)
        {
            this.IsBusy = true;
            this.CurrentWork = msg;
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF re-evaluate every CanExecute, so Start and Stop
        /// reflect the new IsBusy and IsScanning values without waiting for user input.
        /// </summary>
        private void StopWork()
        {
            IsBusy = false;
            this.CurrentWork = string.Empty;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Called when view is hidden
        /// </summary>
        public void LeaveView()
        {
            // Returns early when not scanning, so hiding the view while idle adds no stop row and
            // touches no bus.
            if (!isScanning) return;
            StopScanExecute();
        }

        /// <summary>
        /// Builds one row per telegram: sender name from the device lookup, Info from the decoded
        /// value, DestinationName from the cached or newly built description.
        /// </summary>
        private void BusOnGroupValueReceived(Knx.Bus.Common.GroupValueEventArgs obj)
        {
            var time = DateTime.Now;
            var busMessage = new BusMessage
            {
                ReceivedTime = $"{time:d} {time:HH:mm:ss.fff}",
                Service = Resources_Validation.txtFromBus,
                Priority = obj.TelegramPriority.ToString(),
                SourceAddress = obj.IndividualAddress.ToString(),
                DestinationAddress = obj.Address.ToString(),
            };

            var sourceAddress = obj.IndividualAddress.ToString();
            // Devices from this scan are matched by the individual address string; only a miss
            // falls back to the installation lookup.
            var device = foundDevices.FirstOrDefault(d => d.Address == sourceAddress) ??
                         DevicesHelper.GetInstallationDevice(installation, sourceAddress);

            DestinationDescription destinationDescription = null;

            // An unknown sender gets a placeholder device and no destination description, so its
            // value is decoded with an empty connection code and DestinationName stays empty.
            if (device == null)
                device = new BusDevice
                {

                    Name = Resources_Validation.txtUnknownDeviceName,
                    Address = sourceAddress,
                    Label = Resources_Validation.txtUnknownDeviceDescription,
                    Icon = ProductImageHelper.GetDefaultImage(false, ImageSize.Small),
                    IsUnknown = true
                };
            else
            {
                string groupAddress = busMessage.DestinationAddress;
                if (!string.IsNullOrEmpty(groupAddress))
                {
                    try
                    {
                        // A description built for an earlier telegram to the same group address is
                        // reused, skipping the search below.
                        foundConnectionCodes.TryGetValue(groupAddress, out destinationDescription);
                    }
                    catch { }

                    // Only devices with a CoreDevice are searched; each group address is formatted
                    // with GaToString and compared with the telegram's destination text.
                    if (destinationDescription == null && device.CoreDevice != null)
                    {
                        foreach (GroupAddress ga in device.CoreDevice.GetGroupAddresses())
                        {
                            string gaSt = Strings.GaToString(ga.Address);
                            if (!string.IsNullOrEmpty(gaSt) && gaSt.Equals(groupAddress))
                            {
                                string dp = ga.DatapointId;
                                // Joins device name, function name and datapoint id with '/',
                                // skipping empty parts, then appends " - " and the address; for
                                // example "Dimmer", "Light" and "DP1" give "Dimmer/Light/DP1 - "
                                // followed by ga.Address.
                                System.Text.StringBuilder sb = new System.Text.StringBuilder("");
                                if (!string.IsNullOrEmpty(device.Name))
                                {
                                    sb.Append(device.Name);
                                }
                                if (!string.IsNullOrEmpty(ga.Function.Name))
                                {
                                    if (sb.Length > 0)
                                        sb.Append('/');
                                    sb.Append(ga.Function.Name);
                                }
                                if (!string.IsNullOrEmpty(dp))
                                {
                                    if (sb.Length > 0)
                                        sb.Append('/');
                                    sb.Append(dp);
                                }
                                sb.Append(" - ");
                                sb.Append(ga.Address);
                                // The translator reads the datapoint's type ("9.001"), which the
                                // function's datapoint of that id carries.
                                string dpt = ga.Function.GetDatapoints().FirstOrDefault(d => d.Id == dp)?.MainCC.DPT;
                                destinationDescription = new DestinationDescription(dpt, sb.ToString());
                                // Cached so later telegrams to this group address skip the search;
                                // the loop stops at the first match.
                                foundConnectionCodes.Add(groupAddress, destinationDescription);
                                break;
                            }
                        }
                    }
                }
            }
            // Each device not yet in foundDevices is added and the whole list is published as a
            // new copy, so subscribers never hold the live list.
            if (this.OpenedFromWizard && !foundDevices.Contains(device))
            {
                foundDevices.Add(device);
                EventAggregator.Instance.Publish(new ToolResultEventMessage() { Results = new List<object>(foundDevices) });

            }

            busMessage.SourceName = device.Name;
            busMessage.Info = GetMessageType(obj.Value, destinationDescription != null ? destinationDescription.ConnectionCode : "");
            busMessage.DestinationName = destinationDescription != null ? destinationDescription.DestinationName : "";
            // The first matching flag wins, checked in this order; if none is set, Type stays
            // unset.
            if (obj.IsConfirmation) busMessage.Type = "Confirmation";
            else if (obj.IsRead) busMessage.Type = "Read";
            else if (obj.IsResponse) busMessage.Type = "Response";
            else if (obj.IsSecure) busMessage.Type = "Secure";
            else if (obj.IsWrite) busMessage.Type = "Write";
            busMessage.AddOnUi(this.ScanBusMessages);
        }


        /// <summary>
        /// Writes each byte as two uppercase hex digits separated by spaces, for example 0x0C, 0x1A
        /// giving "0C 1A", then appends " | " and the translator's value when it returns one.
        /// Values under 8 bits give a length of 0 and an empty string.
        /// </summary>
        private static string GetHexMessageType(Knx.Bus.Common.GroupValues.GroupValue value, string connectionCode)
        {
            string type = "";
            int length = value.SizeInBit / 8;
            if (length > 0)
            {
                StringBuilder sb = new StringBuilder(length * 3);
                foreach (byte b in value.Value)
                {
                    if (sb.Length > 0) sb.Append(' ');
                    sb.AppendFormat("{0:x2}", b);
                }
                type = sb.ToString().ToUpper();
                object objValue = DataPointTranslator.Instance.fromConnectionCode(connectionCode, value.Value);

                if (objValue != null)
                    type = type + " | " + objValue.ToString();


            }
            return type;
        }
        /// <summary>
        /// An 8-bit value whose first byte is 0 or 1 becomes "0 | " or "1 | " plus the Off or On
        /// text; every other 8-bit value and every other size goes to GetHexMessageType; a null
        /// value gives an empty string.
        /// </summary>
        private static string GetMessageType(Knx.Bus.Common.GroupValues.GroupValue value, string connectionCode)
        {
            string type = "";
            if (value != null)
            {
                if (value.SizeInBit == 8)
                {
                    if (value.Value != null)
                    {
                        type = value.Value[0].ToString();
                    }

                    type = type == "0" ? ("0 | " + Resources.Resources_Validation.txtOff) : (type == "1" ? ("1 | " + Resources.Resources_Validation.txtOn) : GetHexMessageType(value, connectionCode));
                }
                else
                {
                    type = GetHexMessageType(value, connectionCode);
                }
            }
            return type;
        }

        /// <summary>
        /// Records the connection status name as the row's Service, with no other fields.
        /// </summary>
        private void BusOnStateChanged(Knx.Bus.Common.BusConnectionStatus obj)
        {
            var time = DateTime.Now;
            var message = new BusMessage
            {
                ReceivedTime = $"{time:d} {time:HH:mm:ss.fff}",
                Service = obj.ToString(),
            };
            message.AddOnUi(this.ScanBusMessages);
        }

        private void BusOnLocalInterfaceAddressChanged(Knx.Bus.Common.IndividualAddress obj)
        {
            var time = DateTime.Now;
            var message = new BusMessage()
            {
                ReceivedTime = $"{time:d} {time:HH:mm:ss.fff}",
            };
            message.AddOnUi(this.ScanBusMessages);
        }

        /// <summary>
        /// ETS processes are killed before every scan start. An interface is searched on a
        /// background task while the busy text is shown; if none is found, the modal lets the user
        /// pick one, and only Cancel returns false.
        /// </summary>
        private async Task<bool> GetOrInitialializeInterface()
        {

            var selectedInterface = InterfaceHelper.SelectedInterface;
            EtsManager.Instance.KillAllETSProcesses();
            if (selectedInterface == null)
            {
                StartWork(Resources_Validation.statusInterfacesConnected);

                var result = await Task.Factory.StartNew(InterfaceHelper.SelectInterface);
                InterfaceHelper.SelectedInterface = result;

                StopWork();

                if (result == null)
                {
                    var dialogResult = ShowInterfaceSelectionModal();
                    if (dialogResult == DialogButtonResult.Cancel)
                        return false;
                }
            }
            return true;

        }


        /// <summary>
        /// The view model's button event closes the dialog, and the result is read from the view
        /// model after ShowDialog returns; the chosen interface is stored only for Ok or Next.
        /// </summary>
        private static DialogButtonResult ShowInterfaceSelectionModal()
        {
            var modalPage = new InterfaceModal();
            var dialog = new ModalDialogWindow(System.Windows.Application.Current.MainWindow,
                                        modalPage,
                                        true,
                                        Resources_Validation.titleSelectInterface,
                                        DialogButtons.OkCancel,
                                        DialogIcon.None,
                                        null,
                                        null,
                                        true, true, false);
            modalPage.interfaceModalViewModel.OnButtonClicked += dialog.OnRequestClose;

            dialog.ShowDialog();

            var dialogResult = modalPage.interfaceModalViewModel.DialogResult;

            if (dialogResult == DialogButtonResult.Ok || dialogResult == DialogButtonResult.Next)
                InterfaceHelper.SelectedInterface = modalPage.interfaceModalViewModel.SelectedInterface;

            return dialogResult;
        }
        #region SaveLoadData

        /// <summary>
        /// Reads the scan blob saved for this installation; the constructor treats a null result as
        /// no earlier data.
        /// </summary>
        private ScanBusDto LoadPreviousData()
        {
            return (ScanBusDto)ProjectManagerService.GetBlob<ScanBusDto>(installation, Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationScanBusBlobId());
        }

        /// <summary>
        /// Saves a copy of the current rows, so later changes to the list do not alter the saved
        /// DTO.
        /// </summary>
        public void SaveCurrentData()
        {
            var blobToSave = new ScanBusDto
            {
                Messages = new List<BusMessage>(ScanBusMessages)
            };
            ProjectManagerService.SaveBlob(installation, Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationScanBusBlobId(), blobToSave);
        }
        #endregion

        /// <summary>
        /// ConnectionCode holds the datapoint type text passed to the translator; it may be null
        /// when no datapoint carries the group address's datapoint id.
        /// </summary>
        private class DestinationDescription
        {
            public string ConnectionCode { get; set; }
            public string DestinationName { get; set; }
            public DestinationDescription(string connectionCode, string destinationName)
            {
                this.ConnectionCode = connectionCode;
                this.DestinationName = destinationName;
            }

        }
    }
}
