/*
 * Scans one bus line for devices that are in programming mode and collects them as a list the view
 * can bind to. The scan command toggles between starting and stopping. Starting resolves a bus
 * interface first, asking the user with a modal when none can be selected automatically, then
 * connects and pings every device number on the line from a background task. Each device that
 * answers and reports programming mode on is matched against the current project's installation,
 * or added as an unknown placeholder. Cancellation comes from either the view model's own token
 * source or an external token, and the final list is always published as a tool result event. Line
 * validation for the view goes through the IDataErrorInfo indexer, which keeps error texts in
 * Messages.
 */
using Knx.Bus.Common;

using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Common.Toolkit.Extension;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Helpers;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Resources;

using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Bus = Knx.Falcon.Sdk.Bus;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;


namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    public class ProgModeIdentificationViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private readonly Installation installation;

        /// <summary>
        /// Linked with the internal token in ScanLineWork, so a caller can cancel the scan
        /// independently of the Stop command; also cancels the automatic interface lookup.
        /// </summary>
        public CancellationToken ExternalToken;
        /// <summary>
        /// Replaced at the start of every scan; ScanLineStop cancels whichever source the current
        /// scan created.
        /// </summary>
        public CancellationTokenSource InternalTokenSource;
        private CancellationToken internalToken;
        private string lineToScan;
        private bool isScanning;
        private bool isBusy;
        private string currentWork;

        private ObservableCollection<BusDevice> devicesFound;
        private ICommand scanLineCommand;


        public bool OpenedFromWizard { get; set; }


        public string LineToScan
        {
            get { return lineToScan; }
            set
            {
                lineToScan = value;
                OnPropertyChanged("LineToScan");
            }
        }
        public bool IsScanning
        {
            get { return isScanning; }
            set
            {
                isScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        public string CurrentWork
        {
            get { return currentWork; }
            set
            {
                currentWork = value;
                OnPropertyChanged("CurrentWork");
            }
        }
        public ObservableCollection<BusDevice> DevicesFound
        {
            get { return devicesFound; }
            set
            {
                devicesFound = value;
                OnPropertyChanged("DevicesFound");
            }
        }

        public ICommand ScanLineCommand
        {
            get
            {
                // Created lazily once; CanExecute is re-evaluated when StopWork calls
                // InvalidateRequerySuggested.
                return scanLineCommand ?? (scanLineCommand = new DelegateCommand(ScanLineExecute, ScanLineCanExecute));
            }
        }
        public bool ScanLineCanExecute()
        {
            return KnxHelper.IsValidLineAddress(LineToScan);
        }
        /// <summary>
        /// The same command acts as Start or Stop depending on whether a scan is running.
        /// </summary>
        public void ScanLineExecute()
        {
            if (IsScanning)
            {
                ScanLineStop();
            }
            else
            {
                ScanLineStart();
            }
        }
        public void ScanLineStart()
        {
            ScanLineWork();
        }
        private void ScanLineStop()
        {
            InternalTokenSource.Cancel();
        }
        /// <summary>
        /// Exceptions are handled inside because the method is async void. DevicesFound is reset
        /// first, so devices passed to the constructor are discarded once a new scan starts.
        /// </summary>
        public async void ScanLineWork()
        {
            DevicesFound = new ObservableCollection<BusDevice>();
            InternalTokenSource = new CancellationTokenSource();
            internalToken = InternalTokenSource.Token;

            using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(internalToken, ExternalToken);
            Bus bus = null;
            try
            {
                bus = null;
                IsScanning = true;
                if (await GetOrInitialializeInterface())
                {
                    DisplayConnectionInterface busInterface = InterfaceHelper.SelectedInterface;
                    bus = InterfaceHelper.GetBusFromInterface(busInterface);

                    // A bus that is already connected is reused without reconnecting.
                    if (!bus.IsConnected)
                    {
                        bus.Connect();
                    }
                    IsScanning = true;
                    await ScanLineAsync(bus, linkedCts.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.Error($"ScanLineWork : {e}");
                ExceptionHelper.HandleConnectionException(e);
            }
            finally
            {
                StopWork();
                IsScanning = false;
                // bus stays null when no interface was obtained or when a failure happened before
                // assignment, hence the null-conditional calls.
                bus?.Disconnect();
                bus?.Dispose();
                // Runs on success, cancellation and error alike; Results is a new list, so later
                // resets of DevicesFound do not change what was published.
                EventAggregator.Instance.Publish(new ToolResultEventMessage() { Tool = DiagnosticToolType.IdentificationLine, Results = new List<object>(devicesFound) });
            }
        }
        private async Task ScanLineAsync(Bus bus, CancellationToken token)
        {
            StartWork(Resources_Validation.statusScanningLine + " " + LineToScan);
            DisplayConnectionInterface busInterface = InterfaceHelper.SelectedInterface;

            // The loop runs on the thread pool; if the token is already cancelled, Task.Run throws
            // OperationCanceledException, which ScanLineWork swallows.
            await Task.Run(() =>
            {
                // Device numbers 0 to 255 cover one line.
                for (int didx = 0; didx < 256; didx++)
                {
                    // Cancellation is checked once per address, so a Stop takes effect only after
                    // the current ping or device read finishes, and the task then ends without
                    // throwing.
                    if (token.IsCancellationRequested) return;

                    // Integer percentage, for example didx 128 gives 128*100/256 = 50; the last
                    // address shows 99.
                    int progress = didx * 100 / 256;

                    CurrentWork = string.Format("{0} {1} : {2}%", Resources_Validation.statusScanningLine, LineToScan, progress);
                    // For example, LineToScan "1.1" and didx 5 give "1.1.5".
                    string individual_address = $"{LineToScan}.{didx}";

                    // The interface's own address is skipped; the comparison is by string form.
                    if (individual_address == busInterface.IndividualAddress.ToString())
                        continue;

                    try
                    {
                        // Each silent address costs up to 250 ms, so a mostly empty line can take
                        // about 64 seconds.
                        if (!bus.Network.PingIndividualAddress(individual_address, true, TimeSpan.FromMilliseconds(250)))
                        {
                            continue;
                        }

                        // The device connection is disposed at the end of each iteration,
                        // including on continue.
                        using var device = bus.OpenDevice(individual_address, ConnectionModes.Control);
                        if (KnxHelper.GetFalconProgrammingMode(device) != ProgrammingMode.On)
                        {
                            continue;
                        }
                        byte[] serialNumber = KnxHelper.GetFalconSerialNumber(device);

                        // A device missing from the installation is still listed, flagged
                        // IsUnknown with default name, label and image.
                        BusDevice busDevice = DevicesHelper.GetInstallationDevice(installation, individual_address, device.MaskVersion, serialNumber, true) ?? new BusDevice()
                        {
                            Name = Resources_Validation.txtUnknownDeviceName,
                            Address = individual_address,
                            Label = Resources_Validation.txtUnknownDeviceDescription,
                            Icon = ProductImageHelper.GetDefaultImage(false, ImageSize.thumbnail),
                            IsUnknown = true
                        };

                        DevicesFound.AddOnUi(busDevice);
                        OnPropertyChanged("DevicesFound");
                    }
                    catch (Exception e)
                    {
                        // Any failure is logged and rethrown, ending the whole scan; ScanLineWork
                        // then reports it through the connection exception handler.
                        logger.Error($"ScanLineAsync : {e}");
                        throw;
                    }
                }
            }, token);
        }

        /// <summary>
        /// The installation is captured once here and used to match scanned devices;
        /// previousDevices is copied, not bound.
        /// </summary>
        public ProgModeIdentificationViewModel(string line, List<BusDevice> previousDevices)
        {
            Messages = new Dictionary<string, string>();

            installation = ProjectManagerService.CurrentProject.Installation;

            IsScanning = false;
            LineToScan = line;
            DevicesFound = previousDevices != null ? new ObservableCollection<BusDevice>(previousDevices) : new ObservableCollection<BusDevice>();
        }

        private void StartWork(string msg)
        {
            IsBusy = true;
            CurrentWork = msg;
        }
        /// <summary>
        /// Also forces commands to re-query CanExecute, since the scan state has changed.
        /// </summary>
        private void StopWork()
        {
            IsBusy = false;
            CurrentWork = string.Empty;
            CommandManager.InvalidateRequerySuggested();
        }

        public void CleanOnBack()
        {
            DevicesFound = new ObservableCollection<BusDevice>();
            IsScanning = false;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing was found; otherwise a copy.
        /// </summary>
        public List<BusDevice> GetFoundDevices()
        {
            if (!devicesFound.Any())
                return null;
            return new List<BusDevice>(DevicesFound);
        }

        #region Validations
        /// <summary>
        /// Only LineToScan is validated; every other column returns an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                if (columnName == "LineToScan")
                {
                    if (!KnxHelper.IsValidLineAddress(LineToScan))
                    {
                        result = Resources_Validation.txtErrorScanLine;
                        // An existing message for the field is kept, not overwritten.
                        AddErrorMessage("LineToScan", result);
                    }
                    else
                    {
                        RemoveErrorMessage("LineToScan");
                    }
                }

                return result;
            }
        }
        public string Error { get; }

        public Dictionary<string, string> Messages { get; }
        public string Message
        {
            get
            {
                if (Messages != null && Messages.Any())
                {
                    // Shows a single message from the dictionary, or an empty string when there is
                    // none.
                    return Messages.FirstOrDefault().Value;
                }
                return string.Empty;
            }
        }
        private void AddErrorMessage(string field, string error)
        {
            if (!Messages.ContainsKey(field))
            {
                Messages.Add(field, error);
            }
            OnPropertyChanged("Messages");
            OnPropertyChanged("Message");
        }
        private void RemoveErrorMessage(string field)
        {
            if (Messages.ContainsKey(field))
            {
                Messages.Remove(field);
            }
            OnPropertyChanged("Messages");
            OnPropertyChanged("Message");
        }
        #endregion

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns false only when no interface could be found and the user cancels the selection
        /// modal; an interface that is already selected is used as is.
        /// </summary>
        private async Task<bool> GetOrInitialializeInterface()
        {
            DisplayConnectionInterface busInterface = InterfaceHelper.SelectedInterface;
            // Runs on every scan, before the interface is resolved.
            EtsManager.Instance.KillAllETSProcesses();
            if (busInterface == null)
            {
                StartWork(Resources_Validation.statusInterfacesConnected);
                // If ExternalToken is already cancelled this throws OperationCanceledException,
                // which ScanLineWork catches.
                busInterface = await Task.Factory.StartNew(InterfaceHelper.SelectInterface, ExternalToken);
                InterfaceHelper.SelectedInterface = busInterface;
                StopWork();

                if (busInterface == null && ShowInterfaceSelectionModal() == DialogButtonResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// The modal's button event closes the dialog; the interface is stored only for OK or Next,
        /// and the result is returned either way.
        /// </summary>
        internal static DialogButtonResult ShowInterfaceSelectionModal()
        {
            InterfaceModal modal = new InterfaceModal();
            ModalDialogWindow dialog = new ModalDialogWindow(Application.Current.MainWindow, modal, true, Resources_Validation.titleSelectInterface);
            modal.interfaceModalViewModel.OnButtonClicked += dialog.OnRequestClose;
            dialog.ShowDialog(true);

            DialogButtonResult result = modal.interfaceModalViewModel.DialogResult;

            // The selection is stored when the user confirms with OK or Next.
            if (result == DialogButtonResult.OK || result == DialogButtonResult.Next)
            {
                InterfaceHelper.SelectedInterface = modal.interfaceModalViewModel.SelectedInterface;
            }

            return result;
        }
    }
}
