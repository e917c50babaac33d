/*
 * Scans one KNX line by pinging device addresses 0 to 255 over the selected bus interface. Each
 * device that answers is opened, and its mask version and serial number are matched against the
 * installation's devices. The installation's devices start in a missing list and move to a found
 * list when matched; responders with no match go to an unknown list, and each list is mirrored in
 * a tree grouped by domain. The constructor restores a saved result blob for the installation, or
 * starts empty on line "1.1", and SaveCurrentData writes the result back. Starting, stopping and
 * leaving the view all act on one shared CancellationTokenSource.
 */
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.TreeView;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Common.Toolkit.Extension;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.ProjectManagement.UiState;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Resources;
using JaldeMex.Omega.UI.Validation.Tools.ScanBusDevices.Model;
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;
using Knx.Falcon;
using Knx.Falcon.Sdk;
using Welsaria.Omega.Core.Configuration.Ets;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BusDevice = JaldeMex.Omega.UI.Validation.Model.BusDevice;
using DisplayConnectionInterface = JaldeMex.Omega.Services.Standalone.EtsManagement.DisplayConnectionInterface;
using InterfaceHelper = JaldeMex.Omega.Services.Standalone.InterfaceHelper;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusDevices
{
    public class ScanBusDevicesViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private readonly Installation installation;
        /// <summary>
        /// Created in the constructor so that ScanLineStop or LeaveView before any scan cancel an
        /// idle source instead of a null one; ScanLineWork replaces it at the start of each scan.
        /// </summary>
        private CancellationTokenSource internalTokenSource;
        /// <summary>
        /// Stays the default token until the first scan assigns it; GetOrInitialializeInterface
        /// passes it to the background interface search.
        /// </summary>
        private CancellationToken internalToken;


        /// <summary>
        /// Project the shown data belongs to, taken from the saved blob or else from the current
        /// project; SaveCurrentData compares it against the project that is current at save time.
        /// </summary>
        private readonly string projectName;

        #region Properties
        private string scanBusDevicesLine;
        private string currentWork;
        private bool isScanning;
        private bool isBusy;
        private bool displayDetails;
        private bool scanCompletedWithError;
        private bool scanCompleted;
        /// <summary>
        /// At scan start, the missing list holds every installation device; matches move from
        /// missing to found, and responders with no match are added to unknown.
        /// </summary>
        private ObservableCollection<BusDevice> scanBusDevicesFoundList;
        private ObservableCollection<BusDevice> missingBusDevicesList;
        private ObservableCollection<BusDevice> unknownBusDevicesFoundList;
        /// <summary>
        /// Each root mirrors the list of the same kind, and setting a root raises change
        /// notification, so replacing the roots in ScanLineWork refreshes the bound trees.
        /// </summary>
        private ProjectTreeViewItem foundRootItem;
        private ProjectTreeViewItem missingRootItem;
        private ProjectTreeViewItem unknownRootItem;
        

        public string ScanBusDevicesLine { get => scanBusDevicesLine; set { scanBusDevicesLine = value; OnPropertyChanged(nameof(ScanBusDevicesLine)); } }
        public string CurrentWork { get => currentWork; set { currentWork = value; OnPropertyChanged(nameof(CurrentWork)); } }
        public bool IsScanning { get => isScanning; set { isScanning = value; OnPropertyChanged(nameof(IsScanning)); } }
        public bool IsBusy { get => isBusy; set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
        public bool DisplayDetails { get => displayDetails; set { displayDetails = value; OnPropertyChanged(nameof(DisplayDetails)); } }
        public bool ScanCompletedWithError { get => scanCompletedWithError; set { scanCompletedWithError = value; OnPropertyChanged(nameof(ScanCompletedWithError)); } }
        public bool ScanCompleted { get => scanCompleted; set { scanCompleted = value; OnPropertyChanged(nameof(ScanCompleted)); } }
        public ObservableCollection<BusDevice> ScanBusDevicesFoundList { get => scanBusDevicesFoundList; set { scanBusDevicesFoundList = value; OnPropertyChanged(nameof(ScanBusDevicesFoundList)); } }
        public ObservableCollection<BusDevice> MissingBusDevicesList { get => missingBusDevicesList; set { missingBusDevicesList = value; OnPropertyChanged(nameof(MissingBusDevicesList)); } }
        public ObservableCollection<BusDevice> UnknownBusDevicesFoundList { get => unknownBusDevicesFoundList; set { unknownBusDevicesFoundList = value; OnPropertyChanged(nameof(UnknownBusDevicesFoundList)); } }
        public ProjectTreeViewItem FoundRootItem { get => foundRootItem; set { foundRootItem = value; OnPropertyChanged(nameof(FoundRootItem)); } }
        public ProjectTreeViewItem MissingRootItem { get => missingRootItem; set { missingRootItem = value; OnPropertyChanged(nameof(MissingRootItem)); } }
        public ProjectTreeViewItem UnknownRootItem { get => unknownRootItem; set { unknownRootItem = value; OnPropertyChanged(nameof(UnknownRootItem)); } }


        #endregion

        #region Commands

        private ICommand scanLineCommand;
        private ICommand scanDetailsCommand;

        /// <summary>
        /// One command both starts and stops a scan; its CanExecute needs a valid line address, and
        /// StopWork makes WPF query it again.
        /// </summary>
        public ICommand ScanLineCommand => scanLineCommand ?? (scanLineCommand = new DelegateCommand(ScanLineExecute, ScanLineCanExecute));
        public ICommand ScanDetailsCommand => scanDetailsCommand ?? (scanDetailsCommand = new DelegateCommand(ScanDetailsExecute));
        #endregion
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        public ScanBusDevicesViewModel()
        {
            Messages = new Dictionary<string, string>();
            // Must be assigned before LoadPreviousData, which reads the blob from this
            // installation; the constructor also needs a project to be open.
            installation = ProjectManagerService.CurrentProject.Installation;
            internalTokenSource = new CancellationTokenSource();

            FoundRootItem = new ProjectTreeViewItem();
            MissingRootItem = new ProjectTreeViewItem();
            UnknownRootItem = new ProjectTreeViewItem();
            // The constructor treats a null result as no saved scan and falls back to empty lists.
            var data = LoadPreviousData();
            if (data != null)
            {
                projectName = data.ProjectName;
                ScanBusDevicesLine = data.LineScanned;
                ScanBusDevicesFoundList = new ObservableCollection<BusDevice>(data.FoundDevices);
                MissingBusDevicesList = new ObservableCollection<BusDevice>(data.MissingDevices);
                UnknownBusDevicesFoundList = new ObservableCollection<BusDevice>(data.UnknownDevices);
                // Built with onUi false because the constructor fills the new roots directly on
                // the creating thread.
                BuildTreeView(FoundRootItem, ScanBusDevicesFoundList);
                BuildTreeView(MissingRootItem, MissingBusDevicesList);
                BuildTreeView(UnknownRootItem, UnknownBusDevicesFoundList);
      }
            else
            {
                projectName = ProjectManagerService.CurrentProject.Project.ProjectName;
                ScanBusDevicesLine = @"1.1";
                ScanBusDevicesFoundList = new ObservableCollection<BusDevice>();
                MissingBusDevicesList = new ObservableCollection<BusDevice>();
                UnknownBusDevicesFoundList = new ObservableCollection<BusDevice>();
            }
        }



        private bool ScanLineCanExecute()
        {
            return KnxHelper.IsValidLineAddress(ScanBusDevicesLine);
        }

        public void ScanLineExecute()
        {
            // A second execution while a scan runs only requests cancellation; the running scan
            // notices the token and unwinds through its own finally block.
            if (IsScanning)
            {
                ScanLineStop();
                return;
            }

            ScanLineStart();
        }

        public void ScanDetailsExecute()
        {
            DisplayDetails = !DisplayDetails;
        }


        private void ScanLineStart()
        {
            ScanLineWork();
        }

        private void ScanLineStop()
        {
            internalTokenSource.Cancel();
        }

        /// <summary>
        /// Async void, so every failure is caught here; cancellation, an aborted interface choice
        /// and errors all pass through finally, which clears the busy state and releases the bus.
        /// </summary>
        private async void ScanLineWork()
        {
            var error = string.Empty;

            // Lists and roots are replaced, not cleared, so results from a previous scan or from
            // the saved blob vanish from the bindings at once.
            ScanBusDevicesFoundList = new ObservableCollection<BusDevice>();
            MissingBusDevicesList = new ObservableCollection<BusDevice>();
            UnknownBusDevicesFoundList = new ObservableCollection<BusDevice>();

            MissingRootItem = new ProjectTreeViewItem();
            FoundRootItem = new ProjectTreeViewItem();
            UnknownRootItem = new ProjectTreeViewItem();
            internalTokenSource = new CancellationTokenSource();
            internalToken = internalTokenSource.Token;

            // Kept null until the bus is obtained, so finally only disconnects and disposes a bus
            // that was actually created.
            Bus bus = null;
            IsScanning = true;
            ScanCompleted = false;
            ScanCompletedWithError = false;
            var completed = false;

            try
            {
                var interfaceInitialized = await GetOrInitialializeInterface();
                // Returning here still runs finally; completed stays false, so none of the result
                // flags are set.
                if (!interfaceInitialized)
                    return;

                DisplayConnectionInterface connectionInterface = InterfaceHelper.SelectedInterface;

                bus = InterfaceHelper.GetBusFromInterface(connectionInterface);

                // The bus returned for the interface may already be connected, so Connect is
                // called only when it is not.
                if(!bus.IsConnected)
                    bus.Connect();

                IsScanning = true;
                await ScanLineAsync(bus, internalToken);
                // The scan loop returns normally when cancelled instead of throwing, so this check
                // is what separates a finished scan from a stopped one.
                completed = !internalToken.IsCancellationRequested;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                // A non-empty error string from the helper keeps the result flags unset in
                // finally.
                logger.Error("ScanLineWork: " + ex);
                error =  Helpers.ExceptionHelper.HandleConnectionException(ex);
            }
            finally
            {
                // StopWork clears the busy text and triggers a requery of command state, so the
                // scan button reflects the new state.
                StopWork();
                IsScanning = false;
                
                if (bus != null)
                {
                  bus.Disconnect();
                  bus.Dispose();
                }

                // Only set when the scan ran to its end (not cancelled, nor stopped at the
                // interface choice) and no error text was produced. Any missing or unknown device
                // marks the scan as completed with error and opens the details.
                if (string.IsNullOrEmpty(error) && completed)
                { 
                    ScanCompletedWithError = MissingBusDevicesList.Any() || UnknownBusDevicesFoundList.Any();
                    DisplayDetails =  ScanCompletedWithError;
                    ScanCompleted = !ScanCompletedWithError;
                }
            }
        }


        /// <summary>
        /// Resets the missing list to all installation devices, then probes each address on the
        /// line in a background task; matching happens in ComputeResult for every device that
        /// answers.
        /// </summary>
        private async Task ScanLineAsync(Bus bus, CancellationToken token)
        {
            StartWork(Resources_Validation.statusScanningLine + @" " + ScanBusDevicesLine);
            
            // Set all installation devices as missing devices
            MissingBusDevicesList = new ObservableCollection<BusDevice>(Helpers.DevicesHelper.GetInstallationDevices(installation, true));
            // Rebuilt with onUi false, because this runs before the background task starts, on the
            // thread that called ScanLineWork.
            BuildTreeView(MissingRootItem, missingBusDevicesList);

            //Get selected  interface
            var busInterface = InterfaceHelper.SelectedInterface;

            // If the token is already cancelled when the task would start, awaiting it throws an
            // OperationCanceledException, which ScanLineWork catches and returns on.
            await Task.Factory.StartNew(() =>
            {
                // Each i becomes the device part of the address, e.g. line "1.1" and i = 5 give
                // "1.1.5".
                for (var i = 0; i < 256; i++)
                {
                    // Checked once per address, so a stop takes effect after at most one ping and
                    // device read.
                    if (token.IsCancellationRequested)
                        return;

                    //Calculate work percentage
                    var workPercentage = i * 100 / 256;
                    // Integer division keeps the value in 0 to 99: i = 128 gives 12800 / 256 = 50,
                    // and i = 255 gives 99.
                    CurrentWork = $@"{Resources_Validation.statusScanningLine} {ScanBusDevicesLine} : {workPercentage}%";

                    // Get IA
                    var ia = ScanBusDevicesLine + "." + i.ToString();

                    // Check if selected interface is not the current individual address
                    if (ia == busInterface.IndividualAddress.ToString())
                        continue;

                    // Any exception is logged and rethrown, which ends the loop for the remaining
                    // addresses and reaches the catch in ScanLineWork.
                    try
                    {
                        // Try to reach the device with IA
                        if (!bus.Network.PingIndividualAddress((Knx.Bus.Common.IndividualAddress)ia, true, TimeSpan.FromMilliseconds(180), null))
                            continue;

                        // If device responds check if device with given IA and MaskVersion exists in ETS project
                        using (var device = bus.OpenDevice((Knx.Bus.Common.IndividualAddress)ia, Knx.Bus.Common.ConnectionModes.Management, null))
                        {
                            // The serial number and mask version read from the open device are the
                            // values ComputeResult matches against.
                            var serialNumber = KnxHelper.GetFalconSerialNumber(device);
                            ComputeResult(ia, device.MaskVersion, serialNumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("ScanLineAsync : " + ex);
                        throw;
                    }
                }
            }, token);
        }

        /// <summary>
        /// A device counts as found only if it has the same address, is not in the IA_WRITTEN
        /// state, has the same mask version, and has either no stored serial or an equal serial
        /// byte by byte. For example, a project device at "1.1.5" with no serial matches whatever
        /// answers at 1.1.5 with the same mask. The first such device is used.
        /// </summary>
        private void ComputeResult(string ia, ushort mask, byte[] serial)
        {
            var missingDevice = MissingBusDevicesList.FirstOrDefault(d => d.Address == ia && d.BusState != BusDeviceBusState.IA_WRITTEN && d.MaskVersion == mask && (d.SerialNumber == null || d.SerialNumber.SequenceEqual(serial)));
            if (missingDevice == null)
            {
                //No corresponding device found. Add it to unknown list.
                var unknownDevice = new BusDevice { Name = Resources_Validation.txtUnknownDeviceName, Address = ia, Label = Resources_Validation.txtUnknownDeviceDescription, Icon = ProductImageHelper.GetDefaultImage(false, ImageSize.Small), IsUnknown = true };
                // Runs on the scan's background thread, so the list and the tree are changed
                // through the OnUi helpers.
                UnknownBusDevicesFoundList.AddOnUi(unknownDevice);
                AddDeviceToTreeView(UnknownRootItem, unknownDevice, true);
                return;
            }

            //If device corresponding, add it to found devices list
            ScanBusDevicesFoundList.AddOnUi(missingDevice);

            //Remove it from missing list
            MissingBusDevicesList.RemoveOnUi(missingDevice);

            // Both trees are updated together with the lists; the removal also prunes the ancestor
            // nodes it leaves empty.
            AddDeviceToTreeView(FoundRootItem, missingDevice, true);
            RemoveDeviceFromTreeView(missingDevice, MissingRootItem);


        }


        private void StartWork(string msg)
        {
            IsBusy = true;
            // Shown as status text until StopWork clears it; ScanLineAsync overwrites it with the
            // percentage during the loop.
            CurrentWork = msg;
        }

        private void StopWork()
        {
            IsBusy = false;
            CurrentWork = string.Empty;
            // Makes WPF query CanExecute again, so ScanLineCommand is re-evaluated after busy
            // work.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }


        public void LeaveView()
        {
            // Cancels any running scan when the view is left; it does not save, SaveCurrentData is
            // a separate call.
            internalTokenSource.Cancel();
        }


        #region manage indexer
        /// <summary>
        /// WPF calls the indexer for each bound property; only ScanBusDevicesLine is checked, and
        /// every other name gets an empty string.
        /// </summary>
        public string this[string columnName] => ValidationObjectProperty(columnName);

        public string Error { get; }
        public Dictionary<string, string> Messages { get; }
        /// <summary>
        /// Shows only the first stored message, or an empty string when there is none.
        /// </summary>
        public string Message => Messages != null && Messages.Any() ? Messages.FirstOrDefault().Value : string.Empty;

        private string ValidationObjectProperty(string columnName)
        {
            var error = string.Empty;

            if (columnName == "ScanBusDevicesLine")
            {

                if (!KnxHelper.IsValidLineAddress(ScanBusDevicesLine))
                {
                    error = Resources_Validation.txtErrorScanLine;
                    // The message is kept in Messages while the line is invalid, and removed once
                    // a later check passes.
                    AddErrorMessage(columnName, error);
                }
                else
                    RemoveErrorMessage(columnName);
            }

            return error;
        }

        private void AddErrorMessage(string field, string error)
        {
            // An existing message for the field is left as it is, not overwritten; change
            // notification is raised in either case.
            if (!Messages.ContainsKey(field))
                Messages.Add(field, error);

            OnPropertyChanged(nameof(Messages));
            OnPropertyChanged(nameof(Message));
        }

        private void RemoveErrorMessage(string field)
        {
            if (Messages.ContainsKey(field))
                Messages.Remove(field);

            OnPropertyChanged(nameof(Messages));
            OnPropertyChanged(nameof(Message));
        }

        /// <summary>
        /// Check if an interface was previously selected. If not, force user to select one.
        /// </summary>
        /// <returns>True if an interface is selected, otherwise false</returns>
        private async Task<bool> GetOrInitialializeInterface()
        {
            // ETS processes are killed on every call, even when an interface is already selected.
            var interfaceSelected = InterfaceHelper.SelectedInterface;
            EtsManager.Instance.KillAllETSProcesses();
            if (interfaceSelected == null)
            {
                
                StartWork(Resources_Validation.statusInterfacesConnected);
                // The automatic choice runs off the UI thread, and its result is stored even when
                // it is null.
                var tempInterface = await Task.Factory.StartNew(InterfaceHelper.SelectInterface, internalToken);
                InterfaceHelper.SelectedInterface = tempInterface;

                StopWork();
                // The modal appears only when the automatic choice found nothing, and only a
                // Cancel there stops the scan; any other closing result returns true.
                if (tempInterface == null && ShowInterfaceSelectionModal() == DialogButtonResult.Cancel)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Show a modal to select interface
        /// </summary>
        /// <returns>The button the user closed the modal with</returns>
        private static DialogButtonResult ShowInterfaceSelectionModal()
        {
            var interfaceModal = new InterfaceModal();

            var window = new ModalDialogWindow(Application.Current.MainWindow, interfaceModal, true, Resources_Validation.titleSelectInterface);
            // Any button in the modal closes the window, and ShowDialog blocks until that happens,
            // so DialogResult is read after the user has chosen.
            interfaceModal.interfaceModalViewModel.OnButtonClicked += window.OnRequestClose;
            window.ShowDialog();
            var dialogResult = interfaceModal.interfaceModalViewModel.DialogResult;

            // The selection is stored when the modal is closed with OK or Next.
            if (dialogResult == DialogButtonResult.OK || dialogResult == DialogButtonResult.Next)
                InterfaceHelper.SelectedInterface = interfaceModal.interfaceModalViewModel.SelectedInterface;

            return dialogResult;
        }

        #endregion

        #region previous data

        private ScanLineDto LoadPreviousData()
        {

            // Read from the blob store of the installation under the validation scan-line
            // identifier; SaveCurrentData writes to the same identifier.
            return (ScanLineDto) ProjectManagerService.GetBlob<ScanLineDto>(installation,
                BlobIdentifiers.GetValidationScanLineBlobId());

        }

        public void SaveCurrentData()
        {
            // The result is not saved when the current project's name differs from the one the
            // data was loaded or created for.
            if (projectName != ProjectManagerService.CurrentProject.Project.ProjectName)
                return;

            // The lists are copied into new List instances, so the stored object holds the
            // contents as they were at save time.
            var data = new ScanLineDto { ProjectName = projectName, LineScanned = ScanBusDevicesLine, FoundDevices = new List<BusDevice>(scanBusDevicesFoundList), MissingDevices = new List<BusDevice>(missingBusDevicesList), UnknownDevices = new List<BusDevice>(unknownBusDevicesFoundList) };
            ProjectManagerService.SaveBlob(installation,BlobIdentifiers.GetValidationScanLineBlobId(), data);
        }

        #endregion

        #region TreeView

        private void BuildTreeView(ProjectTreeViewItem root, IEnumerable<BusDevice> devices, bool onUi = false)
        {
            // The onUi variants are used when the call comes from a thread other than the UI
            // thread; otherwise the children are changed directly.
            if (onUi)
                root.Children.ClearOnUi();
            else
                root.Children.Clear();

            foreach (var device in devices)
            {
                AddDeviceToTreeView(root, device, onUi);
            }
        }

        private void AddDeviceToTreeView(ProjectTreeViewItem root, BusDevice device, bool onUi = false)
        {
            // The tree item copies the display fields of the device; its place in the tree depends
            // on the device's domain, found below.
            var deviceItem = new ProjectTreeViewItem
            {
                Domain = device.ParentName,
                Name = device.Name,
                Address = device.Address,
                Image = device.Icon,
                Label = device.Label,
                Model = device.ModelLabel,
                Type = TreeViewItemType.Device
            };
            // Unknown devices have no project domain, so they go straight under the root.
            if (device.IsUnknown)
            {
                root.AddChild(deviceItem, onUi);
                return;
            }


            // The core device is looked up by CoreDeviceId in the installation and stored on the
            // BusDevice, so later calls skip the search.
            if (device.CoreDevice == null)
                device.CoreDevice = installation.GetBusDevices().FirstOrDefault(d => d.Id == device.CoreDeviceId);

            var parentDomain = device.CoreDevice?.Domain;
            // A device with no domain is left out of the tree, but it stays in its list.
            if (parentDomain == null)
                return;


            // Floor maps to Area, Room to Area/Line, Group to Area/Line/Room, and Line or Panel to Cabinet.
            // Existing nodes are reused by type and name, otherwise created under their parent.
            // Other domain types add nothing.
            switch (parentDomain.DomainType)
            {
                case DomainType.Floor:
                {
                    var areaItem = root.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Area && i.Name == parentDomain.Name) ??
                                   new ProjectTreeViewItem(root, TreeViewItemType.Area, parentDomain.Name, onUi);
                    areaItem.AddChild(deviceItem, onUi);
                    break;
                }
                case DomainType.Room:
                {
                    var areaItem = root.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Area && i.Name == parentDomain.Parent.Name) ??
                                   new ProjectTreeViewItem(root, TreeViewItemType.Area, parentDomain.Parent.Name, onUi);
                    var lineItem = areaItem.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Line && i.Name == parentDomain.Name) ??
                        new ProjectTreeViewItem(areaItem, TreeViewItemType.Line, parentDomain.Name, onUi);
                    lineItem.AddChild(deviceItem, onUi);
                    break;
                }
                case DomainType.Group:
                {
                    // For example, a Group "G" in Room "R" on Floor "F" ends up as Area F, then
                    // Line R, then Room G, then the device; nodes with the same type and name are
                    // shared.
                    var areaItem = root.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Area && i.Name == parentDomain.Parent.Parent.Name) ??
                                   new ProjectTreeViewItem(root, TreeViewItemType.Area, parentDomain.Parent.Parent.Name, onUi);
                    var lineItem = areaItem.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Line && i.Name == parentDomain.Parent.Name) ??
                                   new ProjectTreeViewItem(areaItem, TreeViewItemType.Line, parentDomain.Parent.Name, onUi);
                    var roomItem = lineItem.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Room && i.Name == parentDomain.Name) ??
                                   new ProjectTreeViewItem(lineItem, TreeViewItemType.Room, parentDomain.Name, onUi);
                    roomItem.AddChild(deviceItem, onUi);
                    break;
                }
                case DomainType.Line:
                case DomainType.Panel:
                {
                    // Line and Panel domains become a Cabinet node directly under the root.
                    var lineItem = root.Children.FirstOrDefault(i => i.Type == TreeViewItemType.Cabinet && i.Name == parentDomain.Name) ??
                                   new ProjectTreeViewItem(root, TreeViewItemType.Cabinet, parentDomain.Name, onUi);
                    lineItem.AddChild(deviceItem, onUi);
                    break;
                }
            }



           
        }

        /// <summary>
        /// Finds the item by name, parent name, model and address, then removes the highest
        /// ancestor that would be left empty. For example, a device that is the only child of its
        /// Room, in a Line with only that Room, under an Area with two Lines, causes that Line to
        /// be removed from the Area.
        /// </summary>
        private static void RemoveDeviceFromTreeView(BusDevice device, ProjectTreeViewItem root)
        {
            var toRemove = root.FindDeviceItem(device.Name, device.ParentName, device.ModelLabel, device.Address);

            if (toRemove == null) 
                return;

            var parent = toRemove.Parent;

            // The walk stops at the root, so the root is never removed; it relies on each non-root
            // item having a parent.
            while (parent.Children.Count == 1 && !parent.IsRoot)
            {
                toRemove = parent;
                parent = parent.Parent;
            }
            parent.Children.RemoveOnUi(toRemove);



        }
        #endregion
    }
}
