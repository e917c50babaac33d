/*
 * Backs the panel for one DALI gateway on the bus. Refresh builds group view models from the
 * gateway's bus functions and merges them into the existing groups. Four commands run gateway
 * operations through the DaliKnxHelper instance for this gateway's address. New Installation, Post
 * Installation and Download clear the device lists, then read configuration and state channel by
 * channel and set ConfigurationValid, which Upload requires before it writes configuration back.
 * StartWork sets IsBusy, which disables every command; StopWork clears it in each command's
 * finally block. Model must hold a supported model string before Refresh or any command runs,
 * because it selects the channel object indexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Dali.Knx;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

using JaldeMex.Omega.UI.Dali.Resources;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    public class DaliGatewayViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Used only by HandleException, to log errors that are not DaliException before rethrowing
        /// them.
        /// </summary>
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backing fields for the four commands. Each property creates its DelegateCommand on first
        /// read, so every later read and binding gets the same instance.
        /// </summary>
        private ICommand newInstallationCommand;
        private ICommand postInstallationCommand;
        private ICommand downloadConfigurationCommand;
        private ICommand uploadConfigurationCommand;
        /// <summary>
        /// Gets an IsBusy change notification whenever this gateway's IsBusy changes.
        /// </summary>
        private DaliConfigurationViewModel parent;

        #region Commands

        public ICommand NewInstallationCommand
        {
            get
            {
                if (newInstallationCommand == null)
                    newInstallationCommand = new DelegateCommand(NewInstallationCommandExecute, NewInstallationCommandCanExecute);
                return newInstallationCommand;
            }
        }

        public ICommand PostInstallationCommand
        {
            get
            {
                if (postInstallationCommand == null)
                    postInstallationCommand = new DelegateCommand(PostInstallationCommandExecute, PostInstallationCommandCanExecute);
                return postInstallationCommand;
            }
        }

        public ICommand DownloadConfigurationCommand
        {
            get
            {
                if (downloadConfigurationCommand == null)
                    downloadConfigurationCommand = new DelegateCommand(DownloadConfigurationCommandExecute, DownloadConfigurationCommandCanExecute);
                return downloadConfigurationCommand;
            }
        }

        public ICommand UploadConfigurationCommand
        {
            get
            {
                if (uploadConfigurationCommand == null)
                    uploadConfigurationCommand = new DelegateCommand(UploadConfigurationCommandExecute, UploadConfigurationCommandCanExecute);
                return uploadConfigurationCommand;
            }
        }

        #endregion

        #region Properties

        private string currentWork;
        /// <summary>
        /// Status text set by StartWork and cleared to an empty string by StopWork.
        /// </summary>
        public string CurrentWork
        {
            get
            {
                return this.currentWork;
            }
            set
            {
                if (currentWork != value)
                {
                    currentWork = value;
                    OnPropertyChanged("CurrentWork");
                }
            }
        }


        private bool isBusy;
        /// <summary>
        /// True from StartWork until StopWork. All four CanExecute methods return false while it is
        /// set.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }

            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                    // Also raised on the parent so bindings on the parent refresh. The parent
                    // passed to the constructor must not be null, or any change here throws.
                    parent.OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Has no change notification. A completed read sets it true and ClearDevices sets it
        /// false. UploadConfigurationCommandCanExecute reads it, and the UI sees the new value
        /// after the CommandManager requery in StopWork.
        /// </summary>
        public bool ConfigurationValid { get; set; }

        /// <summary>
        /// Gateway device whose functions GetDaliGroups scans for group entries.
        /// </summary>
        public BusDevice BusDevice
        {
            get; set;
        }

        public int Id { get; set; }

        private bool isConfigured;

        public bool IsConfigured
        {
            get { return isConfigured; }
            set
            {
                if (isConfigured != value)
                {
                    isConfigured = value;
                    OnPropertyChanged("IsConfigured");
                }
            }
        }

        private CatalogProduct deviceModel;

        public CatalogProduct DeviceModel
        {
            get { return deviceModel; }
            set { deviceModel = value; }
        }

        private ImageSource icon;

        public ImageSource Icon
        {
            get { return icon; }
            set
            {
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        private string model;

        /// <summary>
        /// Selects the channel object indexes through GetObjectIndexes. For example, "MTN6725-0004"
        /// yields two channels on indexes 6 and 7.
        /// </summary>
        public string Model
        {
            get { return model; }
            set
            {
                if (model != value)
                {
                    model = value;
                    OnPropertyChanged("Model");
                }
            }
        }

        private string parentName;

        public string ParentName
        {
            get { return parentName; }
            set
            {
                if (parentName != value)
                {
                    parentName = value;
                    OnPropertyChanged("ParentName");
                }
            }
        }


        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Filled in by the constructor. Address exposes it read-only and is passed as the key to
        /// DaliKnxHelper.GetInstance by every command.
        /// </summary>
        public string address;
        public string Address
        {
            get
            {
                return address;
            }
        }


        /// <summary>
        /// Lamps not assigned to any group. The instance is never replaced, only cleared and
        /// refilled, so bindings to it and device Container references stay valid.
        /// </summary>
        private readonly ObservableCollection<DaliDeviceViewModel> devicesToConnect;
        public ObservableCollection<DaliDeviceViewModel> DevicesToConnect
        {
            get { return devicesToConnect; }
        }

        private int progressBarValue;
        /// <summary>
        /// Filled 0 to 100 for each channel. Reads use 0 to 50 for device configuration and 50 to
        /// 100 for device state. Upload uses the reported percentage directly.
        /// </summary>
        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set
            {
                if (progressBarValue != value)
                {
                    progressBarValue = value;
                    OnPropertyChanged("ProgressBarValue");
                }
            }
        }

        private int progressBarDevicesFound;
        /// <summary>
        /// Devices found so far in the search phase, summed over finished channels plus the running
        /// count of the current one.
        /// </summary>
        public int ProgressBarDevicesFound
        {
            get { return progressBarDevicesFound; }
            set
            {
                if (progressBarDevicesFound != value)
                {
                    progressBarDevicesFound = value;
                    OnPropertyChanged("ProgressBarDevicesFound");
                }
            }
        }

        private string progressBarDescription;
        public string ProgressBarDescription
        {
            get { return progressBarDescription; }
            set
            {
                if (progressBarDescription != value)
                {
                    progressBarDescription = value;
                    OnPropertyChanged("ProgressBarDescription");
                }
            }
        }
        /// <summary>
        /// Shown during the device search phase of New and Post Installation. StopWork collapses
        /// it.
        /// </summary>
        private Visibility progressBar1Visibility = Visibility.Collapsed;
        public Visibility ProgressBar1Visibility
        {
            get
            {
                return this.progressBar1Visibility;
            }
            set
            {
                if (this.progressBar1Visibility != value)
                {
                    this.progressBar1Visibility = value;
                    this.OnPropertyChanged("ProgressBar1Visibility");
                }
            }
        }
        /// <summary>
        /// Shown while configuration and state are read or written. StopWork collapses it.
        /// </summary>
        private Visibility progressBar2Visibility = Visibility.Collapsed;
        public Visibility ProgressBar2Visibility
        {
            get
            {
                return this.progressBar2Visibility;
            }
            set
            {
                if (this.progressBar2Visibility != value)
                {
                    this.progressBar2Visibility = value;
                    this.OnPropertyChanged("ProgressBar2Visibility");
                }
            }
        }
        /// <summary>
        /// Groups shown for this gateway. GetDaliGroups updates it in place, and assigning a new
        /// collection raises a change notification.
        /// </summary>
        private ObservableCollection<DaliGroupViewModel> daliGatewayDeviceGroups;
        public ObservableCollection<DaliGroupViewModel> DaliGatewayDeviceGroups
        {
            get { return daliGatewayDeviceGroups; }
            set
            {
                if (daliGatewayDeviceGroups != value)
                {
                    daliGatewayDeviceGroups = value;
                    OnPropertyChanged("DaliGatewayDeviceGroups");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Model is not set here, so it must be assigned before Refresh or any command runs. Both
        /// collections start empty.
        /// </summary>
        public DaliGatewayViewModel(DaliConfigurationViewModel parent, BusDevice busDevice, string address)
        {
            this.parent = parent;
            this.address = address;
            devicesToConnect = new ObservableCollection<DaliDeviceViewModel>();
            BusDevice = busDevice;
            this.daliGatewayDeviceGroups = new ObservableCollection<DaliGroupViewModel>();
        }
#pragma warning disable S3776
        /// <summary>
        /// Rebuilds the group list from the gateway's bus functions while keeping existing group
        /// instances, so lamps already assigned to a kept group stay with it.
        /// </summary>
        private void GetDaliGroups()
        {
            var daliGroupsFromBus = new ObservableCollection<DaliGroupViewModel>();
            var functions = this.BusDevice.GetFunctions();
            int groupIndex = 0;
            foreach (var item in functions)
            {
                // Matches names like "Group 3" or "D2 - Group 3". The optional D digit picks the
                // channel and "number" captures the group number.
                var regex = new Regex("^((D(?<index>[1-9])) - )*Group (?<number>[0-9]+)$");
                var match = regex.Match(item.Name);
                if (match.Success)
                {
                    // Throws DaliException for an unsupported model, but only once a function name
                    // has matched.
                    var objIndices = GetObjectIndexes(model);
                    byte objIndex = 0;
                    var groupNumber = int.Parse(match.Groups["number"].Value);
                    var index = match.Groups["index"].Value;
                    // No prefix or "D1" maps to the first object index and "D2" to the second;
                    // "D3" to "D9" throw InvalidOperationException. For example, "D2 - Group 5" on
                    // a -0004 model uses object index 7.
                    switch (index)
                    {
                        case ("1"):
                        case (""):
                            objIndex = objIndices[0];
                            break;
                        case ("2"):
                            objIndex = objIndices[1];
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    CatalogProduct catalogProduct = null;
                    PowerDevice powerDevice = null;
                    // For a bus function, the group is kept only when the first power device on
                    // its first panel connector has one of the two DALI group catalog ids and a
                    // Panel. Otherwise `continue` drops it without advancing groupIndex. Any other
                    // kind of function is added with a null power device and catalog product.
                    if (item is BusFunction function)
                    {
                        var connectors = function.GetPanelConnectors();

                        if (connectors != null && connectors.Any() && connectors.First() != null)
                        {
                            var connector = connectors.FirstOrDefault();
                            if (connector != null)
                            {
                                powerDevice = connector.GetPowerDevices(true).FirstOrDefault();
                                System.Console.WriteLine("powerDevice= " + powerDevice?.Name);
                                // The null-conditional makes a connector with no power device
                                // compare as null, which fails both ids and skips the group.
                                if (powerDevice?.CatalogEntry.Id != "power.dali-rgb-group" && powerDevice?.CatalogEntry.Id != "power.dali-group")
                                    continue;
                                System.Console.WriteLine($"Panel == null ? {powerDevice.Panel == null}");
                                if (powerDevice.Panel == null)
                                    continue;
                                System.Console.WriteLine("Panel.Name = " + powerDevice.Panel.Name);
                                catalogProduct = ((BusDevice)item.Device).CatalogProduct;
                            }
                        }
                    }
                    // groupIndex counts only the groups actually added, so it is the group's
                    // position among kept groups.
                    daliGroupsFromBus.Add(new DaliGroupViewModel(this, objIndex, groupIndex, item.Name, item.Channel.Id, powerDevice, catalogProduct));
                    groupIndex++;
                }
            }

            // Only groups whose GroupId is not already present are added. The existing instance
            // wins over the fresh one, and ToList evaluates the filter before anything is added.
            foreach (var item in daliGroupsFromBus.Where(g2 => !this.DaliGatewayDeviceGroups.Any(g1 => g1.GroupId == g2.GroupId)).ToList())
                this.DaliGatewayDeviceGroups.Add(item);

            // Existing groups no longer read from the bus are removed; their lamps go back to the
            // unassigned list.
            foreach (var item in this.DaliGatewayDeviceGroups.Where(g1 => !daliGroupsFromBus.Any(g2 => g2.GroupId == g1.GroupId)).ToList())
            {
                {
                    // ToList takes a snapshot because devices are removed from this collection
                    // inside the loop. Each moved device's Container is repointed so it matches
                    // the list that now holds it.
                    foreach (var device in item.DevicesConnected.ToList())
                    {
                        this.DevicesToConnect.Add(device);
                        item.DevicesConnected.Remove(device);
                        device.Container = this.DevicesToConnect;
                    }
                    this.DaliGatewayDeviceGroups.Remove(item);
                }
            }

            // Kept groups take only the PowerDevice from the fresh read; every other value of the
            // fresh instance is discarded.
            foreach (var group in this.DaliGatewayDeviceGroups)
            {
                var fromBusGroup = daliGroupsFromBus.FirstOrDefault(x => x.GroupId == group.GroupId);
                if (fromBusGroup != null)
                    group.PowerDevice = fromBusGroup.PowerDevice;
            }
        }

#pragma warning restore S3776

        /// <summary>
        /// Returns a new list with unassigned devices first, then each group's devices in group
        /// order. Changing the list does not change the underlying collections.
        /// </summary>
        public List<DaliDeviceViewModel> GetDevices()
        {
            List<DaliDeviceViewModel> result = new List<DaliDeviceViewModel>();
            result.AddRange(this.DevicesToConnect);
            foreach (var item in this.DaliGatewayDeviceGroups)
            {
                result.AddRange(item.DevicesConnected);
            }
            return result;
        }

        /// <summary>
        /// Re-reads groups from the bus device. Devices already read stay where they are unless
        /// their group disappeared.
        /// </summary>
        public void Refresh()
        {
            GetDaliGroups();
        }

        /// <summary>
        /// Maps the gateway model to the communication object index of each DALI channel. MTN and
        /// MEG variants map alike, and only -0004 has two channels (6 and 7). Any other value,
        /// including null, throws DaliException, which HandleException shows in a dialog.
        /// </summary>
        private List<byte> GetObjectIndexes(string model)
        {
            switch (model)
            {
                case "MTN6725-0101":
                case "MEG6725-0101":
                    return new List<byte> { 7 };
                case "MTN6725-0001":
                case "MEG6725-0001":
                    return new List<byte> { 6 };
                case "MTN6725-0003":
                case "MEG6725-0003":
                    return new List<byte> { 6 };
                case "MTN6725-0004":
                case "MEG6725-0004":
                    return new List<byte> { 6, 7 };
                default:
                    throw new DaliException("Unsupported device model " + model + "!");
            }
        }

        #endregion

        #region Private Methods

        private bool NewInstallationCommandCanExecute()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Runs only after the user confirms, so declining changes nothing. It configures the
        /// interface, clears devices, searches every channel for lamps, then reads configuration
        /// and state for each channel.
        /// </summary>
        private async void NewInstallationCommandExecute()
        {
            if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, "Are you sure you want to start the New Installation process?",
                true, "New Installation", DialogButtons.YesNo, DialogIcon.Question) != DialogButtonResult.Yes)
                return;

            try
            {
                StartWork("New Installation process is in progress...");

                var daliKnxHelper = DaliKnxHelper.GetInstance(this.Address);

                // The interface is configured before any channel operation.
                await daliKnxHelper.ConfigureInterface();

                ProgressBar1Visibility = Visibility.Visible;
                ProgressBar2Visibility = Visibility.Hidden;
                // Also sets ConfigurationValid to false, so a failed read leaves upload disabled.
                ClearDevices();

                var objectIndexes = GetObjectIndexes(this.model);

                // The callbacks capture index and totalFound. index is advanced only after each
                // await, so the text names the channel in progress. totalFound adds a channel's
                // count only when that channel reports done. For example, channel 1 done with 4
                // and channel 2 reporting 3 gives 7.
                int index = 0;
                int totalFound = 0;
                ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Looking for devices...";
                foreach (var objectIndex in objectIndexes)
                {
                    await daliKnxHelper.NewInstallationAsync(objectIndex, (done, found) =>
                    {
                        ProgressBarDevicesFound = totalFound + found;
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Looking for devices...";
                        if (done)
                            totalFound += found;
                    });

                    index++;
                }

                ProgressBar1Visibility = Visibility.Hidden;
                ProgressBar2Visibility = Visibility.Visible;

                // Second phase: configuration progress p shows as p/2, and state percentage q
                // shows as 50 + q/2. For example, p=60 gives 30 and q=60 gives 80. The bar
                // restarts for each channel.
                index = 0;
                foreach (var objectIndex in objectIndexes)
                {
                    await GetDeviceConfiguration(daliKnxHelper, objectIndex, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting device configuration...";
                        ProgressBarValue = progress / 2;
                    });

                    await daliKnxHelper.GetDevicesStateAsync(objectIndex, this, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting devices state...";
                        ProgressBarValue = 50 + progress.Percentage / 2;
                    });

                    index++;
                }

                // Reached only when every channel finished without throwing, which enables Upload
                // after StopWork requeries.
                ConfigurationValid = true;
            }
            catch (Exception exc)
            {
                HandleException(exc, "An error occured while running the New Installation process!");
            }
            finally
            {
                StopWork();
            }
        }

        private bool PostInstallationCommandCanExecute()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Same sequence as New Installation, except the lamp search uses PostInstallationAsync.
        /// </summary>
        private async void PostInstallationCommandExecute()
        {
            if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, "Are you sure you want to start the Post Installation process?",
                true, "Post Installation", DialogButtons.YesNo, DialogIcon.Question) != DialogButtonResult.Yes)
                return;

            try
            {
                StartWork("Post Installation process is in progress...");

                var daliKnxHelper = DaliKnxHelper.GetInstance(this.Address);

                await daliKnxHelper.ConfigureInterface();

                ProgressBar1Visibility = Visibility.Visible;
                ProgressBar2Visibility = Visibility.Hidden;
                ClearDevices();

                var objectIndexes = GetObjectIndexes(this.model);

                int index = 0;
                int totalFound = 0;
                ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Looking for devices...";
                foreach (var objectIndex in objectIndexes)
                {
                    await daliKnxHelper.PostInstallationAsync(objectIndex, (done, found) =>
                    {
                        ProgressBarDevicesFound = totalFound + found;
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Looking for devices...";
                        if (done)
                            totalFound += found;
                    });

                    index++;
                }

                ProgressBar1Visibility = Visibility.Hidden;
                ProgressBar2Visibility = Visibility.Visible;

                index = 0;
                foreach (var objectIndex in objectIndexes)
                {
                    await GetDeviceConfiguration(daliKnxHelper, objectIndex, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting device configuration...";
                        ProgressBarValue = progress / 2;
                    });

                    await daliKnxHelper.GetDevicesStateAsync(objectIndex, this, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting devices state...";
                        ProgressBarValue = 50 + progress.Percentage / 2;
                    });

                    index++;
                }

                ConfigurationValid = true;
            }
            catch (Exception exc)
            {
                HandleException(exc, "An error occured while running the Post Installation process!");
            }
            finally
            {
                StopWork();
            }
        }

        private bool DownloadConfigurationCommandCanExecute()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Runs without confirmation and has no search phase. ProgressBar1 is shown only around
        /// ClearDevices before the read phase.
        /// </summary>
        private async void DownloadConfigurationCommandExecute()
        {
            try
            {
                StartWork("Configuration download is in progress...");

                var daliKnxHelper = DaliKnxHelper.GetInstance(this.Address);

                await daliKnxHelper.ConfigureInterface();

                ProgressBar1Visibility = Visibility.Visible;
                ClearDevices();

                ProgressBar1Visibility = Visibility.Hidden;
                ProgressBar2Visibility = Visibility.Visible;

                var objectIndexes = GetObjectIndexes(this.model);

                int index = 0;
                foreach (var objectIndex in objectIndexes)
                {
                    await GetDeviceConfiguration(daliKnxHelper, objectIndex, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting device configuration...";
                        ProgressBarValue = progress / 2;
                    });

                    await daliKnxHelper.GetDevicesStateAsync(objectIndex, this, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} of {objectIndexes.Count} - Getting devices state...";
                        ProgressBarValue = 50 + progress.Percentage / 2;
                    });

                    index++;
                }

                this.ConfigurationValid = true;
            }
            catch (Exception exc)
            {
                HandleException(exc, "An error occured while downloading device configuration!");
            }
            finally
            {
                StopWork();
            }
        }

        private bool UploadConfigurationCommandCanExecute()
        {
            // Upload needs a completed read since the last ClearDevices, so it never writes lists
            // that were cleared and not refilled.
            return !IsBusy && this.ConfigurationValid;
        }

        /// <summary>
        /// Writes this view model's current device assignment back channel by channel. It neither
        /// clears the lists nor changes ConfigurationValid, and the bar shows each channel's
        /// percentage directly.
        /// </summary>
        private async void UploadConfigurationCommandExecute()
        {
            try
            {
                StartWork("Configuration upload is in progress...");
                var daliKnxHelper = DaliKnxHelper.GetInstance(this.Address);

                await daliKnxHelper.ConfigureInterface();

                ProgressBar2Visibility = Visibility.Visible;

                var objectIndexes = GetObjectIndexes(this.model);
                var index = 0;

                foreach (var objectIndex in objectIndexes)
                {
                    await daliKnxHelper.SetDeviceConfigurationAsync(this, objectIndex, (progress) =>
                    {
                        ProgressBarDescription = $"Channel {index + 1} - Setting device configuration...";
                        ProgressBarValue = progress.Percentage;
                    });

                    index++;
                }
            }
            catch (Exception exc)
            {
                HandleException(exc, "An error occured while uploading device configuration!");
            }
            finally
            {
                StopWork();
            }
        }

        /// <summary>
        /// Cancellation is ignored. A DaliException is shown to the user with its message under the
        /// given text. Any other exception is logged and rethrown; because callers are async void,
        /// it reaches the dispatcher after their finally block runs StopWork.
        /// </summary>
        private void HandleException(Exception ex, string message)
        {
            if (ex is OperationCanceledException)
                return;

            if (ex is DaliException)
            {
                var msg = String.Format(message + "\n" + ex.Message);
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, msg, true, Resources_Panel.errTitleError,
                    DialogButtons.OK, DialogIcon.NotOK);

                return;
            }
            else
            {
                this.logger.Info($"#6{ex}");
                throw ex;
            }
        }

        /// <summary>
        /// Puts each read device into one collection and sets its Container to that collection. A
        /// null result leaves the lists untouched.
        /// </summary>
        private async System.Threading.Tasks.Task GetDeviceConfiguration(DaliKnxHelper daliKnxHelper, byte objectIndex, Action<int> progress)
        {
            var devices = await daliKnxHelper.GetDeviceConfigurationAsync(objectIndex, this, progress);

            if (devices == null)
            {
                return;
            }

            foreach (var device in devices)
            {
                if (!device.DeviceGroup.HasValue)
                {
                    this.DevicesToConnect.Add(device);
                    device.Container = this.DevicesToConnect;
                }
                else
                {
                    // A device is matched to a group by group Id. A device whose group is not
                    // loaded goes to the unassigned list rather than being dropped.
                    var daliDeviceGroup = this.DaliGatewayDeviceGroups.FirstOrDefault(g => g.Id == device.DeviceGroup);

                    if (daliDeviceGroup != null)
                    {
                        daliDeviceGroup.DevicesConnected.Add(device);
                        device.Container = daliDeviceGroup.DevicesConnected;
                    }
                    else
                    {
                        this.DevicesToConnect.Add(device);
                        device.Container = this.DevicesToConnect;
                    }
                }
            }
        }
        /// <summary>
        /// Empties the device lists in place and keeps the groups themselves.
        /// </summary>
        private void ClearDevices()
        {
            // Upload stays off until a read completes again, so cleared lamps are never written.
            ConfigurationValid = false;
            this.DevicesToConnect.Clear();
            foreach (var group in this.DaliGatewayDeviceGroups)
            {
                group.DevicesConnected.Clear();
            }
        }

        /// <summary>
        /// Setting IsBusy disables all commands until StopWork. The progress value and description
        /// restart for the new operation.
        /// </summary>
        private void StartWork(string currentWork)
        {
            this.CurrentWork = currentWork;
            this.IsBusy = true;

            ProgressBarValue = 0; ProgressBarDescription = String.Empty;
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF re-evaluate every CanExecute. This is how Upload
        /// becomes enabled, because ConfigurationValid raises no change notification.
        /// </summary>
        private void StopWork()
        {
            this.CurrentWork = String.Empty;
            this.IsBusy = false;

            ProgressBarDescription = String.Empty;
            ProgressBar1Visibility = Visibility.Collapsed;
            ProgressBar2Visibility = Visibility.Collapsed;

            CommandManager.InvalidateRequerySuggested();
        }

        #endregion
    }
}
