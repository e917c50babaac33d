/*
 * Runs a panel-configuration screen: it holds the installation's panels, the actuators on each
 * panel and a catalogue of loads not yet assigned, and turns user commands into domain changes
 * through the designer helpers. StartConf creates panels by hand, one per floor or one for the
 * building; the automatic modes move loads onto each panel and let a panel builder compose
 * actuators for them. After each composition, every panel is rebuilt from the core model and
 * unconnected loads go back to the catalogue. Nearly every command targets the selected panel, and
 * ApplyCurrentOrder re-sorts its actuators afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using NLog;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.Resources;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;
using JaldeMex.Omega.UI.Panels.ActuatorModal;
using JaldeMex.Omega.UI.Panels.Domains;
using JaldeMex.Omega.UI.Panels.Resources;

namespace JaldeMex.Omega.UI.Panels.Actuators
{
    /// <summary>
    /// Also implements IDataErrorInfo. The indexer validates the panel count for manual creation
    /// and records failures in a field-to-message map, and StartConf stays disabled while that map
    /// holds any entry.
    /// </summary>
    public class ActuatorsConfigurationViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        /// <summary>
        /// Domain model that loads and devices are read from. When it is null, the constructor
        /// applies no scenes and creates no loads catalogue.
        /// </summary>
        private readonly Installation installation;
        /// <summary>
        /// Building domain under which new panel domains are created and from which deleted ones
        /// are removed.
        /// </summary>
        private readonly Domain defaultBuilding;
        private bool isActuatorsLoading;

        private OmegaFloor selectedFloor;
        private LoadsCatalogViewModel loadsCatalog;
        private Panel selectedPanel;
        private Visibility catalogVisibility;
        private Visibility semiAutoZoneVisibility;
        private int nbOfPanelsToCreate;
        /// <summary>
        /// These four mode flags are private auto-properties, not plain fields. The public wrappers
        /// below write them through and apply the rules that link the modes.
        /// </summary>
        private bool letMeDoIt { get; set; }
        private bool takeFullControl { get; set; }
        private bool onePanelPerFloor { get; set; }
        private bool onePanelForBuilding { get; set; }
        private int loadsNb;
        /// <summary>
        /// Spare count that AddSemiAutomaticActuatorsForSelectedPanel writes into the builder
        /// preferences for every power device type.
        /// </summary>
        private readonly int preferencesSpares;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public ActuatorCatalogViewModel ActuatorCatalogVM { get; }
        /// <summary>
        /// Set true at the start of the constructor and back to false once UpdatePanels has rebuilt
        /// every panel.
        /// </summary>
        public bool IsActuatorsLoading
        {
            get
            {
                return isActuatorsLoading;
            }
            set
            {
                isActuatorsLoading = value;
                OnPropertyChanged("IsActuatorsLoading");
            }
        }
        public IList<OmegaFloor> Floors { get; }

        /// <summary>
        /// Changing the floor also retargets the loads catalogue, when one exists, so the catalogue
        /// follows the floor shown.
        /// </summary>
        public OmegaFloor SelectedFloor
        {
            get
            {
                return selectedFloor;
            }
            set
            {
                selectedFloor = value;
                if (loadsCatalog != null)
                {
                    // During construction this assignment runs before the catalogue exists. That
                    // is why the constructor passes the floor to the LoadsCatalogViewModel
                    // constructor directly.
                    loadsCatalog.SelectedFloor = SelectedFloor;
                }

                OnPropertyChanged("SelectedFloor");
            }
        }

        public LoadsCatalogViewModel LoadsCatalog
        {
            get
            {
                return loadsCatalog;
            }
            set
            {
                loadsCatalog = value;
                OnPropertyChanged("LoadsCatalog");
            }
        }
        public ObservableCollection<Panel> Panels { get; }

        public Panel SelectedPanel
        {
            get
            {
                return selectedPanel;
            }
            set
            {
                selectedPanel = value;
                OnPropertyChanged("SelectedPanel");
            }
        }
        public Visibility CatalogVisibility
        {
            get { return catalogVisibility; }
            set
            {
                catalogVisibility = value;
                OnPropertyChanged("CatalogVisibility");
            }
        }
        public Visibility SemiAutoZoneVisibility
        {
            get
            {
                return semiAutoZoneVisibility;
            }
            set
            {
                semiAutoZoneVisibility = value;
                OnPropertyChanged("SemiAutoZoneVisibility");
            }
        }
        /// <summary>
        /// Choosing the automatic mode turns on one panel per floor as its default layout. Setting
        /// it to false leaves both layout flags as they were.
        /// </summary>
        public bool LetMeDoIt
        {
            get { return letMeDoIt; }
            set
            {
                letMeDoIt = value;
                if (value)
                {
                    // Writes go through the guarded OnePanelPerFloor setter. That setter accepts
                    // them only because letMeDoIt was assigned on the line above.
                    OnePanelPerFloor = true;
                }

                OnPropertyChanged("LetMeDoIt");
            }
        }
        public bool TakeFullControl
        {
            get { return takeFullControl; }
            set
            {
                // The two layout flags are cleared through their setters, which ignore writes
                // unless letMeDoIt is true. So they are cleared only while the automatic mode is
                // still set.
                if (value)
                {
                    OnePanelPerFloor = false;
                    OnePanelForBuilding = false;
                }

                takeFullControl = value;
                OnPropertyChanged("TakeFullControl");
            }
        }
        /// <summary>
        /// Writes are accepted only in the automatic mode; otherwise the value stays unchanged and
        /// no change notification is raised. OnePanelForBuilding follows the same rule.
        /// </summary>
        public bool OnePanelPerFloor
        {
            get { return onePanelPerFloor; }
            set
            {
                if (letMeDoIt)
                {
                    onePanelPerFloor = value;
                    OnPropertyChanged("OnePanelPerFloor");
                }
            }
        }
        public bool OnePanelForBuilding
        {
            get
            {
                return onePanelForBuilding;
            }
            set
            {
                if (letMeDoIt)
                {
                    onePanelForBuilding = value;
                    OnPropertyChanged("OnePanelForBuilding");
                }
            }
        }
        /// <summary>
        /// Number of panels ManualPanelAddition creates. The indexer reports an error when this is
        /// outside 1 to 20 while manual mode is chosen.
        /// </summary>
        public int NbOfPanelsToCreate
        {
            get { return nbOfPanelsToCreate; }
            set
            {
                nbOfPanelsToCreate = value;
                OnPropertyChanged("NbOfPanelsToCreate");
            }
        }
        /// <summary>
        /// Count of power devices that have no panel. LoadsCollectionChanged recomputes it each
        /// time the catalogue's product list changes.
        /// </summary>
        public int LoadsNb
        {
            get => loadsNb;
            set
            {
                loadsNb = value;
                OnPropertyChanged("LoadsNb");
            }
        }
        /// <summary>
        /// Caption for the loads list: the single active filter's label, a "filtered" text, or the
        /// plain loads text, as chosen by GetFilterType.
        /// </summary>
        public string FilterType
        {
            get { return filterType; }
            set
            {
                filterType = value;
                OnPropertyChanged("FilterType");
            }
        }
        /// <summary>
        /// True while the header should offer collapse rather than expand.
        /// ActuatorsExpandStateUpdate and ActuatorsExpandInitState keep it in step with the
        /// actuators' ShowDetails flags.
        /// </summary>
        public bool ActuatorsExpanded
        {
            get
            {
                return actuatorsExpanded;
            }
            set
            {
                actuatorsExpanded = value;
                OnPropertyChanged("ActuatorsExpanded");
            }
        }

        public ICommand AddPanel
        {
            // Every command is created on first access and then reused. Adding is enabled while
            // fewer than 20 panels exist.
            get { return addPanel ?? (addPanel = new DelegateCommand(AddPanelExecute, AddPanelCanExecute)); }
        }

        public ICommand DeletePanel
        {
            get
            {
                return deletePanel
                    ?? (deletePanel = new DelegateCommand(DeletePanelExecute, deletePanelCanExecute));
            }
        }
        public ICommand ResetPanel
        {
            get
            {
                // The reset and semi-automatic commands use HasSelectedPanel as their enable test,
                // so they are disabled when no panel is selected.
                return resetPanel
                    ?? (resetPanel = new DelegateCommand(ResetPanelExecute, HasSelectedPanel));
            }
        }
        public ICommand ResetAllPanels
        {
            get
            {
                return resetAllPanels
                    ?? (resetAllPanels = new DelegateCommand(ResetAllPanelsExecute, HasSelectedPanel));
            }
        }
        public ICommand SemiAutomaticAddActuators
        {
            get
            {
                return semiAutomaticAddActuators
                    ?? (semiAutomaticAddActuators =
                        new DelegateCommand(SemiAutomaticAddActuatorsExecute, HasSelectedPanel));
            }
        }
        public ICommand AddActuator
        {
            get
            {
                return addActuator
                    ?? (addActuator = new DelegateCommand(AddActuatorExecute, HasSelectedPanel));
            }
        }
        public ICommand SemiAutomaticChangeVisibility
        {
            get
            {
                return semiAutomaticChangeVisibility
                    ?? (semiAutomaticChangeVisibility =
                        new DelegateCommand(SemiAutomaticChangeVisibilityExecute));
            }
        }
        public ICommand DeleteActuator
        {
            get
            {
                return deleteActuator ?? (deleteActuator =
                    new DelegateCommand<ActuatorViewModel>(DeleteActuatorExecute, DeleteActuatorCanExecute));
            }
        }
        public ICommand DeleteLoadOnChannel
        {
            get
            {
                return deleteLoadOnChannel ??
                       (deleteLoadOnChannel =
                           new DelegateCommand<ChannelContainer>(DeleteLoadOnChannelExecute));
            }
        }

        public ICommand StartConf
        {
            get
            {
                return startConf ?? (startConf = new DelegateCommand(StartConfExecute, StartConfCanExecute));
            }
        }

        /// <summary>
        /// Enabled only while the indexer has recorded no validation message, for example while
        /// NbOfPanelsToCreate is in range.
        /// </summary>
        private bool StartConfCanExecute()
        {
            return !messages.Any();
        }

        /// <summary>
        /// The commands acting on the selected panel are enabled only while there is one.
        /// </summary>
        private bool HasSelectedPanel()
        {
            return SelectedPanel != null;
        }

        public ICommand ActuatorsExpandCommand
        {
            get
            {
                // The parameter is a nullable bool; null is treated like false, so an
                // indeterminate toggle collapses every actuator.
                return actuatorsExpandCommand ?? (actuatorsExpandCommand =
                           new DelegateCommand<bool?>(state => ActuatorsExpandExecute(state == true), state => HasSelectedPanel()));
            }
        }
        public ICommand ActuatorsNameSortCommand
        {
            get
            {
                // The bool parameter picks ascending (true) or descending (false) order.
                return actuatorsNameSortCommand ?? (actuatorsNameSortCommand =
                           new DelegateCommand<bool>(ActuatorsNameSortedExecute));
            }
        }
        public ICommand ActuatorsTypeSortCommand
        {
            get
            {
                return actuatorsTypeSortCommand ?? (actuatorsTypeSortCommand =
                           new DelegateCommand<bool>(ActuatorsTypeSortedExecute));
            }
        }

        public ICommand EditScene { get; }

        public ICommand DeleteScene { get; }

        private ICommand addPanel;
        private ICommand deletePanel;
        private ICommand resetPanel;
        private ICommand resetAllPanels;
        private ICommand semiAutomaticAddActuators;
        private ICommand addActuator;
        private ICommand semiAutomaticChangeVisibility;
        private ICommand deleteActuator;
        private ICommand deleteLoadOnChannel;
        private ICommand startConf;
        private bool actuatorsExpanded;
        private ICommand actuatorsExpandCommand;
        private ICommand actuatorsNameSortCommand;
        private ICommand actuatorsTypeSortCommand;
        /// <summary>
        /// Defaults give an ascending sort by actuator name until a sort command changes them;
        /// ApplyCurrentOrder reuses these two values.
        /// </summary>
        private bool actuatorSortAlpha = true;
        private string actuatorSortType = "ActuatorName";
        private string filterType;
        private readonly ActuatorsUrlConfig urlConfig;
        /// <summary>
        /// Maps a validated property name to its error text. Any entry disables StartConf and makes
        /// IsValid return false.
        /// </summary>
        private readonly Dictionary<string, string> messages;

        /// <summary>
        /// Order matters here. The floor and panels are set before the catalogue is built from the
        /// floor, and UpdatePanels runs last so the panels are rebuilt after the handlers are
        /// attached. A null panel collection is replaced by an empty one.
        /// </summary>
        public ActuatorsConfigurationViewModel(Installation installation, Domain defaultBuilding,
            IList<OmegaFloor> floors, ObservableCollection<Panel> installationPanels, int preferenceSpares)
        {
            urlConfig = new ActuatorsUrlConfig();
            messages = new Dictionary<string, string>();
            this.defaultBuilding = defaultBuilding;
            this.installation = installation;
            IsActuatorsLoading = true;
            Floors = floors;
            // The first floor is the default, or null when the list is empty. That null is then
            // passed on to the loads catalogue.
            SelectedFloor = Floors.Count > 0 ? Floors.First() : null;
            ActuatorCatalogVM = new ActuatorCatalogViewModel(installation);
            Panels = installationPanels ?? new ObservableCollection<Panel>();
            if (Panels.Any())
            {
                SelectedPanel = Panels.First();
            }

            foreach (var panel in Panels)
            {
                // The weak subscription does not keep this view model alive through the panel's
                // collection. Each actuator addition or removal re-publishes the device-count
                // message.
                WeakEventManager<ObservableCollection<ActuatorViewModel>,
                        System.Collections.Specialized.NotifyCollectionChangedEventArgs>
                    .AddHandler(panel.Actuators, "CollectionChanged", Actuators_CollectionChanged);
            }
            
            preferencesSpares = preferenceSpares;
            // Any panel addition or removal re-evaluates catalogue visibility and re-publishes the
            // device-count message.
            WeakEventManager<ObservableCollection<Panel>,
                    System.Collections.Specialized.NotifyCollectionChangedEventArgs>
                .AddHandler(Panels, "CollectionChanged", Panels_CollectionChanged);
            if (installation != null)
            {
                SceneDesigner.ApplyScenes(installation);
                // The product-list handler keeps LoadsNb and FilterType current, and it exists
                // only when an installation was supplied.
                LoadsCatalog = new LoadsCatalogViewModel(installation, SelectedFloor);
                WeakEventManager<ObservableCollection<CatalogProductViewModel>,
                        System.Collections.Specialized.NotifyCollectionChangedEventArgs>
                    .AddHandler(LoadsCatalog.Products, "CollectionChanged", LoadsCollectionChanged);
            }
            // The semi-automatic zone starts hidden, and the catalogue is visible only if panels
            // already exist.
            SemiAutoZoneVisibility = Visibility.Collapsed;
            ChooseCatalogVisibility();
            LetMeDoIt = true;
            NbOfPanelsToCreate = 1;
            UpdatePanels();
        }


        /// <summary>
        /// Republishes the count message so that other screens listening to the aggregator can
        /// refresh their device totals.
        /// </summary>
        private void Actuators_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EventAggregator.Instance.Publish(new UpdateBomDevicesCountEventMessage());
        }

        /// <summary>
        /// Detaches every load still waiting in the panel's drop list, clears the list and rebuilds
        /// the catalogue so those loads show again. The flag is passed in and returned so a loop
        /// over several panels shows the failure dialog at most once: the first panel with
        /// leftovers shows it and later ones only clean up.
        /// </summary>
        private bool ManageUnconnectedLoadsInSemiAutomaticDropZone(Panel panel,
            bool isUserAlreadyWarned = false)
        {
            var userAlreadyWarned = isUserAlreadyWarned;
            if (panel.LoadsToConnect.Count > 0)
            {
                if (!userAlreadyWarned)
                {
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                        Resources_Panel.txtSemiAutomaticFailure, true, Resources_Panel.titleSemiAutomaticFailure,
                        DialogButtons.OK, DialogIcon.Info, "", "");
                    userAlreadyWarned = true;
                }

                foreach (var pLoad in panel.LoadsToConnect)
                {
                    PowerDesigner.SetPanel(pLoad.Load, null);
                }

                panel.LoadsToConnect.Clear();
                LoadsCatalog.InitializeProducts();
            }

            return userAlreadyWarned;
        }

        /// <summary>
        /// Rebuilds each panel's actuator list from the core model and detaches every pending load,
        /// then refreshes the catalogue, the expand state and the sort order. The wait cursor is
        /// shown throughout.
        /// </summary>
        public void UpdatePanels()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (var p in Panels)
            {
                p.Actuators.Clear();
                // Called with false, unlike the semi-automatic paths, which pass true after a
                // composition.
                p.UpdatePanelFromCore(false);
                foreach (var power in p.LoadsToConnect)
                {
                    PowerDesigner.SetPanel(power.Load, null);
                }

                p.LoadsToConnect.Clear();
            }

            // The null-conditional operator covers construction without an installation, where no
            // catalogue exists.
            LoadsCatalog?.InitializeProducts();
            IsActuatorsLoading = false;
            Mouse.OverrideCursor = null;
            ActuatorsExpandInitState();

            ApplyCurrentOrder();
        }

        /// <summary>
        /// Single-panel form of the load cleanup in UpdatePanels. The catalogue must exist, because
        /// InitializeProducts is called without a null check.
        /// </summary>
        public void UpdatePanelLoads(Panel panel)
        {
            foreach (var power in panel.LoadsToConnect)
            {
                PowerDesigner.SetPanel(power.Load, null);
            }

            panel.LoadsToConnect.Clear();
            LoadsCatalog.InitializeProducts();
        }

        private void LoadsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Counts the power devices whose panel is unset. Each device returned for PowerDevice
            // is cast directly, so it must be a PowerDevice.
            LoadsNb = installation.GetDevices(DeviceType.PowerDevice).Count(d =>
            {
                return ((PowerDevice)d).Panel == null;
            });

            GetFilterType();
        }

        /// <summary>
        /// Exactly one of the three branches applies, because the filter count is 1, more than 1,
        /// or 0.
        /// </summary>
        private void GetFilterType()
        {
            if (LoadsCatalog.ActivatedFilters.Count == 1)
            {
                FilterType = LoadsCatalog.ActivatedFilters.First().Label;
            }
            else if (LoadsCatalog.ActivatedFilters.Count > 1)
            {
                FilterType = Resources_Panel.txtFiltered;
            }
            else if (!LoadsCatalog.ActivatedFilters.Any())
            {
                FilterType = Resources_Panel.txtLoads;
            }
        }

        /// <summary>
        /// Numbers the new panel one past the highest existing number when panels exist and one is
        /// selected, otherwise 1. For example, with panels 1, 3 and 4 and a selection, the new
        /// panel gets 5. With no panels it gets 1.
        /// </summary>
        private void AddPanelExecute()
        {
            Panel panel;
            int maximumValue;
            if (Panels != null && Panels.Any())
            {
                maximumValue = Panels.Max(p => p.Number);
            }
            else
            {
                maximumValue = 0;
            }
#pragma warning disable SA1009
#pragma warning restore SA1003
#pragma warning restore SA1111
            if (Panels != null && Panels.Any() && SelectedPanel != null)
            {
                panel = new Panel(selectedFloor, maximumValue + 1);
            }
            else
            {
                panel = new Panel(selectedFloor, 1);
            }

            // Every panel has a matching domain created under the default building. It becomes
            // selected, so later steps such as OnePanelPerFloorConfig act on it.
            panel.DomainPanel = defaultBuilding.CreatePanel(panel.PanelName);
            Panels.Add(panel);
            SelectedPanel = panel;
        }

        /// <summary>
        /// The limit is checked only by the command. ManualPanelAddition and the automatic modes
        /// call AddPanelExecute directly.
        /// </summary>
        private bool AddPanelCanExecute()
        {
            return Panels.Count < 20;
        }

        private bool deletePanelCanExecute()
        {
            return Panels.Any() && selectedPanel != null;
        }

        /// <summary>
        /// After confirmation, this runs in order: keep the couplers, delete the panel's devices
        /// and domain, return waiting and channel-connected loads to the catalogue, then select
        /// another panel before removing this one.
        /// </summary>
        private void DeletePanelExecute()
        {
            if (Panels.Any() &&
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                    Resources_Panel.txtDeletePanel, true, Resources_Panel.titleDeletePanel, DialogButtons.YesNo,
                    DialogIcon.Info, "", "") == DialogButtonResult.Yes)
            {
                // Power-supply bus devices and light-bus line or IP couplers are moved to the
                // installation's first building, so they survive the panel's domain deletion. The
                // lists are copied first because moving changes the panel's device lists.
                foreach (var branch in SelectedPanel.DomainPanel.GetBusDevices(BusType.PowerSupply).ToList()
                    .Concat(SelectedPanel.DomainPanel.GetBusDevices(BusType.Light).ToList()
                        .Where(d => d.IsLineCoupler() || d.IsIpCoupler())))
                {
                    installation.GetBuildings().First().MoveDevice(branch);
                }

                // This delete runs before the loops below, which work on the view-model lists of
                // loads and channels.
                DeletePanelDevices(SelectedPanel.DomainPanel);
                foreach (var load in selectedPanel.LoadsToConnect)
                {
                    if (load != null && load.LoadModel != null)
                    {
                        AddDevicetoCatalog(load);
                    }
                }

                foreach (var actuatorVm in selectedPanel.Actuators)
                {
                    foreach (var channel in actuatorVm.ChannelList)
                    {
                        if (channel != null && channel.LoadAdded != null)
                        {
                            AddDevicetoCatalog(channel.LoadAdded);
                            RemoveDeviceFromChannel(channel);
                        }
                    }
                }

                // Another panel is selected before removal, so SelectedPanel never points at a
                // panel that has left Panels. The result is null when this was the only panel.
                var panelToRemove = SelectedPanel;
                if (Panels.Any())
                {
                    SelectedPanel = Panels.FirstOrDefault(pan => pan != panelToRemove);
                }

                Panels.Remove(panelToRemove);
            }
        }

        /// <summary>
        /// Same coupler rescue and device deletion as DeletePanelExecute, applied to every panel.
        /// Afterwards the floor goes back to the first one and the panel list is emptied, which
        /// triggers Panels_CollectionChanged.
        /// </summary>
        private void ResetAllPanelsExecute()
        {
            if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                    Resources_Panel.txtResetAllPanels, true, Resources_Panel.titleResetAllPanels, DialogButtons.YesNo,
                    DialogIcon.Info, "", "") == DialogButtonResult.Yes)
            {
                foreach (var panel in Panels)
                {
                    foreach (var branch in panel.DomainPanel.GetBusDevices(BusType.PowerSupply).ToList()
                        .Concat(panel.DomainPanel.GetBusDevices(BusType.Light).ToList()
                            .Where(d => d.IsLineCoupler() || d.IsIpCoupler())))
                    {
                        installation.GetBuildings().First().MoveDevice(branch);
                    }

                    DeletePanelDevices(panel.DomainPanel);
                }

                SelectedFloor = Floors.FirstOrDefault();
                Panels.Clear();
            }
        }

        /// <summary>
        /// The panel goes with its devices, like DeletePanelExecute's, and its loads come back to
        /// the catalogue.
        /// </summary>
        private void ResetPanelExecute()
        {
            var panelToRemove = SelectedPanel;
            DeletePanelDevices(panelToRemove.DomainPanel);
            // Chosen before removal so the selection never refers to a removed panel; null when it
            // was the only one.
            SelectedPanel = Panels.FirstOrDefault(pan => pan != panelToRemove);
            Panels.Remove(panelToRemove);
            LoadsCatalog.InitializeProducts();
        }

        /// <summary>
        /// Deletes the Optimus-bus and non-coupler light-bus devices that have at least one
        /// extension, then removes the domain itself from the default building. Both device lists
        /// are copied before deleting so the loop does not enumerate a list that is changing.
        /// </summary>
        private void DeletePanelDevices(Domain parent)
        {
            foreach (var device in parent.GetBusDevices(BusType.Optimus).ToList()
                .Concat(parent.GetBusDevices(BusType.Light).ToList()
                        .Where(d => !d.IsLineCoupler() && !d.IsIpCoupler()))
                    .Where(device => device.GetExtensions().Count > 0))
            {
#pragma warning disable SA1118
                parent.DeleteDevice(device, true);
#pragma warning restore SA1118
            }

            defaultBuilding.DeleteChild(parent);
        }

        /// <summary>
        /// Opens the actuator picker sized to the main window. Extension actuators need a master on
        /// the selected panel and go through a second picker; other actuators are created directly.
        /// The order is re-applied whatever the outcome.
        /// </summary>
        private void AddActuatorExecute()
        {
            // The picker is half the window wide and seven eighths as tall. For example, a 1600 by
            // 900 window gives 800 by 787.5.
            double appWindowWidth = Application.Current.MainWindow.ActualWidth
                                   - (Application.Current.MainWindow.ActualWidth / 2);
            double appWindowHeight = Application.Current.MainWindow.ActualHeight
                - (Application.Current.MainWindow.ActualHeight / 8);
            ModalDialogWindowActuator dialogWindow = new ModalDialogWindowActuator(Application.Current.MainWindow,
                ActuatorCatalogVM, appWindowWidth, appWindowHeight);
#pragma warning disable SA1009
            // The code takes a return of false together with a chosen actuator as the signal to
            // add it.
            if (!dialogWindow.ShowModalDialog() && dialogWindow.SelectedActuator != null)
#pragma warning restore SA1009
            {
                if (dialogWindow.SelectedActuator.DeviceModel.BusType == BusType.Extension)
                {
                    string[] masterProductIds = null;
                    if (dialogWindow.SelectedActuator.DeviceModel != null
                        && !string.IsNullOrEmpty(dialogWindow.SelectedActuator.DeviceModel.ProductId))
                    {
                        // An extension switch may attach to a switch or dim master, and an
                        // extension dim only to a dim master. For any other product id the list
                        // stays null.
                        if (dialogWindow.SelectedActuator.DeviceModel.ProductId
                            .Equals("optimus.extension.switch"))
                        {
                            masterProductIds = new string[2];
                            masterProductIds[0] = "optimus.master.switch";
                            masterProductIds[1] = "optimus.master.dim";
                        }
                        else if (dialogWindow.SelectedActuator.DeviceModel.ProductId
                            .Equals("optimus.extension.dim"))
                        {
                            masterProductIds = new string[1];
                            masterProductIds[0] = "optimus.master.dim";
                        }
                    }
                    dialogWindow.close();

                    // Candidate masters are taken from the selected panel's actuators and filtered
                    // by the allowed master ids.
                    var masterActuators = new MasterActuatorsViewModel(
                        selectedPanel.Actuators, masterProductIds);
                    if (masterActuators.MasterActuators.Count > 0)
                    {
                        ModalDialogWindowSelectActuator activateMasterDialogWindow =
                            new ModalDialogWindowSelectActuator(Application.Current.MainWindow,
                            masterActuators, appWindowWidth, appWindowHeight);
#pragma warning disable SA1009
                        if (!activateMasterDialogWindow.ShowModalDialog() && activateMasterDialogWindow.SelectedActuator != null)
#pragma warning restore SA1009
                        {
                            ActuatorViewModel masterActuator =
                                (ActuatorViewModel)activateMasterDialogWindow.SelectedActuator;
                            ActuatorViewModel act =
                                new ActuatorViewModel(SelectedPanel.DomainPanel,
                                dialogWindow.SelectedActuator.DeviceModel, SelectedPanel, masterActuator, urlConfig);
                            // The actuator is added only if its device was created. Refreshing the
                            // master then rebuilds the master's channels to include the new
                            // extension's channels, and the extension's name is repaired.
                            if (act.Actuator != null)
                            {
                                selectedPanel.Actuators.Add(act);
                                masterActuator.RefreshChannelList();
                                masterActuator.InitializeChannels();
                                act.RepairExtensionActuatorName();
                            }
                        }
                    }
                    else
                    {
                        ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                            Resources_Panel.txtInsertMasterFirst, true, Resources_Panel.txtWarning, DialogButtons.OK,
                            DialogIcon.Info, "", "");
                    }
                }
                else
                {
                    // Non-extension actuators need no master, so null is passed in the master
                    // slot.
                    ActuatorViewModel act = new ActuatorViewModel(
                        SelectedPanel.DomainPanel, dialogWindow.SelectedActuator.DeviceModel, SelectedPanel,
                        null, urlConfig);
                    if (act.Actuator != null)
                    {
                        selectedPanel.Actuators.Add(act);
                    }
                    dialogWindow.close();
                }
            }
            ApplyCurrentOrder();
        }

        /// <summary>
        /// Toggles the semi-automatic drop zone: any state other than collapsed becomes collapsed,
        /// and collapsed becomes visible.
        /// </summary>
        private void SemiAutomaticChangeVisibilityExecute()
        {
            if (SemiAutoZoneVisibility != Visibility.Collapsed)
            {
                SemiAutoZoneVisibility = Visibility.Collapsed;
            }
            else
            {
                SemiAutoZoneVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs the builder's composition on the calling thread, with no way to cancel, and then
        /// computes a name for each device the builder created.
        /// </summary>
        private static void SemiAutomaticTaskProcess(PanelBuilder builder, List<PowerDevice> loadsToConnect
            , PanelCompositionProgress progress)
        {
            builder.Compose(loadsToConnect, System.Threading.CancellationToken.None, progress);
            foreach (var device in builder.CreatedDevices)
            {
                ActuatorViewModel.ComputeActuatorName(device);
            }
        }

        /// <summary>
        /// Prepares builder preferences and passes the selected panel's pending loads to the
        /// builder. The loads stay in LoadsToConnect; callers clear them and rebuild the panels
        /// afterwards.
        /// </summary>
        private void AddSemiAutomaticActuatorsForSelectedPanel()
        {
            var preferences = new PanelBuilderPreferences();
            // One manufacturer is preferred only when the catalogue is localized for Switzerland.
            if (CountryCatalog.Instance.CatalogLocalization ==
                AppSettings.CountryCode.Switzerland)
            {
                preferences.Manufacturers.Add("Feller");
            }

            // Every power device type gets the same spare count, keyed by the enum member's name.
            // For example, with preferencesSpares 2, each type gets 2 spares.
            foreach (PowerDeviceType productType in Enum.GetValues(typeof(PowerDeviceType)))
            {
                string name = Enum.GetName(typeof(PowerDeviceType), productType);
                preferences.Spares[name] = preferencesSpares;
            }

            var builder = new PanelBuilder(SelectedPanel.DomainPanel, preferences);
            // The builder's existing exclusions are kept, or an empty list is used when there are
            // none, and the four product ids below are added to that list.
            var products = builder.ExcludedCatalogProducts;
            List<string> excludedProducts = null;
            if (products != null)
            {
                excludedProducts = products.ToList();
            }
            else
            {
                excludedProducts = new List<string>();
            }
            excludedProducts.Add("MTN6725-0004");
            excludedProducts.Add("MEG6725-0004");
            excludedProducts.Add("MTN6725-0003");
            excludedProducts.Add("MEG6725-0003");
            builder.ExcludedCatalogProducts = excludedProducts;
            PanelCompositionProgress progress = new PanelCompositionProgress();
            List<PowerDevice> loadsToConnect = SelectedPanel.LoadsToConnect.Select(l => l.Load).ToList();
            SemiAutomaticTaskProcess(builder, loadsToConnect, progress);
        }

        /// <summary>
        /// Composes actuators for the selected panel, then rebuilds every panel from the core
        /// model. Loads that are still unconnected are returned to the catalogue, with a single
        /// warning for all panels.
        /// </summary>
        private void SemiAutomaticAddActuatorsExecute()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            AddSemiAutomaticActuatorsForSelectedPanel();
            SelectedPanel.LoadsToConnect.Clear();
            bool isUserAlreadyWarned = false;
            foreach (var p in Panels)
            {
                p.Actuators.Clear();
                p.LoadsToConnect.Clear();
                p.UpdatePanelFromCore(true);
                isUserAlreadyWarned = ManageUnconnectedLoadsInSemiAutomaticDropZone(p, isUserAlreadyWarned);
            }

            ApplyCurrentOrder();
            SemiAutoZoneVisibility = Visibility.Collapsed;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Checks an extension's position first. Deleting a master also removes its extensions'
        /// view models, and loads are returned to the catalogue. When an extension is deleted, its
        /// master's channels are rebuilt and any load whose channel disappeared is returned as
        /// well.
        /// </summary>
        private void DeleteActuatorExecute(ActuatorViewModel actuator)
        {
            if (actuator == null || SelectedPanel == null || SelectedPanel.DomainPanel == null)
            {
                return;
            }
            bool canDelete = true;
            ActuatorViewModel master = null;
            if (actuator.Actuator.BusType == BusType.Extension)
            {
                ExtensionDevice ext = (ExtensionDevice)actuator.Actuator.PhysicalDevice;
                foreach (var act in SelectedPanel.Actuators)
                {
                    if (act.Actuator != null && act.Actuator.PhysicalDevice.DeviceId == ext.MasterId)
                    {
                        master = act;
                        // Only the last extension may be deleted: its position must equal its
                        // master's extension count. For example, with three extensions only
                        // position 3 is allowed. If no master is found in the panel, deletion is
                        // allowed.
                        if (ext.Position == master.Actuator.GetExtensions().Count)
                        {
                            break;
                        }
                        else
                        {
                            canDelete = false;
                            ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                                Resources_Panel.txtDeleteOnlyLastExtension, true,
                                Resources_Panel.txtWarning, DialogButtons.OK, DialogIcon.Info, "", "");
                            break;
                        }
                    }
                }
            }
            if (canDelete)
            {
                if (ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                    Resources_Panel.txtDeleteActuator, true, Resources_Panel.titleDeleteActuator, DialogButtons.YesNo,
                    DialogIcon.Info, "", "") == DialogButtonResult.Yes)
                {
                    if (actuator.Actuator.BusType == BusType.Optimus
                        && actuator.Actuator.GetExtensions().Count > 0)
                    {
                        // The index advances only when no item was removed, so the element that
                        // slides into slot i after RemoveAt is not skipped.
                        for (int i = 0; i < SelectedPanel.Actuators.Count;)
                        {
                            ActuatorViewModel actBuffer = SelectedPanel.Actuators.ElementAt(i);
                            if (actBuffer.Actuator != null && actBuffer.Actuator.BusType == BusType.Extension)
                            {
                                ExtensionDevice ext = (ExtensionDevice)actBuffer.Actuator.PhysicalDevice;
                                if (actuator.Actuator.PhysicalDevice.DeviceId == ext.MasterId)
                                {
                                    SelectedPanel.Actuators.RemoveAt(i);
                                    continue;
                                }
                            }
                            i++;
                        }
                    }

                    // Each channel's load goes back to the catalogue before the device is deleted,
                    // which detaches the load and removes its connector.
                    foreach (var channel in actuator.ChannelList)
                    {
                        if (channel != null && channel.LoadAdded != null)
                        {
                            AddDevicetoCatalog(channel.LoadAdded);
                            RemoveDeviceFromChannel(channel);
                        }
                    }

                    // The master's connected channels are recorded before the extension is
                    // deleted. After the master is refreshed, any recorded channel whose function
                    // id no longer exists has its load returned to the catalogue.
                    List<ChannelContainer> channelsBackup = null;
                    if (master != null)
                    {
                        channelsBackup = new List<ChannelContainer>();
                        foreach (var channel in master.ChannelList)
                        {
                            if (channel != null && channel.LoadAdded != null)
                            {
                                channelsBackup.Add(channel);
                            }
                        }
                    }

                    // Domain deletion comes first, then the view model is removed, so the
                    // refreshed master channel list reflects the device model without the
                    // extension.
                    SelectedPanel.DomainPanel.DeleteDevice(actuator.Actuator, true);
                    SelectedPanel.Actuators.Remove(actuator);
                    if (master != null)
                    {
                        master.RefreshChannelList();
                        master.InitializeChannels();

                        foreach (var channel in channelsBackup)
                        {
                            if (channel != null && channel.Function != null)
                            {
                                bool isFound = false;
                                foreach (var channelMaster in master.ChannelList)
                                {
                                    if (channelMaster != null && channelMaster.Function != null
                                        && channel.Function.Id == channelMaster.Function.Id)
                                    {
                                        isFound = true;
#pragma warning disable SA1118
                                        break;
#pragma warning restore SA1118
                                    }
                                }

                                if (!isFound)
                                {
                                    AddDevicetoCatalog(channel.LoadAdded);
                                }
                            }
#pragma warning restore SA1118
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disabled for null, for a panel without a domain, or for an actuator that does not belong
        /// to the selected panel.
        /// </summary>
        private bool DeleteActuatorCanExecute(ActuatorViewModel actuator)
        {
            if (actuator != null && SelectedPanel?.DomainPanel != null && SelectedPanel.Actuators != null)
            {
                return SelectedPanel.Actuators.Contains(actuator);
            }

            return false;
        }

        /// <summary>
        /// Returns a channel's load to the catalogue and removes its connector. A channel with no
        /// load is ignored.
        /// </summary>
        private void DeleteLoadOnChannelExecute(ChannelContainer channel)
        {
            if (channel?.LoadAdded != null)
            {
                AddDevicetoCatalog(channel.LoadAdded);
                RemoveDeviceFromChannel(channel);
            }
        }

        /// <summary>
        /// In the automatic mode with neither layout flag set, only the drop zone is shown. The
        /// catalogue is made visible and the order re-applied in every case.
        /// </summary>
        private void StartConfExecute()
        {
            using (new WaitCursor())
            {
#pragma warning disable SA1009
                if (LetMeDoIt)
                {
                    SemiAutoZoneVisibility = Visibility.Visible;
                    if (OnePanelPerFloor)
                    {
                        OnePanelPerFloorConfig();
                    }
                    else if (OnePanelForBuilding)
                    {
                        OnePanelForBuildingConfig();
                    }
                }
                else
                {
                    ManualPanelAddition();
                }

#pragma warning restore SA1009
                ApplyCurrentOrder();
                CatalogVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each AddPanelExecute call selects the panel it just created, so panels are numbered in
        /// sequence. For example, with NbOfPanelsToCreate 3 and no panels, they are 1, 2 and 3. The
        /// first panel is selected at the end.
        /// </summary>
        private void ManualPanelAddition()
        {
            for (int i = 0; i < NbOfPanelsToCreate; i++)
            {
                AddPanelExecute();
            }

            if (Panels != null && Panels.Any())
            {
                SelectedPanel = Panels.First();
            }
        }

        /// <summary>
        /// For each floor, creates a panel, gives it the floor's loads and composes actuators. Only
        /// after all floors are done is every panel rebuilt and cleaned up, with a single warning.
        /// </summary>
        private void OnePanelPerFloorConfig()
        {
            foreach (OmegaFloor floor in Floors)
            {
                AddPanelExecute();
                // AddPanelExecute has just selected the new panel, so this floor assignment and
                // the following load moves act on it.
                SelectedPanel.Floor = floor;
                var floorLoads = new List<LoadsProductViewModel>();
                // Collects the loads under this floor's domain. Each one is attached to the panel
                // through AddLoadToLoadList and then removed from the catalogue.
                LoadsCatalogViewModel.GetAllLoadsInDomain(floorLoads, floor.Floor);
                foreach (var load in floorLoads)
                {
                    AddLoadToLoadList(load);
                    RemoveDeviceFromCatalog(load);
                }
                AddSemiAutomaticActuatorsForSelectedPanel();
            }

            var isUserAlreadyWarned = false;
            foreach (var p in Panels)
            {
                p.Actuators.Clear();
                p.LoadsToConnect.Clear();
                p.UpdatePanelFromCore(true);
                isUserAlreadyWarned = ManageUnconnectedLoadsInSemiAutomaticDropZone(p, isUserAlreadyWarned);
            }

            if (Panels != null && Panels.Any())
            {
                SelectedPanel = Panels.First();
            }

            SemiAutoZoneVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same flow as OnePanelPerFloorConfig, but with a single panel holding every load found
        /// under the default building.
        /// </summary>
        private void OnePanelForBuildingConfig()
        {
            AddPanelExecute();
            var allLoads = new List<LoadsProductViewModel>();
            LoadsCatalogViewModel.GetAllLoadsInDomain(allLoads, defaultBuilding);
            foreach (var load in allLoads)
            {
                AddLoadToLoadList(load);
                RemoveDeviceFromCatalog(load);
            }

            AddSemiAutomaticActuatorsForSelectedPanel();
            SelectedPanel.Actuators.Clear();
            SelectedPanel.LoadsToConnect.Clear();
            SelectedPanel.UpdatePanelFromCore(true);
            ManageUnconnectedLoadsInSemiAutomaticDropZone(SelectedPanel);
            SemiAutoZoneVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Passing true always sets the flag. Passing false keeps it set while any actuator still
        /// shows details. SelectedPanel must not be null here.
        /// </summary>
        public void ActuatorsExpandStateUpdate(bool expanded)
        {
            if (expanded)
            {
                ActuatorsExpanded = true;
            }
            else
            {
                ActuatorsExpanded = SelectedPanel.Actuators.Any(a => a.ShowDetails);
            }
        }

        private void ActuatorsExpandExecute(bool state)
        {
            foreach (var actuator in SelectedPanel.Actuators)
            {
                actuator.ShowDetails = state;
            }
        }

        /// <summary>
        /// With no selected panel or an empty panel, the flag is set to true; otherwise it is true
        /// when at least one actuator shows details.
        /// </summary>
        public void ActuatorsExpandInitState()
        {
            if (SelectedPanel == null || SelectedPanel?.Actuators.Count == 0)
            {
                ActuatorsExpanded = true;
                return;
            }

            ActuatorsExpanded = SelectedPanel.Actuators.Any(a => a.ShowDetails);
        }

        /// <summary>
        /// Stores the direction and property so ApplyCurrentOrder repeats this sort after later
        /// changes.
        /// </summary>
        private void ActuatorsNameSortedExecute(bool alpha)
        {
            actuatorSortAlpha = alpha;
            actuatorSortType = "ActuatorName";
            InternalActuatorsSort(actuatorSortAlpha, actuatorSortType);
        }

        private void ActuatorsTypeSortedExecute(bool alpha)
        {
            actuatorSortAlpha = alpha;
            actuatorSortType = "ActuatorModel";
            InternalActuatorsSort(actuatorSortAlpha, actuatorSortType);
        }

        public void ApplyCurrentOrder()
        {
            InternalActuatorsSort(actuatorSortAlpha, actuatorSortType);
        }

        /// <summary>
        /// The natural sort gives ascending order. Inserting each item at index 0 reverses it for
        /// descending order. For example, A, B, C is built up as A, then B A, then C B A.
        /// </summary>
        private static ObservableCollection<ActuatorViewModel> InternalFlatActuatorsSort(bool alpha,
            string property, ObservableCollection<ActuatorViewModel> actuators)
        {
            var sorted = ComparerHelper.NaturalSort(actuators, property);
            var newCollection = new ObservableCollection<ActuatorViewModel>();

            if (alpha)
            {
                sorted.ForEach(o => newCollection.Add((ActuatorViewModel)o));
            }
            else
            {
                sorted.ForEach(o => newCollection.Insert(0, (ActuatorViewModel)o));
            }

            return newCollection;
        }

        /// <summary>
        /// Splits actuators into masters and extensions, with extensions grouped under their
        /// master's device id. A null list gives empty outputs.
        /// </summary>
        private static void SeparateMasterExtensionUnits
            (ObservableCollection<ActuatorViewModel> actuators,
            out ObservableCollection<ActuatorViewModel> masters,
            out IDictionary<int, ObservableCollection<ActuatorViewModel>> extensions)
        {
            masters = new ObservableCollection<ActuatorViewModel>();
            extensions = new Dictionary<int, ObservableCollection<ActuatorViewModel>>();
            if (actuators != null)
            {
                foreach (var act in actuators)
                {
                    if (act.Actuator.BusType == BusType.Extension)
                    {
                        ExtensionDevice ext = (ExtensionDevice)act.Actuator.PhysicalDevice;
                        ObservableCollection<ActuatorViewModel> extentionActuators;
                        // The first extension seen for a master creates its group, and later ones
                        // are appended, so each group keeps the panel's current order.
                        if (extensions.ContainsKey(ext.MasterId))
                        {
                            extensions.TryGetValue(ext.MasterId, out extentionActuators);
                        }
                        else
                        {
                            extentionActuators = new ObservableCollection<ActuatorViewModel>();
                            extensions.Add(ext.MasterId, extentionActuators);
                        }
                        extentionActuators?.Add(act);
                    }
                    else
                    {
                        masters.Add(act);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the masters, then sorts each master's extensions, and places every group directly
        /// after its master. For example, masters M2 and M1, with E1b and E1a under M1, become M1,
        /// E1a, E1b, M2.
        /// </summary>
        private void InternalActuatorsSort(bool alpha, string property)
        {
            if (SelectedPanel == null || (SelectedPanel != null && SelectedPanel.Actuators == null))
            {
                return;
            }

            ObservableCollection<ActuatorViewModel> masters;
            IDictionary<int, ObservableCollection<ActuatorViewModel>> extensions;
            SeparateMasterExtensionUnits(SelectedPanel.Actuators, out masters, out extensions);
            ObservableCollection<ActuatorViewModel> mastersOrdered =
                InternalFlatActuatorsSort(alpha, property, masters);

            if (mastersOrdered == null)
            {
                return;
            }

            // With no extensions, the sorted masters are the whole order.
            if (extensions.Count < 1)
            {
                ReorderActuators(SelectedPanel.Actuators, mastersOrdered);
                return;
            }

            IDictionary<int, ObservableCollection<ActuatorViewModel>> extensionsOrdered =
                new Dictionary<int, ObservableCollection<ActuatorViewModel>>();

            foreach (KeyValuePair<int, ObservableCollection<ActuatorViewModel>> item in extensions)
            {
                ObservableCollection<ActuatorViewModel> sortedExtentions =
                    InternalFlatActuatorsSort(alpha, property, item.Value);
                extensionsOrdered.Add(item.Key, sortedExtentions);
            }

            ObservableCollection<ActuatorViewModel> unFlatOrdered =
                new ObservableCollection<ActuatorViewModel>();

            foreach (var mast in mastersOrdered)
            {
                unFlatOrdered.Add(mast);
                ObservableCollection<ActuatorViewModel> ext;
                // Extensions whose master id matches no master here are left out of the list.
                // ReorderActuators then leaves them after the ordered items.
                if ((mast.Actuator != null && mast.Actuator.PhysicalDevice != null
                    && extensionsOrdered.ContainsKey(mast.Actuator.PhysicalDevice.DeviceId))
                    && extensionsOrdered.TryGetValue(mast.Actuator.PhysicalDevice.DeviceId, out ext)
                    && ext != null)
                {
                    foreach (var extend in ext)
                    {
                        unFlatOrdered.Add(extend);
                    }
                }
            }

            ReorderActuators(SelectedPanel.Actuators, unFlatOrdered);
        }

        /// <summary>
        /// Moves the panel's actuators into the sorted order in place, so the collection the
        /// change handlers are attached to stays the panel's collection.
        /// </summary>
        private static void ReorderActuators(ObservableCollection<ActuatorViewModel> actuators, IList<ActuatorViewModel> ordered)
        {
            // Each pass moves the next item into slot i. For example, C A B becomes A C B after
            // the first pass and A B C after the second, and the third pass needs no move.
            for (int i = 0; i < ordered.Count; i++)
            {
                int index = actuators.IndexOf(ordered[i]);
                if (index != i)
                {
                    actuators.Move(index, i);
                }
            }
        }

        /// <summary>
        /// Runs on every add, remove or clear of Panels, including ResetAllPanels.
        /// </summary>
        private void Panels_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChooseCatalogVisibility();
            EventAggregator.Instance.Publish(new UpdateBomDevicesCountEventMessage());
        }

        /// <summary>
        /// The catalogue is shown only while at least one panel exists.
        /// </summary>
        private void ChooseCatalogVisibility()
        {
            if (Panels != null && Panels.Any())
            {
                CatalogVisibility = Visibility.Visible;
            }
            else
            {
                CatalogVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A load already in the drop list is ignored. Otherwise it is added and its panel is set
        /// to the selected panel's domain. SelectedPanel must not be null.
        /// </summary>
        public void AddLoadToLoadList(LoadsProductViewModel Device)
        {
            if (!SelectedPanel.LoadsToConnect.Contains(Device))
            {
                SelectedPanel.LoadsToConnect.Add(Device);
#pragma warning disable SA1118
                PowerDesigner.SetPanel(Device.Load, SelectedPanel.DomainPanel);
#pragma warning restore SA1118
            }
        }

        /// <summary>
        /// Deletes the first panel connector of the channel's function and clears the channel's
        /// load. The load's panel is left set; callers that return a load first call
        /// AddDevicetoCatalog, which clears it.
        /// </summary>
        internal void RemoveDeviceFromChannel(ChannelContainer channelClicked)
        {
            Domain Domain = SelectedPanel.DomainPanel;
            if (channelClicked != null)
            {
#pragma warning disable SA1009
                if (channelClicked.Function != null)
#pragma warning restore SA1009
                {
                    var connector = ((AbstractFunction)channelClicked.Function).
                        GetPanelConnectors().FirstOrDefault();
                    if (connector != null)
                    {
#pragma warning disable SA1118
                        PanelDesigner.DeletePanelConnector(Domain, connector);
#pragma warning restore SA1118
                    }
                }

                channelClicked.LoadAdded = null;
            }
#pragma warning restore SA1118
        }

        /// <summary>
        /// Delegates to the loads catalogue, which must exist.
        /// </summary>
        internal void RemoveDeviceFromCatalog(LoadsProductViewModel device)
        {
            LoadsCatalog.RemoveDeviceFromCatalog(device);
        }

        /// <summary>
        /// Reverses AddLoadToLoadList: the load leaves the drop list and its panel is cleared.
        /// Nothing happens when the load is not in the list or no panel is selected.
        /// </summary>
        internal void RemoveDeviceFromSemiAutoPanel(LoadsProductViewModel device)
        {
            if (SelectedPanel != null && SelectedPanel.LoadsToConnect != null
                && SelectedPanel.LoadsToConnect.Contains(device))
            {
                SelectedPanel.LoadsToConnect.Remove(device);
#pragma warning disable SA1118
                PowerDesigner.SetPanel(device.Load, null);
#pragma warning restore SA1118
            }
        }

        /// <summary>
        /// Clears the load's panel before handing it back to the catalogue.
        /// </summary>
        internal void AddDevicetoCatalog(LoadsProductViewModel device)
        {
            PowerDesigner.SetPanel(device.Load, null);
            LoadsCatalog.AddDevice(device);
        }

        /// <summary>
        /// Frees the channel and its function from any earlier load, assigns the new load to the
        /// panel, and links the load and the channel's bus function through one new panel
        /// connector.
        /// </summary>
        public void AddDeviceToActuator(LoadsProductViewModel device, ChannelContainer channel)
        {
            Domain domain = SelectedPanel.DomainPanel;
            if (channel.LoadAdded != null)
            {
                RemoveDeviceFromChannel(channel);
            }

            //// if the function is connected to another load (a single function can only be connected to one load)
#pragma warning disable SA1009
            if (channel.Function != null)
#pragma warning restore SA1009
            {
                // This cleanup also covers a connector on the function that has no load recorded
                // on the channel.
                var connection = ((AbstractFunction)channel.Function).GetPanelConnectors().FirstOrDefault();
                if (connection != null)
                {
                    PanelDesigner.DeletePanelConnector(domain, connection);
                }
            }
            channel.LoadAdded = device;
            PowerDesigner.SetPanel(device.Load, domain);
            var panelConnector = PanelDesigner.CreatePanelConnector(domain);
            PanelDesigner.CreateConnection(panelConnector, device.Load, null);
            // The function is matched by the channel's Identity on the parent actuator. If none
            // matches, the connector links only the load, and the channel's function becomes null.
            var busFunction = channel.ParentActuator.Functions.FirstOrDefault(x => x.Id == channel.Identity);
            channel.Function = busFunction;
#pragma warning disable SA1009
            if (busFunction != null)
#pragma warning restore SA1009
            {
                PanelDesigner.CreateConnection(panelConnector, busFunction, null);
            }
        }

        /// <summary>
        /// Event handler: refreshes the actuator catalogue. The message's content is not used.
        /// </summary>
        public void UpdateCatalog(UpdateActuatorCatalogEventMessage e)
        {
            ActuatorCatalogVM.InitializeProducts();
        }

        /// <summary>
        /// Returns the selected panel's pending loads to the catalogue, through UpdatePanelLoads.
        /// </summary>
        public void UpdateNotConnectedLoads()
        {
#pragma warning disable SA1118
            UpdatePanelLoads(selectedPanel);
#pragma warning restore SA1118
        }

        public void UpdateNotConnectedLoads(UpdateNotConnectedLoadsEventMessage e)
        {
            UpdateNotConnectedLoads();
        }

        /// <summary>
        /// Only the three mode and count properties are validated. The count must be 1 to 20 while
        /// manual mode is chosen and the automatic mode is off; in any other state the stored error
        /// is removed. The method returns the error text only on the call that finds the problem.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string ErrorMessage = string.Empty;
                if (columnName == "LetMeDoIt" || columnName == "TakeFullControl" || columnName == "NbOfPanelsToCreate")
                {
                    if (takeFullControl && !letMeDoIt)
                    {
                        if (NbOfPanelsToCreate < 1 || NbOfPanelsToCreate > 20)
                        {
                            ErrorMessage = Resources_Controllers.txtAddressRange3;
                            AddErrorMessage("NbOfPanelsToCreate", ErrorMessage);
                        }
                        else
                        {
                            RemoveErrorMessage("NbOfPanelsToCreate");
                        }
                    }
                    else
                    {
                        RemoveErrorMessage("NbOfPanelsToCreate");
                    }
                }

                return ErrorMessage;
            }
        }
        public Dictionary<string, string> Messages
        {
            get
            {
                return messages;
            }
        }
        public string Error { get; }
        /// <summary>
        /// Shows the first stored error, or an empty string when there is none.
        /// </summary>
        public string Message
        {
            get
            {
                if (messages != null && messages.Any())
                {
                    return messages.FirstOrDefault().Value;
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// Same test as StartConfCanExecute: true only while no error is stored.
        /// </summary>
        public bool IsValid()
        {
            return !messages.Any();
        }

        /// <summary>
        /// A field keeps its first message; later adds for that field change nothing. Both
        /// properties are still raised, so bindings refresh either way.
        /// </summary>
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
    }
}
