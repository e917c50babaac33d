/*
 * Backs the commissioning screen: it splits the installation's bus devices into devices still to
 * configure and configured devices, filters and searches both lists, and runs normal,
 * address-only, app-only, test and unload passes on the selected devices. The constructor prepares
 * the installation first (topology, scenes, Modbus settings, links), then builds the device view
 * models and the filters. Each side keeps a full collection and a filtered copy that
 * ApplyDevicesToConfigureFilters or ApplyConfiguredDevicesFilters rebuilds, so the shown lists
 * change only when those run after a move. A pass starts its first device, shows the addressing
 * modal, and cancels that device when the modal closes.
 */
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.Services.KnxTopology;
using JaldeMex.Omega.Services.KnxTopology.Exceptions;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Commissioning.Addressing;
using JaldeMex.Omega.UI.Commissioning.CommissionHelpers;
using JaldeMex.Omega.UI.Commissioning.Filters;
using JaldeMex.Omega.UI.Commissioning.Network;
using JaldeMex.Omega.UI.Commissioning.Resources;
using Welsaria.Omega.Core.Configuration;
using Welsaria.Omega.Core.Configuration.Modbus;
using Welsaria.Omega.Core.Configuration.SMode;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Commons;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Commissioning
{
    /// <summary>
    /// Most members that read the full device lists check them for null, because those lists stay
    /// null when the constructor gets no installation; the filter lists are set to empty lists
    /// first so bindings always get a list.
    /// </summary>
    public class CommissioningViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Full list of devices still to configure, filled once from the installation and then
        /// changed only by moves; the view shows droppedDevices, a filtered copy of it.
        /// </summary>
        private ObservableCollection<DeviceViewModel> allDroppedDevices;
        /// <summary>
        /// Filtered and searched copy of allDroppedDevices, replaced by a new collection on each
        /// apply, so a reference to an older one sees no later changes.
        /// </summary>
        private ObservableCollection<DeviceViewModel> droppedDevices;
        /// <summary>
        /// Devices of the current pass in run order; empty until the first pass and replaced at the
        /// start of each pass.
        /// </summary>
        private ObservableCollection<DeviceViewModel> selectedDevices;
        /// <summary>
        /// Full list of configured devices, filled from BusDeviceDesigner.IsConfigured at load and
        /// then changed by commissioning, reset and unload moves.
        /// </summary>
        private ObservableCollection<DeviceViewModel> allCommissionedDevices;
        private ObservableCollection<DeviceViewModel> commissionedDevices;
        /// <summary>
        /// Select-all flags; their setters push the value to every device in the matching full
        /// list, hidden ones included.
        /// </summary>
        private bool droppedDevicesIsSelected;
        private bool commissionedDevicesIsSelected;
        /// <summary>
        /// Tracks what ShowETS last asked for; it starts false, so the first ShowETS call shows
        /// ETS.
        /// </summary>
        private bool isEtsDisplayed;

        // Commissioning status
        private const string ZallanexGrey = "#FF9FA0A4";
        /// <summary>
        /// ARGB strings read by ColorConverter.ConvertFromString: ZallanexGreen marks a device
        /// configured or unloaded, ZallanexOrange one pending in a pass.
        /// </summary>
        private const string ZallanexGreen = "#FF4FA600";
        private const string ZallanexOrange = "#FFF4A100";
        private const string ZallanexRed = "#FFEB5B25";

        /// <summary>
        /// Each command is created on its first get and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        private ICommand commissionSelectedDevices;
        private ICommand commissionSelectedDevicesForTesting;
        private ICommand downloadApp;
        private ICommand showETS;
        private ICommand resetConfiguration;
        private ICommand resetUncommissionedDevice;
        private ICommand resetPhysicalDevice;

        /// <summary>
        /// Count of devices in the current pass that are commissioned: set from the selection when
        /// a pass starts and raised by one in ApplyDeviceIsCommissioned for each success.
        /// </summary>
        private int nbOfConfiguredDevicesInSelectedList;
        /// <summary>
        /// The device handed to KnxDeviceHelper.CommissionDeviceAsync; AddressingModal_Closed
        /// cancels this one.
        /// </summary>
        private DeviceViewModel selectedDeviceToCommission;
        private bool designAndPanelDetailsToggleIsChecked = false;
        /// <summary>
        /// The installation that every step reads and changes; when it is null, the device lists
        /// and filter sets stay unset.
        /// </summary>
        private readonly Installation installation;

        private ICommand selectInterface;
        /// <summary>
        /// Passed negated to CommissionDeviceAsync when a pass starts.
        /// </summary>
        private bool multipleCommissionings;

        /// <summary>
        /// Opens the interface picker on demand; an interface chosen there with Ok or Next is
        /// stored in InterfaceHelper and reused by later passes.
        /// </summary>
        public ICommand SelectInterface
        {
            get
            {
                if (selectInterface == null)
                {
                    selectInterface = new DelegateCommand(SelectInterfaceExecute);
                }

                return selectInterface;
            }
        }

        private void SelectInterfaceExecute()
        {
            ShowInterfaceSelectionModal();
        }

        /// <summary>
        /// The KNX interface used to launch ETS; set during a pass from InterfaceHelper, automatic
        /// detection or the picker. Setting it raises no change notification.
        /// </summary>
        public DisplayConnectionInterface SelectedInterface { get; set; }

        public ObservableCollection<DeviceViewModel> AllDroppedDevices
        {
            get { return allDroppedDevices; }
            set
            {
                allDroppedDevices = value;
                OnPropertyChanged("AllDroppedDevices");
            }
        }

        public ObservableCollection<DeviceViewModel> DroppedDevices
        {
            get { return droppedDevices; }
            set
            {
                droppedDevices = value;
                OnPropertyChanged("DroppedDevices");
            }
        }

        public bool DroppedDevicesIsSelected
        {
            get { return droppedDevicesIsSelected; }
            set
            {
                // Only a real change selects or deselects every device; ApplyDeviceIsCommissioned
                // writes false once the dropped list is empty.
                if (droppedDevicesIsSelected != value)
                {
                    droppedDevicesIsSelected = value;
                    OnPropertyChanged("DroppedDevicesIsSelected");
                    SwitchAllDevices(value);
                }
            }
        }

        public ObservableCollection<DeviceViewModel> AllCommissionedDevices
        {
            get { return allCommissionedDevices; }
            set
            {
                allCommissionedDevices = value;
                OnPropertyChanged("AllCommissionedDevices");
            }
        }

        public bool CommissionedDevicesIsSelected
        {
            get { return commissionedDevicesIsSelected; }
            set
            {
                // As with the dropped list, only a real change selects or deselects every
                // configured device.
                if (commissionedDevicesIsSelected != value)
                {
                    commissionedDevicesIsSelected = value;
                    OnPropertyChanged("CommissionedDevicesIsSelected");
                    SwitchAllCommissionedDevices(value);
                }
            }
        }

        public ObservableCollection<DeviceViewModel> CommissionedDevices
        {
            get { return commissionedDevices; }
            set
            {
                commissionedDevices = value;
                OnPropertyChanged("CommissionedDevices");
            }
        }

        public ObservableCollection<DeviceViewModel> SelectedDevices
        {
            get { return selectedDevices; }
            set
            {
                selectedDevices = value;
                OnPropertyChanged("SelectedDevices");
            }
        }

        public int NbOfConfiguredDevicesInSelectedList
        {
            get { return this.nbOfConfiguredDevicesInSelectedList; }
            set
            {
                this.nbOfConfiguredDevicesInSelectedList = value;
                OnPropertyChanged("NbOfConfiguredDevicesInSelectedList");
            }
        }

        /// <summary>
        /// True when the last pass's selection held exactly one device; it reads the field, so it
        /// reflects SelectedDevices as set by InitDevices or the latest pass, not the current
        /// checkboxes.
        /// </summary>
        public bool AddressOnlyEnabled
        {
            get { return this.selectedDevices.Count == 1; }
        }

        /// <summary>
        /// Its bool parameter reaches CommissionSelectedDevicesInModal as addressOnly; the test and
        /// download commands share the same CanExecute.
        /// </summary>
        public ICommand CommissionSelectedDevices
        {
            get { return commissionSelectedDevices ?? (commissionSelectedDevices = new DelegateCommand<bool>(CommissionSelectedDevicesExecute, CommissionSelectedDevicesCanExecute)); }
        }

        public ICommand CommissionSelectedDevicesForTesting
        {
            get { return commissionSelectedDevicesForTesting ?? (commissionSelectedDevicesForTesting = new DelegateCommand<bool>(CommissionSelectedDevicesForTestingExecute, CommissionSelectedDevicesCanExecute)); }
        }

        /// <summary>
        /// Shares the commission CanExecute, so it is enabled whenever any device in the full
        /// dropped list is selected.
        /// </summary>
        public ICommand DownloadApp
        {
            get { return downloadApp ?? (downloadApp = new DelegateCommand<bool>(DownloadAppExecute, CommissionSelectedDevicesCanExecute)); }
        }

        private void DownloadAppExecute(bool obj)
        {
            // A full pass, neither address-only, test nor unload, with appOnly set, which reaches
            // CommissionDeviceAsync as justApp.
            CommissionSelectedDevicesInModal(false, false, false, true);
        }

        public bool IsEtsDisplayed
        {
            get
            {
                return isEtsDisplayed;
            }
            set
            {
                isEtsDisplayed = value;
                OnPropertyChanged("IsEtsDisplayed");
            }
        }

        public ICommand ShowETS
        {
            get
            {
                return showETS ?? (showETS = new DelegateCommand(ShowETSExecute));
            }
        }

        /// <summary>
        /// Enabled only when a selected dropped device is also addressed but not commissioned.
        /// </summary>
        public ICommand ResetUncommissionedDevice
        {
            get
            {
                return resetUncommissionedDevice ?? (resetUncommissionedDevice = new DelegateCommand(ResetUnconfiguredDeviceExecute, ResetUnconfiguredDevicesCanExecute));
            }
        }

        public ICommand ResetConfiguration
        {
            get
            {
                return resetConfiguration ?? (resetConfiguration = new DelegateCommand(ResetConfigurationExecute, ResetCommissionedDevicesCanExecute));
            }
        }

        /// <summary>
        /// Enabled only when every selected configured device is on KNX TP.
        /// </summary>
        public ICommand ResetPhysicalDevice
        {
            get
            {
                return resetPhysicalDevice ?? (resetPhysicalDevice = new DelegateCommand(ResetPhysicalDeviceExecute, ResetCommissionedDevicesPhysicalCanExecute));
            }
        }

        /// <summary>
        /// Gets the number of selected devices.
        /// </summary>
        /// <value>
        /// The number of selected devices.
        /// </value>
        public int NbOfSelectedDevices
        {
            // Counts the full dropped list, including devices hidden by filters, and is recomputed
            // on each read.
            get
            {
                return AllDroppedDevices == null ? 0 : AllDroppedDevices.Count(dev => dev.IsSelected);
            }
        }
        public DesignAndPanelStatusViewModel DesignAndPanelStatusVM { get; private set; }
        public DeviceViewModel SelectedDeviceToCommission
        {
            get
            {
                return selectedDeviceToCommission;
            }
            set
            {
                if (selectedDeviceToCommission != value)
                {
                    selectedDeviceToCommission = value;
                    OnPropertyChanged("SelectedDeviceToCommission");
                }
            }
        }

        public bool DesignAndPanelDetailsToggleIsChecked
        {
            get
            {
                return designAndPanelDetailsToggleIsChecked;
            }
            set
            {
                designAndPanelDetailsToggleIsChecked = value;
                OnPropertyChanged("DesignAndPanelDetailsToggleIsChecked");
            }
        }

        /// <summary>
        /// Gets the commissioning test visibility.
        /// </summary>
        /// <value>
        /// The commissioning test visibility.
        /// </value>
        public Visibility CommissioningTestVisibility { get; private set; }

        /// <summary>
        /// Gets the download application visibility.
        /// </summary>
        /// <value>
        /// The download application visibility.
        /// </value>
        public Visibility DownloadAppVisibility { get; private set; }

        public bool MultipleCommissionings
        {
            get { return multipleCommissionings; }
            set
            {
                multipleCommissionings = value;
                OnPropertyChanged("MultipleCommissionings");
            }
        }

        /// <summary>
        /// The addressing window of the current pass; a new one is created per pass, and
        /// AddressingModal_Closed detaches itself from it.
        /// </summary>
        public ModalDialogWindow AddressingModal { get; set; }

        /// <summary>
        /// Set only in the constructor: true when an Ethernet device exists in either list, and
        /// false when installation is null.
        /// </summary>
        public bool HasController { get; }

        public ICommand SelectControllerAccess { get; }

        /// <summary>
        /// Gets the activated filters for  DevicesToConfigure catalog
        /// </summary>        
        public ObservableCollection<FilterActivated<DeviceViewModel>> DevicesToConfigureActivatedFilters { get; private set; } = new ObservableCollection<FilterActivated<DeviceViewModel>>();


        /// <summary>
        /// Gets the active filters for the configured dvices catalog 
        /// </summary>
        public ObservableCollection<FilterActivated<DeviceViewModel>> ConfiguredDevicesActivatedFilters { get; private set; } = new ObservableCollection<FilterActivated<DeviceViewModel>>();

        public CommissioningViewModel(Installation installation)
        {
            this.installation = installation;

            // Non-integrator builds outside admin mode run the electrician topology, and each
            // listed topology exception is shown as a dialog without stopping construction; the
            // others refresh the integrator topology instead. Any other exception type leaves the
            // constructor.
            if (!ConfigSettings.IsIntegratorVersion && !KonamiCode.Instance.IsAdmin)
            {
                try
                {
                    KnxTopologyManager.ExecuteElectricianTopology();
                }
                catch (MaxParticipantsTopologyException)
                {
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.errorMsgMaxParticipant, true, Resources.Resources_Commissioning.errorTitleMaxParticipant, DialogButtons.Ok, DialogIcon.Error);
                }
                catch (MaxPowerTopologyException)
                {
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.errorMsgMaxPowerSupply, true, Resources.Resources_Commissioning.errorTitleMaxPowerSupply, DialogButtons.Ok, DialogIcon.Error);
                }
                catch (NoMatchingPowerSuppliesException)
                {
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.errorMsgNoMatchingPowerSupplies, true, Resources.Resources_Commissioning.errorTitleNoMatchingPowerSupplies, DialogButtons.Ok, DialogIcon.Warning);
                }
                catch (RedundantPowerSuppliesException)
                {
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.errorMsgRedundantPowerSupplies, true, Resources.Resources_Commissioning.errorTitleRedundantPowerSupplies, DialogButtons.Ok, DialogIcon.Warning);
                }
                catch (MissingModelTopologyException ex)
                {
                    // The missing model carried by the exception fills the placeholder in the
                    // message.
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, string.Format(Resources.Resources_Commissioning.errorMsgMissingModel, ex.Model), true, Resources.Resources_Commissioning.errorTitleMissingModel, DialogButtons.Ok, DialogIcon.Warning);
                }
            }
            else
            {
                KnxTopologyManager.RefreshIntegratorTopology();
            }

            // Commands and empty filter lists are created before the installation check, so
            // bindings get non-null objects even when installation is null.
            DevicesToConfigureResetFilterCommand = new DelegateCommand<FilterActivated<DeviceViewModel>>(ResetDevicesToConfigureFilter);
            ConfiguredDevicesResetFilterCommand = new DelegateCommand<FilterActivated<DeviceViewModel>>(ResetConfiguredDevicesFilter);
            DevicesToConfigureResetFiltersCommand = new DelegateCommand(DevicesToConfigureResetFilters);
            ConfiguredDevicesResetFiltersCommand = new DelegateCommand(ConfiguredDevicesResetFilters);
            SelectControllerAccess = new DelegateCommand(SelectControllerAccessExecute);
            DevicesToConfigureComboFilters = new List<CatalogComboFilter<DeviceViewModel>>();
            DevicesToConfigureCheckboxFilters = new List<CatalogCheckboxFilter<DeviceViewModel>>();
            ConfiguredDevicesComboFilters = new List<CatalogComboFilter<DeviceViewModel>>();
            ConfiguredDevicesCheckboxFilters = new List<CatalogCheckboxFilter<DeviceViewModel>>();

            // With no installation, the full lists and the all-filter sequences stay null; the
            // apply and switch methods return early on those nulls.
            if (installation != null)
            {
                // Scenes and Modbus settings are applied before InitDevices, so the devices are
                // read from the installation after those changes.
                SceneDesigner.ApplyScenes(installation);

                ApplyModbus(installation);

                // InitDevices and InitFilters must run before the loops below, which hand each
                // filter the full lists and iterate the filter sets those calls create.
                InitDevices();
                InitFilters();

                // Start empty; the two apply calls further down fill them.
                DroppedDevices = new ObservableCollection<DeviceViewModel>();
                CommissionedDevices = new ObservableCollection<DeviceViewModel>();

                // Each filter gets the full list and the installation, and any property change on
                // it re-applies the whole filter chain. WeakEventManager keeps the filter's event
                // from holding a strong reference to this view model.
                foreach (CatalogFilter<DeviceViewModel> filter in DevicesToConfigureAllFilters)
                {
                    filter.InitFilter(AllDroppedDevices, installation);
                    WeakEventManager<CatalogFilter<DeviceViewModel>, PropertyChangedEventArgs>.AddHandler(filter, "PropertyChanged", (s, e) =>
                    {
                        ApplyDevicesToConfigureFilters();
                    });
                }

                foreach (CatalogFilter<DeviceViewModel> filter in ConfiguredDevicesAllFilters)
                {
                    filter.InitFilter(AllCommissionedDevices, installation);
                    WeakEventManager<CatalogFilter<DeviceViewModel>, PropertyChangedEventArgs>.AddHandler(filter, "PropertyChanged", (s, e) =>
                    {
                        ApplyConfiguredDevicesFilters();
                    });
                }

                // First fill of the shown lists, once every filter has been initialized.
                ApplyDevicesToConfigureFilters();
                ApplyConfiguredDevicesFilters();

                HasController = FindController() != null;
            }

            // Set once here, with no change notification: test commissioning shows only in admin
            // mode, and app download in admin or teacher mode.
            CommissioningTestVisibility = KonamiCode.Instance.IsAdmin ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            DownloadAppVisibility = KonamiCode.Instance.IsAdmin || TeacherMode.Instance.IsTeacher ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Created even when installation is null.
            DesignAndPanelStatusVM = new DesignAndPanelStatusViewModel(installation);
        }

        /// <summary>
        /// Picks Modbus line settings for the installation and, when the controller
        /// auto-configures, copies them into its Modbus configuration. Each setting is handled on
        /// its own: a baud rate of 0, or a null parity or duplex, means no best value and leaves
        /// that setting untouched. Any value that differs on the controller marks the controller's
        /// bus device InstallationVerification. Example: a best rate of 19200 against a controller
        /// Bitrate of 9600 sets Bitrate to 19200 and marks the device; an equal rate changes
        /// nothing.
        /// </summary>
        private static void ApplyModbus(Installation installation)
        {
            if (ControllerManager.AreModbusDevicesPresent(installation))
            {
                var baudRate = ModbusDeviceDesigner.FindBestBaudRate(installation);
                if (baudRate != 0)
                {
                    ModbusDeviceDesigner.ApplyBaudRate(installation, baudRate);
                }

                var parity = ModbusDeviceDesigner.FindBestParity(installation);
                if (parity != null)
                {
                    ModbusDeviceDesigner.ApplyParity(installation, parity);
                }

                var duplex = ModbusDeviceDesigner.FindBestDuplex(installation);
                if (duplex != null)
                {
                    ModbusDeviceDesigner.ApplyDuplex(installation, duplex);
                }

                // The controller settings are loaded after the installation values are applied.
                // When AutoConfigure is on they are saved back, even if no value changed.
                var projectController = ControllerManager.Load(installation, false);
                if (projectController != null)
                {
                    if (projectController.ModbusConfiguration.AutoConfigure)
                    {
                        // May be null; the settings are still updated, and only the bus state step
                        // is skipped.
                        var controllerBusDevice = ControllerManager.GetControllerDevice();
                        if (baudRate != 0)
                        {
                            if (projectController.ModbusConfiguration.Bitrate != baudRate)
                            {
                                projectController.ModbusConfiguration.Bitrate = baudRate;
                                if (controllerBusDevice != null)
                                {
                                    BusDeviceDesigner.SetBusState(controllerBusDevice, BusDeviceBusState.InstallationVerification);
                                }
                            }
                        }
                        if (parity != null)
                        {
                            // Parity arrives as a numeric string and is cast to ModbusParity;
                            // int.Parse throws FormatException on a non-numeric value.
                            var modbusParity = (ModbusParity)int.Parse(parity);
                            if (projectController.ModbusConfiguration.Parity != modbusParity)
                            {
                                projectController.ModbusConfiguration.Parity = modbusParity;
                                if (controllerBusDevice != null)
                                {
                                    BusDeviceDesigner.SetBusState(controllerBusDevice, BusDeviceBusState.InstallationVerification);
                                }
                            }
                        }
                        if (duplex != null)
                        {
                            // "H" maps to half duplex and "F" to full; any other string keeps the
                            // full-duplex default.
                            var modbusDuplexMode = ModbusDuplex.FullDuplex;
                            switch (duplex)
                            {
                                case "H":
                                    modbusDuplexMode = ModbusDuplex.HalfDuplex;
                                    break;
                                case "F":
                                    modbusDuplexMode = ModbusDuplex.FullDuplex;
                                    break;
                            }

                            if (projectController.ModbusConfiguration.DuplexMode != modbusDuplexMode)
                            {
                                projectController.ModbusConfiguration.DuplexMode = modbusDuplexMode;
                                if (controllerBusDevice != null)
                                {
                                    BusDeviceDesigner.SetBusState(controllerBusDevice, BusDeviceBusState.InstallationVerification);
                                }
                            }
                        }
                        ControllerManager.Save(projectController);
                    }
                }
            }
        }

        /// <summary>
        /// Creates fresh full lists, brings the links up to date and then fills the lists from the
        /// installation; the links are computed first so the devices are read with current links.
        /// SelectedDevices starts empty so AddressOnlyEnabled can count it before any pass.
        /// </summary>
        private void InitDevices()
        {
            AllDroppedDevices = new ObservableCollection<DeviceViewModel>();
            AllCommissionedDevices = new ObservableCollection<DeviceViewModel>();

            this.ComputeLinks();
            this.GetAllDroppedLoadsInCurrentInstallation();
            SelectedDevices = new ObservableCollection<DeviceViewModel>();
        }

        /// <summary>
        /// Brings the installation's links (their group addresses and members) up to date before
        /// the devices are read, so commissioning downloads the current links. Progress is only
        /// kept per step by SyncProgress; the run is synchronous.
        /// </summary>
        private void ComputeLinks()
        {
            LinkComputation.Compute(this.installation, new SyncProgress());
        }

        /// <summary>
        /// For an EnOcean device, returns the item in the collection whose Id equals the MasterId
        /// of its ExtensionDevice, or null when none matches or the physical device is null; any
        /// other bus type returns the device itself. The cast to ExtensionDevice throws if the
        /// physical device is another type, and the loop casts each item to BusDevice.
        /// </summary>
        private static BusDevice GetMasterDevice(BusDevice device, IReadOnlyCollection<AbstractDevice> devices)
        {
            BusDevice masterDevice = null;
            if (device.BusType == BusType.Enocean)
            {
                var enoceanSwitch = (ExtensionDevice)device.PhysicalDevice;
                if (enoceanSwitch != null)
                {
                    foreach (BusDevice deviceFromInstallation in devices)
                    {
                        if (deviceFromInstallation.Id == enoceanSwitch.MasterId)
                        {
                            masterDevice = deviceFromInstallation;
                            break;
                        }
                    }
                }
            }
            else
            {
                masterDevice = device;
            }

            return masterDevice;
        }

        /// <summary>
        /// Get all dropped Load devices in current installation.
        /// </summary>
        private void GetAllDroppedLoadsInCurrentInstallation()
        {
            // All bus devices of the installation; each one that passes the bus-type check becomes
            // one view model.
            IReadOnlyCollection<AbstractDevice> devices = installation.GetDevices(DeviceType.BusDevice);
            ObservableCollection<DeviceViewModel> enocean = new ObservableCollection<DeviceViewModel>();
            foreach (BusDevice busDeviceFromInstallation in devices)
            {
                // KNX IP, KNX net/IP, KNX RF and EnOcean devices get no view model, so they appear
                // in neither list.
                if (busDeviceFromInstallation.BusType != BusType.KnxIp && busDeviceFromInstallation.BusType != BusType.KnxNetIp
                    && busDeviceFromInstallation.BusType != BusType.KnxRf && busDeviceFromInstallation.BusType != BusType.Enocean)
                {
                    // Setup steps are keyed by position, so the view gets them in order: Ethernet
                    // has two, KNX TP three, Modbus one step holding all its instructions, and any
                    // other bus type none.
                    var actions = new SortedList<int, string>();
                    switch (busDeviceFromInstallation.BusType)
                    {
                        case BusType.Ethernet:
                            actions.Add(0, Resources.Resources_Commissioning.connectDeviceByEth);
                            actions.Add(1, Resources.Resources_Commissioning.ResetHL);
                            break;
                        case BusType.KnxTp:
                            actions.Add(0, Resources.Resources_Commissioning.connectToBus);
                            actions.Add(1, Resources.Resources_Commissioning.pressProgrammingButton);
                            actions.Add(2, Resources.Resources_Commissioning.powerOn);
                            break;
                        case BusType.Modbus:
                            BuildModbusActions(busDeviceFromInstallation, actions);
                            break;
                    }

                    var deviceVm = new DeviceViewModel(this, actions, installation);

                    // UpdateProductFromCore fills the view model of a dropped product only for Load
                    // (its word for the bus device placed in the design).
                    KnxDeviceHelper.UpdateProductFromCore(installation, deviceVm, busDeviceFromInstallation, ProductType.Load, busDeviceFromInstallation.Domain);

                    // The installation's configured state decides the starting list: configured
                    // devices start among the configured ones, the rest among those still to
                    // configure.
                    if (BusDeviceDesigner.IsConfigured(busDeviceFromInstallation))
                    {
                        AllCommissionedDevices.Add(deviceVm);
                    }
                    else
                    {
                        if (busDeviceFromInstallation.BusType == BusType.Enocean)
                        {
                            enocean.Add(deviceVm);
                        }
                        else
                        {
                            AllDroppedDevices.Add(deviceVm);
                        }
                    }
                }
            }

            foreach (var vm in enocean)
            {
                var masterDevice = GetMasterDevice(vm.WelsariaDevice, devices);
                if (BusDeviceDesigner.IsConfigured(masterDevice))
                {
                    AllCommissionedDevices.Add(vm);
                }
                else
                {
                    if (vm.WelsariaDevice.Id != masterDevice.Id)
                    {
                        // Update block address only
                        foreach (var dVM in AllDroppedDevices)
                        {
                            if (masterDevice.Id == dVM.WelsariaDevice.Id)
                            {
                                vm.IsAddressedButNotCommissioned = dVM.IsAddressedButNotCommissioned;
                                break;
                            }
                        }
                    }
                    AllDroppedDevices.Add(vm);
                }
            }
        }
        /// <summary>
        /// Builds one step of text from the product's instructions, taken by type in a fixed order:
        /// short reset, hard reset, custom start, stop, download and upload. Within a type,
        /// instructions are sorted by Order and described through a ModbusConfigurator for this
        /// device, one per line. Example: ShortReset instructions with Order 2 and 1, and no other
        /// types, give the text of 1, a line break, the text of 2 and a final line break.
        /// </summary>
        private static void BuildModbusActions(BusDevice device, SortedList<int, string> actions)
        {
            var conf = new ModbusConfigurator(device);
            string instructions = string.Empty;

            string GetInstruction(InstructionType instructionType)
            {
                IEnumerable<string> descriptions = from i in device.Product.Instructions
                                                   where i.Type == instructionType
                                                   orderby i.Order
                                                   select conf.GetInstructionDescription(i);
                string result = string.Join("\r\n", descriptions);
                // A type with no text adds nothing, so empty types leave no blank lines; a
                // non-empty one ends with a line break so the next type starts on a new line.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    result += "\r\n";
                }

                return result;
            }

            instructions += GetInstruction(InstructionType.ShortReset);
            instructions += GetInstruction(InstructionType.HardReset);
            instructions += GetInstruction(InstructionType.CustomStart);
            instructions += GetInstruction(InstructionType.CustomStop);
            instructions += GetInstruction(InstructionType.CustomDownload);
            instructions += GetInstruction(InstructionType.CustomUpload);
            // All Modbus text goes into step 0, the only key used, so Add cannot meet a duplicate
            // key. With no instructions the step is an empty string.
            actions.Add(0, instructions);
        }

        /// <summary>
        /// Commission selected devices.
        /// </summary>
        /// <param name="addressOnly">if set to <c>true</c> [address only].</param>
        private void CommissionSelectedDevicesExecute(bool addressOnly)
        {
            // A normal pass: neither test nor unload.
            CommissionSelectedDevicesInModal(addressOnly, false, false);
        }

        /// <summary>
        /// Commission selected devices for testing.
        /// </summary>
        /// <param name="addressOnly">if set to <c>true</c> [address only].</param>
        private void CommissionSelectedDevicesForTestingExecute(bool addressOnly)
        {
            // Same as a normal pass but flagged for testing, which changes how the interface and
            // ETS are handled below.
            CommissionSelectedDevicesInModal(addressOnly, true, false);
        }

        /// <summary>
        /// Runs one pass over the selected devices of the shown list: devices still to configure,
        /// or configured ones when forUnload is set. Only devices visible through the current
        /// filters and search are taken. It resets each device's progress state, starts ETS for KNX
        /// TP devices where needed, passes only the first sorted device to CommissionDeviceAsync
        /// and then blocks in the modal addressing window until it closes.
        /// </summary>
        private void CommissionSelectedDevicesInModal(bool addressOnly, bool forTesting, bool forUnload, bool appOnly = false)
        {
            // The run order puts KNX TP first, then Modbus, then Ethernet last, because
            // commissioning the Ethernet device can change the controller's IP. Everything else,
            // including devices with no WelsariaDevice (a null bus type falls to the default arm),
            // gets 100 and runs at the end. OrderBy is a stable sort, so devices with the same bus
            // type keep their list order.
            var selDevs = (forUnload ? CommissionedDevices : DroppedDevices).Where(c => c.IsSelected).OrderBy(device =>
                device.WelsariaDevice?.BusType switch
                {
                    BusType.KnxTp => 1, // Finish all KNX devices first
                    BusType.Modbus => 2, // Then Modbus devices
                    BusType.Ethernet => 3, // Then Ethernet devices, needs to be the last as it can change the IP of the controller
                    _ => 100 // Others do not really matter
                });
            // Runs the sorted query once. Example: a selection of Ethernet A, KNX B, Modbus C and
            // KNX D runs as B, D, C, A.
            SelectedDevices = new ObservableCollection<DeviceViewModel>(selDevs);

            // Any device still at address 0.0.0 stops the pass with a message before any device is
            // prepared; SelectedDevices has already been replaced by then.
            if (SelectedDevices.Any(d => d.Address == "0.0.0"))
            {
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.errorMsgDeviceAddress, true, Resources.Resources_Commissioning.error, DialogButtons.Ok, DialogIcon.Information);
                return;
            }

            // Each device gets its position in run order (0, 1, 2 and so on), cleared cancel flag,
            // this pass's mode flags, zero progress, the pending status and an orange brush, so
            // nothing from an earlier pass shows.
            int i = 0;
            foreach (DeviceViewModel viewModel in SelectedDevices)
            {
                viewModel.IndexForCommissioning = i++;
                viewModel.FlagAllCommissioningCancelled = false;
                viewModel.AddressOnly = addressOnly;
                viewModel.ForUnload = forUnload;
                viewModel.Progress = 0;
                viewModel.ConfigurationStatus = Resources.Resources_Commissioning.pending;
                // ConvertFromString returns an object; the null check guards the unboxing cast to
                // Color.
                var convertFromString = ColorConverter.ConvertFromString(ZallanexOrange);
                if (convertFromString != null)
                {
                    Color colorpending = (Color)convertFromString;
                    viewModel.ProgressColor = new SolidColorBrush(colorpending);
                }
            }
            // Needs at least one selected device in the shown list; an empty selection throws
            // here.
            SelectedDeviceToCommission = SelectedDevices[0];

            // Stays null when ETS is not started here; it is passed on as it is.
            Task etsTask = null;

            // Determine whether ETS should be started and which physical connection to use for ETS ConfigTool for all newly added KNX devices
            bool isNewKnxDevice = SelectedDevices.Any(d => d.WelsariaDevice?.BusType == BusType.KnxTp);
            // Without a KNX TP device in the pass, no interface is chosen and ETS is not started.
            if (isNewKnxDevice)
            {
                // For a real run outside the integrator version, the interface is chosen in this
                // order: the one remembered in InterfaceHelper, then one detected automatically,
                // then one the user picks. Cancel in the picker aborts the whole run before any
                // device is touched. If the picker closes any other way without Ok or Next,
                // SelectedInterface stays null, the run goes on, and ETS is not started from this
                // branch.
                if (!forTesting && !ConfigSettings.IsIntegratorVersion)
                {
                    // A remembered interface skips both detection and the picker.
                    SelectedInterface = InterfaceHelper.SelectedInterface;

                    if (SelectedInterface == null)
                    {
                        SelectedInterface = InterfaceHelper.SelectInterface();
                        if (SelectedInterface == null)
                        {
                            if (ShowInterfaceSelectionModal() == DialogButtonResult.Cancel)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // An automatically found interface is remembered for later passes; one
                            // from the picker is stored by ShowInterfaceSelectionModal itself.
                            InterfaceHelper.SelectedInterface = SelectedInterface;
                        }
                    }

                    if (SelectedInterface != null)
                    {
                        var individualAddressChanged = false;
                        // Only a non-Ethernet interface whose address differs from 1.1.255 has its
                        // individual address set; the outcome goes to the ETS launch.
                        if (SelectedInterface.Type != "Ethernet" && SelectedInterface.Address != "1.1.255")
                        {
                            individualAddressChanged = FalconHelper.SetIndividualAddress(SelectedInterface);
                        }

                        // ETS is launched only if it is not already running, so in that case
                        // etsTask stays null.
                        if (!EtsManager.Instance.IsEtsRunning())
                        {
                            etsTask = LaunchEtsAsync(SelectedInterface, individualAddressChanged);
                        }
                    }
                }

                // A test pass outside the integrator version skips the interface choice and
                // launches ETS with no interface.
                if (forTesting && !ConfigSettings.IsIntegratorVersion)
                {
                    if (!EtsManager.Instance.IsEtsRunning())
                    {
                        etsTask = LaunchEtsAsync();
                    }
                }
            }

            // Starts the first device; the call is not awaited, so the modal below opens at once.
            // addressOnly and MultipleCommissionings are passed negated.
            KnxDeviceHelper.CommissionDeviceAsync(this, SelectedDeviceToCommission, this.installation, !addressOnly, true, forTesting, forUnload, !MultipleCommissionings, etsTask, justApp: appOnly);

            // Devices already commissioned when this line runs count as done;
            // ApplyDeviceIsCommissioned adds one for each later success.
            NbOfConfiguredDevicesInSelectedList = SelectedDevices.Count(selDev => selDev.IsCommissioned);

            // The view takes three quarters of the main window's width and seven eighths of its
            // height, capped at 1200 by 1000. Example: a 1600 by 900 window gives 1200 by 787.5; a
            // 2000 by 1200 window gives 1500 by 1050, held to 1200 by 1000.
            var addressingView = new AddressingView(this)
            {
                Width = Application.Current.MainWindow.ActualWidth - Application.Current.MainWindow.ActualWidth / 4,
                Height = Application.Current.MainWindow.ActualHeight - Application.Current.MainWindow.ActualHeight / 8,
                MaxWidth = 1200,
                MaxHeight = 1000
            };

            AddressingModal = new ModalDialogWindow(Application.Current.MainWindow, addressingView, true, Resources.Resources_Commissioning.addressModalTitle, DialogButtons.None, DialogIcon.None, "", "", false);
            // Subscribed before ShowDialog so the handler runs when this window closes; the
            // handler then removes itself.
            AddressingModal.Closed += AddressingModal_Closed;
            AddressingModal.ShowDialog(isModal: true);
        }

        /// <summary>
        /// Returns the button the user chose; the caller aborts a pass on Cancel.
        /// </summary>
        private DialogButtonResult ShowInterfaceSelectionModal()
        {
            InterfaceModal interfaceSelector = new InterfaceModal();
            var interfaceModal = new ModalDialogWindow(Application.Current.MainWindow, interfaceSelector, true, title: Resources.Resources_Commissioning.titleSelectInterface);
            // The button click closes the dialog. The result is read after ShowDialog returns, and
            // Ok or the picker's Next stores the interface, both here and in InterfaceHelper, so
            // later runs reuse it.
            interfaceSelector.interfaceModalViewModel.OnButtonClicked += interfaceModal.OnRequestClose;
            interfaceModal.ShowDialog(isModal: true);
            DialogButtonResult result = interfaceSelector.interfaceModalViewModel.DialogResult;
            if (result == DialogButtonResult.Ok || result == DialogButtonResult.Next)
            {
                SelectedInterface = interfaceSelector.interfaceModalViewModel.SelectedInterface;
                InterfaceHelper.SelectedInterface = SelectedInterface;
            }

            return result;
        }

        /// <summary>
        /// Runs the ETS launch on a thread-pool task so the caller is not blocked; the task
        /// completes when LaunchEtsBackgroundApplication returns. The defaults, no interface and no
        /// address change, are what the test path uses.
        /// </summary>
        private static async Task LaunchEtsAsync(DisplayConnectionInterface connectionInterface = null, bool individualAddressChanged = false)
        {
            await Task.Factory.StartNew(() =>
               EtsManager.LaunchEtsBackgroundApplication(connectionInterface, individualAddressChanged));
        }

        /// <summary>
        /// Opens the access settings of the controller that FindController returns, in a modal 500
        /// wide with a Close button; it needs a controller to exist, which HasController reports.
        /// </summary>
        private void SelectControllerAccessExecute()
        {
            var controller = this.FindController().ControllerData;
            var controllerAccessToModify = new ControllerAccessViewModel(controller);
            var controllerAccessView = new ControllerAccessView(controllerAccessToModify);
            var modal = new ModalDialogWindow(Application.Current.MainWindow, controllerAccessView, true, Resources.Resources_Commissioning.titleControllerAccess, DialogButtons.Close)
            {
                Width = 500
            };
            modal.ShowDialog(true);
        }

        /// <summary>
        /// Configured devices are searched first, so a configured Ethernet device wins over one
        /// still to configure; returns null when neither list has one. The test reads
        /// DeviceModel.BusType.
        /// </summary>
        private DeviceViewModel FindController()
        {
            return AllCommissionedDevices.Concat(AllDroppedDevices).FirstOrDefault(c => c.DeviceModel.BusType == BusType.Ethernet);
        }

        /// <summary>
        /// Closes ModalDialog of addressing view.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event.</param>
        public void AddressingModal_Closed(object sender, EventArgs e)
        {
            // Cancels the device in progress when the window closes and sets its
            // FlagAllCommissioningCancelled. If that device had commissioned the controller and a
            // controller network exists, the user's network values are reset and the flag is
            // cleared.
            if (SelectedDeviceToCommission != null)
            {
                SelectedDeviceToCommission.CancelCommissions();
                SelectedDeviceToCommission.FlagAllCommissioningCancelled = true;
                if (SelectedDeviceToCommission.IsControllerCommissioned && NetworkConfigurator.ControllerNetwork != null)
                {
                    ControllerHelper.ResetUserNetworkValuesExecute();
                    SelectedDeviceToCommission.IsControllerCommissioned = false;
                }
            }

            // Detaching means each window runs this once and its Closed event drops this handler.
            AddressingModal.Closed -= AddressingModal_Closed;
        }

        /// <summary>
        /// Determine whether [commission selected devices can execute] [the specified parameter].
        /// </summary>
        /// <param name="forTesting">if set to <c>true</c> [for testing].</param>
        /// <returns>
        /// <c>true</c> if [commission selected devices can execute] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        private bool CommissionSelectedDevicesCanExecute(bool forTesting)
        {
            // True when any device in the full dropped list is selected, including ones hidden by
            // filters.
            return AllDroppedDevices != null && AllDroppedDevices.Any(c => c.IsSelected);
        }

        /// <summary>
        /// Determine whether [reset commissioned devices can execute].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [reset commissioned devices can execute] otherwise, <c>false</c>.
        /// </returns>
        private bool ResetCommissionedDevicesCanExecute()
        {
            return AllCommissionedDevices != null && AllCommissionedDevices.Any(c => c.IsSelected);
        }

        /// <summary>
        /// Determine whether [reset unconfigured devices can execute].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [reset unconfigured devices can execute] otherwise, <c>false</c>.
        /// </returns>
        private bool ResetUnconfiguredDevicesCanExecute()
        {
            return AllDroppedDevices != null && AllDroppedDevices.Any(c => c.IsSelected && c.IsAddressedButNotCommissioned);
        }

        /// <summary>
        /// Determine whether [ResetCommissionedDevicesPhysicalCanExecute can execute].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [ResetCommissionedDevicesPhysicalCanExecute can execute] otherwise, <c>false</c>.
        /// </returns>
        private bool ResetCommissionedDevicesPhysicalCanExecute()
        {
            if (AllCommissionedDevices == null)
            {
                return false;
            }
            var list = AllCommissionedDevices.Where(c => c.IsSelected).ToList();
            // Physical reset is only enabled when every selected commissioned device is KNX TP.
            // Any other bus type, or a device with no WelsariaDevice, disables it.
            return list.Count > 0 && list.All(c => c.WelsariaDevice?.BusType == BusType.KnxTp);
        }

        /// <summary>
        /// After confirmation, sends every selected configured device back among the devices to
        /// configure: its start state is applied, it is added to the dropped list, marked not
        /// commissioned and unconfigured. The selection is copied with ToList because the lists
        /// change during the loop. Nothing happens on Cancel.
        /// </summary>
        private void ResetConfigurationExecute()
        {
            if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.AchtungResetConfState, true, Resources.Resources_Commissioning.warning, DialogButtons.OkCancel, DialogIcon.Error) == DialogButtonResult.Ok)
            {
                var anyDeviceReset = false;
                foreach (DeviceViewModel vm in AllCommissionedDevices.Where(x => x.IsSelected).ToList())
                {
                    vm.ApplyStartStateForDevice();
                    AllDroppedDevices.Add(vm);
                    vm.IsCommissioned = false;
                    vm.ApplyUnconfigure();
                    anyDeviceReset = true;
                }

                // If any device was reset, the controller device, when it is in the configured
                // list and not selected, is also set to InstallationVerification and moved to the
                // dropped list.
                if (anyDeviceReset)
                {
                    var controller = ControllerManager.GetControllerDevice();
                    if (controller != null)
                    {
                        foreach (DeviceViewModel viewModel in AllCommissionedDevices)
                        {
                            var device = viewModel.WelsariaDevice;
                            if (controller.Id == device.Id && !viewModel.IsSelected)
                            {
                                BusDeviceDesigner.SetBusState(controller, BusDeviceBusState.InstallationVerification);
                                UnconfigureDevice(viewModel);
                                // UnconfigureDevice removes from AllCommissionedDevices, the
                                // collection being enumerated; leaving the loop at once avoids the
                                // InvalidOperationException the next step would throw.
                                break;
                            }
                        }
                    }
                }

                // Selected devices are removed only now, after the controller search, from a fresh
                // snapshot.
                foreach (DeviceViewModel vm in AllCommissionedDevices.Where(x => x.IsSelected).ToList())
                {
                    AllCommissionedDevices.Remove(vm);
                }

                // Clears the select-all box; if it was checked, the setter also deselects every
                // remaining configured device. Both views are rebuilt because devices moved
                // between the full lists.
                CommissionedDevicesIsSelected = false;
                ApplyDevicesToConfigureFilters();
                ApplyConfiguredDevicesFilters();
            }
        }

        private void ResetUnconfiguredDeviceExecute()
        {
            if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Commissioning.AchtungResetConfState, true, Resources.Resources_Commissioning.warning, DialogButtons.OkCancel, DialogIcon.Error) == DialogButtonResult.Ok)
            {
                // Applies to every selected dropped device, not only the addressed ones that
                // enable the command; the devices stay in the dropped list, so only that view is
                // rebuilt.
                foreach (DeviceViewModel vm in AllDroppedDevices.Where(x => x.IsSelected))
                {
                    vm.ApplyStartStateForDevice();
                    vm.ApplyUnconfigure();
                }
                ApplyDevicesToConfigureFilters();
            }
        }

        /// <summary>
        /// Moves one device from the configured list to the dropped list; the shown views are not
        /// rebuilt here.
        /// </summary>
        private void UnconfigureDevice(DeviceViewModel device)
        {
            device.IsCommissioned = false;
            AllDroppedDevices.Add(device);
            AllCommissionedDevices.Remove(device);
        }

        private void ResetPhysicalDeviceExecute()
        {
            ResetPhysicalDevices();
        }
        /// <summary>
        /// Prepares an unload pass: when any configured device is selected, the controller device,
        /// if configured and not selected, is moved back to the dropped list first, then the
        /// selected configured devices are unloaded through the addressing modal. No confirmation
        /// is asked here.
        /// </summary>
        public void ResetPhysicalDevices()
        {
            if (AllCommissionedDevices.Where(x => x.IsSelected).ToList().Count > 0)
            {
                var controller = ControllerManager.GetControllerDevice();
                if (controller != null)
                {
                    foreach (DeviceViewModel viewModel in AllCommissionedDevices)
                    {
                        var device = viewModel.WelsariaDevice;

                        if (controller.Id == device.Id && !viewModel.IsSelected)
                        {
                            BusDeviceDesigner.SetBusState(controller, BusDeviceBusState.InstallationVerification);
                            UnconfigureDevice(viewModel);
                            break;
                        }
                    }
                }
            }
            // forUnload makes the pass take its devices from the shown configured list.
            CommissionSelectedDevicesInModal(false, false, true);
        }

        /// <summary>
        /// Switch all devices selection.
        /// </summary>
        /// <param name="selectOrUnselect">if set to <c>true</c> [select or unselect].</param>
        public void SwitchAllDevices(bool selectOrUnselect)
        {
            // Sets every device of the full list, hidden ones included; a null list does nothing.
            if (AllDroppedDevices != null)
            {
                foreach (DeviceViewModel device in AllDroppedDevices)
                {
                    device.IsSelected = selectOrUnselect;
                }
            }
        }

        /// <summary>
        /// Switch all devices selection.
        /// </summary>
        /// <param name="selectOrUnselect">if set to <c>true</c> [select or unselect].</param>
        public void SwitchAllCommissionedDevices(bool selectOrUnselect)
        {
            if (AllCommissionedDevices != null)
            {
                foreach (DeviceViewModel device in AllCommissionedDevices)
                {
                    device.IsSelected = selectOrUnselect;
                }
            }
        }

        /// <summary>
        /// Records the result of commissioning one device. An EnOcean device not yet Tested whose
        /// ExtensionDevice master is still in the dropped list counts as failed; every other device
        /// counts as commissioned. Success moves it to the configured list, rebuilds both views,
        /// raises the pass count and shows the green configured status. Failure goes to
        /// CommonFunctionsHelper.ApplyFailureOnDevice, with the SModeConfigurator when one was
        /// made.
        /// </summary>
        public void ApplyDeviceIsCommissioned(DeviceViewModel device)
        {
            var isCommissioned = true;
            SModeConfigurator conf = null;
            if (device.WelsariaDevice != null && device.WelsariaDevice.BusType == BusType.Enocean)
            {
                var sw = (ExtensionDevice)device.WelsariaDevice.PhysicalDevice;
                if (sw != null && device.WelsariaDevice.BusState != BusDeviceBusState.Tested)
                {
                    conf = new SModeConfigurator(device.WelsariaDevice);
                    foreach (var dVM in AllDroppedDevices)
                    {
                        if (sw.MasterId == dVM.WelsariaDevice.Id)
                        {
                            isCommissioned = false;
                            break;
                        }
                    }
                }
            }

            // Deselected in both cases, so a later pass does not pick it again.
            device.IsSelected = false;
            device.IsCommissioned = isCommissioned;

            if (isCommissioned)
            {
                if (conf != null)
                {
                    // Only an EnOcean device not yet Tested has a configurator.
                    conf.ApplySuccess();
                }

                AllDroppedDevices.Remove(device);
                AllCommissionedDevices.Add(device);
                ApplyDevicesToConfigureFilters();
                ApplyConfiguredDevicesFilters();
                this.NbOfConfiguredDevicesInSelectedList++;
                var color = (Color)ColorConverter.ConvertFromString(ZallanexGreen);
                device.ProgressColor = new SolidColorBrush(color);
                device.ConfigurationStatus = Resources.Resources_Commissioning.configured;
            }
            else
            {
                CommonFunctionsHelper.ApplyFailureOnDevice(device, conf);
            }

            // With no dropped devices left, the select-all box is cleared.
            if (AllDroppedDevices.Count == 0)
            {
                this.DroppedDevicesIsSelected = false;
            }
        }

        /// <summary>
        /// Moves an unloaded device back among the devices to configure, unconfigures it, rebuilds
        /// both views and shows the unloaded status in green; the configured select-all box is
        /// cleared once that list empties.
        /// </summary>
        public void ApplyDeviceIsDecommissioned(DeviceViewModel device)
        {
            device.IsCommissioned = false;
            device.ApplyUnconfigure();
            AllDroppedDevices.Add(device);
            AllCommissionedDevices.Remove(device);
            ApplyDevicesToConfigureFilters();
            ApplyConfiguredDevicesFilters();

            var color = (Color)ColorConverter.ConvertFromString(ZallanexGreen);
            device.ProgressColor = new SolidColorBrush(color);
            device.ConfigurationStatus = Resources.Resources_Commissioning.unloaded;

            if (AllCommissionedDevices.Count == 0)
            {
                this.CommissionedDevicesIsSelected = false;
            }
        }
        #region FILTERS

        /// <summary>
        /// Gets all the filters associated with the DevicesToConfigure catalog
        /// </summary>
        public IEnumerable<CatalogFilter<DeviceViewModel>> DevicesToConfigureAllFilters
        {
            get => this.devicesToConfigureAllFilters;

            protected set
            {
                this.devicesToConfigureAllFilters = value;
                this.OnPropertyChanged(nameof(DevicesToConfigureAllFilters));
            }
        }

        private IEnumerable<CatalogFilter<DeviceViewModel>> devicesToConfigureAllFilters;

        /// <summary>
        /// Gets the combo filters associated with the DevicesToConfigure catalog
        /// </summary>
        public List<CatalogComboFilter<DeviceViewModel>> DevicesToConfigureComboFilters
        {
            get => this.devicesToConfigureComboFilters;

            protected set
            {
                this.devicesToConfigureComboFilters = value;
                this.OnPropertyChanged(nameof(DevicesToConfigureComboFilters));
            }
        }

        private List<CatalogComboFilter<DeviceViewModel>> devicesToConfigureComboFilters;

        /// <summary>
        /// Gets the checkbox filters associated with the DevicesToConfigure catalog
        /// </summary>
        public List<CatalogCheckboxFilter<DeviceViewModel>> DevicesToConfigureCheckboxFilters { get; protected set; }

        /// <summary>
        /// Gets all the combo filters associated with the ConfiguredDevices catalog
        /// </summary>
        public IEnumerable<CatalogFilter<DeviceViewModel>> ConfiguredDevicesAllFilters { get; protected set; }

        /// <summary>
        /// Gets the combo filters associated with the ConfiguredDevices catalog
        /// </summary>
        public List<CatalogComboFilter<DeviceViewModel>> ConfiguredDevicesComboFilters { get; protected set; }

        /// <summary>
        /// Gets the checkbox filters associated with the ConfiguredDevices catalog
        /// </summary>
        public List<CatalogCheckboxFilter<DeviceViewModel>> ConfiguredDevicesCheckboxFilters { get; protected set; }

        /// <summary>
        /// Gets the command to reset all the filters for the DevicesToConfigure catalog
        /// </summary>
        public ICommand DevicesToConfigureResetFiltersCommand { get; private set; }

        /// <summary>
        /// Gets the command to reset all the filters for the ConfiguredDevices catalog
        /// </summary>
        public ICommand ConfiguredDevicesResetFiltersCommand { get; private set; }

        /// <summary>
        /// Gets the commande to reset a filter from the DevicesToConfigure filters
        /// </summary>
        public ICommand DevicesToConfigureResetFilterCommand { get; private set; }

        /// <summary>
        /// Gets the commande to reset a filter from the ConfiguredDevices filters
        /// </summary>
        public ICommand ConfiguredDevicesResetFilterCommand { get; private set; }

        /// <summary>
        /// Resets all filters with default settings
        /// </summary>
        private void DevicesToConfigureResetFilters()
        {
            // Resets every filter, then empties the activation list and rebuilds the view; with no
            // filter set, it still clears and re-applies.
            if (this.DevicesToConfigureAllFilters != null)
            {
                foreach (CatalogFilter<DeviceViewModel> filter in this.DevicesToConfigureAllFilters)
                {
                    filter.ResetFilter();
                }
            }

            this.DevicesToConfigureActivatedFilters.Clear();
            this.ApplyDevicesToConfigureFilters();
        }

        private void ConfiguredDevicesResetFilters()
        {
            if (this.ConfiguredDevicesAllFilters != null)
            {
                foreach (CatalogFilter<DeviceViewModel> filter in this.ConfiguredDevicesAllFilters)
                {
                    filter.ResetFilter();
                }
            }

            this.ConfiguredDevicesActivatedFilters.Clear();
            this.ApplyConfiguredDevicesFilters();
        }

        /// <summary>
        /// Resets the filter behind one activation entry and rebuilds the view.
        /// </summary>
        private void ResetDevicesToConfigureFilter(FilterActivated<DeviceViewModel> filter)
        {
            filter.Filter.ResetFilter();
            this.DevicesToConfigureActivatedFilters.Remove(filter);
            this.ApplyDevicesToConfigureFilters();
        }

        private void ResetConfiguredDevicesFilter(FilterActivated<DeviceViewModel> filter)
        {
            filter.Filter.ResetFilter();
            this.ConfiguredDevicesActivatedFilters.Remove(filter);
            this.ApplyConfiguredDevicesFilters();
        }

        /// <summary>
        /// Applies the active filters to the DevicesToConfigure catalog
        /// </summary>
        public void ApplyDevicesToConfigureFilters()
        {
            // Returns early when there is no installation; otherwise DevicesToConfigureAllFilters
            // is set too, since the constructor fills both.
            if (this.AllDroppedDevices == null)
                return;
            IEnumerable<DeviceViewModel> filteredDevices = this.AllDroppedDevices;
            // The activation list is emptied and handed to each filter along with the narrowing
            // sequence, so it holds only what this pass adds.
            this.DevicesToConfigureActivatedFilters.Clear();
            foreach (var filter in this.DevicesToConfigureAllFilters)
            {
                filteredDevices = filter.FilterCatalog(filteredDevices, this.DevicesToConfigureActivatedFilters);
            }

            // The search text is applied last, to what the filters left.
            filteredDevices = FilterWithSearchString(filteredDevices);

            // A new collection replaces the shown one and raises its change notification; the full
            // list is not changed here.
            this.DroppedDevices = new ObservableCollection<DeviceViewModel>(filteredDevices);
        }

        /// <summary>
        /// Applies the active filters to the ConfiguredDevices catalog
        /// </summary>
        public void ApplyConfiguredDevicesFilters()
        {
            // Same steps as the dropped list, over the full configured list and its own filters.
            if (this.AllCommissionedDevices == null)
                return;

            IEnumerable<DeviceViewModel> filteredDevices = this.AllCommissionedDevices;
            this.ConfiguredDevicesActivatedFilters.Clear();
            foreach (var filter in this.ConfiguredDevicesAllFilters)
            {
                filteredDevices = filter.FilterCatalog(filteredDevices, this.ConfiguredDevicesActivatedFilters);
            }

            filteredDevices = FilterWithSearchString(filteredDevices);

            this.CommissionedDevices = new ObservableCollection<DeviceViewModel>(filteredDevices);
        }

        /// <summary>
        /// Inits all devices catalogs filters 
        /// </summary>
        public void InitFilters()
        {
            // Gets fresh filter objects from CommissioningFilterHelper for both lists; the
            // constructor then hands each one the matching full list.
            this.DevicesToConfigureAllFilters = CommissioningFilterHelper.GetAllCommissioningDevicesToConfigureFilters();
            this.DevicesToConfigureComboFilters = CommissioningFilterHelper.GetCommissioningDevicesToConfigureComboFilters();
            this.DevicesToConfigureCheckboxFilters = CommissioningFilterHelper.GetCommissioningDevicesToConfigureCheckboxFilters();

            this.ConfiguredDevicesAllFilters = CommissioningFilterHelper.GetAllCommissioningConfiguredDevicesFilters();
            this.ConfiguredDevicesComboFilters = CommissioningFilterHelper.GetCommissioningConfiguredDevicesComboFilters();
            this.ConfiguredDevicesCheckboxFilters = CommissioningFilterHelper.GetCommissioningConfiguredDevicesCheckboxFilters();
        }
        #endregion FILTERS

        #region SEARCH
        private string searchString;
        /// <summary>
        /// Chooses which list a search change refilters: true for the configured list, false (the
        /// default) for the list still to configure.
        /// </summary>
        public bool rightColumn { get; set; } = false;
        public string SearchString
        {
            get => this.searchString;
            set
            {
                // Trimmed before the compare, so "  dim " and "dim" count as the same; a null
                // value throws on Trim. Only a real change refilters, and only the list that
                // rightColumn picks.
                string searchString = value.Trim();
                if (this.searchString != searchString)
                {
                    this.searchString = searchString;
                    this.OnPropertyChanged(nameof(SearchString));
                    if (rightColumn)
                        this.ApplyConfiguredDevicesFilters();
                    else
                        this.ApplyDevicesToConfigureFilters();
                }
            }
        }

        /// <summary>
        /// Keeps the devices whose reference model, label, dropped load name or address contains
        /// the search text; a blank search returns a copy of the source. Models, references, labels
        /// and load names are compared in lower case, the address case-sensitively. Example: the
        /// search "dim" keeps a device labelled "Dimmer 2", and "1.1" keeps one at address 1.1.4.
        /// </summary>
        private IEnumerable<DeviceViewModel> FilterWithSearchString(IEnumerable<DeviceViewModel> source)
        {
            List<DeviceViewModel> filteredDevices = source?.ToList() ?? new List<DeviceViewModel>();
            if (!string.IsNullOrWhiteSpace(this.SearchString))
            {
                // Walks the source backward, but removal goes by Id in the copy, so the walk order
                // does not change which devices remain or their order.
                foreach (var device in source.Reverse())
                {
                    bool referenceOrLabelContainsSearchString = false;
                    // A device model's references are checked first; without a model, a
                    // controller's Reference is checked instead.
                    if (device.DeviceModel != null)
                    {
                        foreach (var reference in device.DeviceModel.References)
                        {
                            if (reference.Model.ToLower().Contains(this.SearchString.ToLower()))
                            {
                                referenceOrLabelContainsSearchString = true;
                            }
                        }
                    }
                    else if (device.ControllerData != null)
                    {
                        referenceOrLabelContainsSearchString = device.Reference.ToLower().Contains(this.SearchString.ToLower());
                    }

                    bool filteredDeviceContainsSearchString = referenceOrLabelContainsSearchString ||
                                                              (device.Label != null && device.Label.ToLower().Contains(this.SearchString.ToLower())) ||
                                                              (device.DroppedLoadName != null && device.DroppedLoadName.ToLower().Contains(this.SearchString.ToLower())) ||
                                                              ((device.Address != null) && (device.Address.Contains(this.SearchString)));

                    if (!filteredDeviceContainsSearchString)
                    {
                        // If model doesn't contains the search string, remove it from the filteredDevices
                        var indexToRemove = filteredDevices.FindIndex(s => s.Id == device.Id);
                        if (indexToRemove != -1)
                        {
                            filteredDevices.RemoveAt(indexToRemove);
                        }
                    }
                }
            }

            return filteredDevices;
        }

        #endregion

        /// <summary>
        /// Keeps the latest value reported for each computation step; the indexer overwrites an
        /// earlier value, where Add would throw on a repeated step.
        /// </summary>
        private sealed class SyncProgress : IProgress<Tuple<ComputationStep, int>>
        {
            private readonly IDictionary<ComputationStep, int> steps = new Dictionary<ComputationStep, int>();

            public void Report(Tuple<ComputationStep, int> progress)
            {
                this.steps[progress.Item1] = progress.Item2;
            }
        }

        private void ShowETSExecute()
        {
            // Hides or shows ETS from the stored flag, then flips the flag.
            if (IsEtsDisplayed)
            {
                EtsManager.Instance.HideETS();
            }
            else
            {
                EtsManager.Instance.ShowETS();
            }

            IsEtsDisplayed = !IsEtsDisplayed;
        }
    }
}
