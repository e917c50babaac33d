/*
 * Hosts the panel-configuration sub-tabs and builds each tab's view only when that tab is
 * selected. The constructor reduces the installation to a single default building and gathers its
 * Level floors and a numbered panel list. It then sets up the view model and removes any sub-tab
 * whose header matches the Modbus topology text. On a tab switch, the old tab's content is
 * detached, disposed and released, and a fresh view is created for the new tab through the
 * dispatcher. The Help button shows a modal help page chosen by the selected position, and the
 * view model raises change notification for the selected sub-tab index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.UI.Panels.Actuators;
using JaldeMex.Omega.UI.Panels.Controllers;
using JaldeMex.Omega.UI.Panels.Domains;
using JaldeMex.Omega.UI.Panels.Help;
using JaldeMex.Omega.UI.Panels.KnxTopology;
using JaldeMex.Omega.UI.Panels.ModbusTopology;
using JaldeMex.Omega.UI.Panels.Resources;
using Welsaria.Omega.Core;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;
using UserControl = System.Windows.Controls.UserControl;

namespace JaldeMex.Omega.UI.Panels
{
    public partial class PanelsConfigurationView : UserControl
    {
        #region Members

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Installation installation;
        private IList<OmegaFloor> floors;
        private ObservableCollection<Domains.Panel> panels;
        private readonly Domain defaultBuilding;
        private readonly int preferenceSpares;
        private readonly ProjectTypeEnum projectType;
        /// <summary>
        /// Holds the attached index of the last tab whose content SetNewTabContent built. The
        /// selection handler compares against it and restores the view model to it.
        /// </summary>
        private int subnavigationTabDeselectedIndex;

        #region ViewModel

        public PanelsConfigurationViewModel ViewModel { get; }

       

        #endregion ViewModelProp

        #endregion Members

        #region Ctor

        /// <summary>
        /// The order of calls matters here. InitFloorList reads defaultBuilding, so it must run
        /// after InitInstallation. DataContext is assigned before InitializeComponent so the XAML
        /// bindings find the view model as the tree is built.
        /// </summary>
        public PanelsConfigurationView(Installation installation, int preferenceSpares
           , ProjectTypeEnum projectType
            , EventHandler<EventArgs> tabChangedException)
        {
            this.installation = installation;
            this.preferenceSpares = preferenceSpares;
            this.projectType = projectType;

            TabChangeExceptionEvent = tabChangedException;
            defaultBuilding = InitInstallation();
            InitFloorList();
            InitPanelList();
            ViewModel = new PanelsConfigurationViewModel();
            DataContext = ViewModel;
            InitializeComponent();
            var modbusName = Resources_Panel.txtModbusTopology;
            // The index is not advanced after a removal, so the item that slides into that
            // position is checked next. For example, with [A, M, M, B], removing the M at index 1
            // leaves the second M at index 1, and it is removed on the next pass.
            if (!string.IsNullOrEmpty(modbusName))
            {
                int index = 0;
                while (index < SubTabPanel.Items.Count)
                {
                    var item = SubTabPanel.Items.GetItemAt(index);
                    var tabItem = item as TabItem;
                    if (tabItem != null && tabItem.HasHeader && tabItem.Header.ToString() == modbusName)
                        SubTabPanel.Items.Remove(item);
                    else
                        index++;
                }
            }
        }

        #endregion Ctor

        #region Events

        /// <summary>
        /// SelectionChanged is a routed event that also arrives from nested selectors. Only events
        /// raised by SubTabPanel itself are handled.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.Source is TabControl tabControl && (tabControl.Name == SubTabPanel.Name))
                {
                    // A change with both removed and added items is a switch between tabs. A
                    // change with only added items is the first selection, which is built directly
                    // without teardown.
                    if (e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
                    {
                        // The handler returns early when the tab's index did not change or when
                        // the selected index is 4. Index 4 is also skipped in SetNewTabContent.
                        if (subnavigationTabDeselectedIndex == ViewModel.SubnavigationTabSelectedIndex
                            || ViewModel.SubnavigationTabSelectedIndex == 4)
                            return;
                        Mouse.OverrideCursor = Cursors.Wait;


                        // The view model index is put back to the last built tab for now.
                        // SetNewTabContent writes the new index once the tab's content is created.
                        ViewModel.SubnavigationTabSelectedIndex = subnavigationTabDeselectedIndex;
                        var tcs = new TaskCompletionSource<object>();

                        // The UI thread awaits tcs and returns to the dispatcher loop. After 50 ms
                        // this worker thread calls Dispatcher.Invoke, which runs the teardown and
                        // build on the UI thread and blocks the worker until that work finishes.
                        // Any exception thrown there faults tcs, so the await rethrows it into the
                        // outer catch.
                        var threadVar = new Thread((() =>
                        {
                            try
                            {
                                Thread.Sleep(50);
                                Dispatcher.Invoke(() =>
                                {
                                    foreach (TabItem item in e.RemovedItems)
                                    {
                                        // Both casts are taken before Content is cleared, because
                                        // clearing it loses the reference. The view is detached
                                        // from the tab before it is disposed and its events are
                                        // released.
                                        var disposable = item.Content as IDisposable;

                                        var releaseEvents = item.Content as IReleaseEvents;

                                        item.Content = null;
                                        disposable?.Dispose();
                                        releaseEvents?.ReleaseEvents();
                                    }

                                    SetNewTabContent(e.AddedItems);
                                });
                                tcs.SetResult(null);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex, "Tab change error");
                                tcs.SetException(ex);
                            }
                        }))
                        { IsBackground = true };

                        threadVar.SetApartmentState(ApartmentState.STA);
                        threadVar.CurrentCulture = new System.Globalization.CultureInfo(Preferences.Instance.Infos.Language);
                        threadVar.CurrentUICulture = new System.Globalization.CultureInfo(Preferences.Instance.Infos.Language);
                        threadVar.Start();
                        await tcs.Task;
                        // The cursor is reset here only on success. On failure the outer catch
                        // resets it.
                        Mouse.OverrideCursor = null;

                    }
                    else if (e.AddedItems.Count > 0)
                    {
                        SetNewTabContent(e.AddedItems);
                    }
                }
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                Logger.Error(exception, "Error while changing tab in PanelsConfigurationView.");
                ExceptionHandler.HandleException(exception);
                // The constructor's callback is notified after the exception has been logged and
                // handled.
                TabChangeExceptionEvent?.Invoke(this, new EventArgs());
            } 
        }

        /// <summary>
        /// This attached property is registered with a default of 0. Each sub-tab's index is read
        /// through it by SetNewTabContent and the selection handler.
        /// </summary>
        public static readonly DependencyProperty SubnavigationTabIndexProperty =
            DependencyProperty.RegisterAttached("SubnavigationTabIndexProperty", typeof(int),
                typeof(PanelsConfigurationView), new PropertyMetadata(0));

        public static int GetSubnavigationTabIndex(DependencyObject d)
        {
            return (int)d.GetValue(SubnavigationTabIndexProperty);
        }

        public static void SetSubnavigationTabIndex(DependencyObject d, int value)
        {
            d.SetValue(SubnavigationTabIndexProperty, value);
        }
        /// <summary>
        /// For each added tab, the method records the tab's attached index in both the field and
        /// the view model, then creates a fresh view for that index. For example, the ControllerTab
        /// index yields a new ControllerView(installation, projectType). An unknown index sets the
        /// content to null, and index 4 stops the loop before anything is changed.
        /// </summary>
        private void SetNewTabContent(IList addedItems)
        {
            foreach (TabItem addedItem in addedItems)
            {
                if (GetSubnavigationTabIndex(addedItem) == 4)
                    return;
                subnavigationTabDeselectedIndex = GetSubnavigationTabIndex(addedItem);
                ViewModel.SubnavigationTabSelectedIndex = subnavigationTabDeselectedIndex;

                object content;
                switch (ViewModel.SubnavigationTabSelectedIndex)
                {
                    case (int)TabControlIndex.ActuatorsTab:
                        content = new ActuatorsConfigurationView(installation, defaultBuilding, floors, panels, preferenceSpares);
                        break;
                    case (int)TabControlIndex.ControllerTab:
                        content = new ControllerView(installation, projectType);
                        break;
                    case (int)TabControlIndex.TopologyTab:
                        content = new KnxTopologyView(installation, floors, panels);
                        break;
                    case (int)TabControlIndex.TopologyMbTab:
                        content = new ModbusTopologyView(installation);
                        break;
                    default:
                        content = null;
                        break;
                }
                addedItem.Content = content;
            }
        }


        /// <summary>
        /// Holds the callback passed to the constructor. It is raised only from the selection
        /// handler's catch block.
        /// </summary>
        private event EventHandler<EventArgs> TabChangeExceptionEvent;

        #endregion Events

        #region Methods
        /// <summary>
        /// When there is more than one building, every building not named with the default name is
        /// deleted. ToList takes a snapshot so deleting does not change the sequence being looped
        /// over. For example, [Default, X] becomes [Default], while [X, Y] becomes empty, so a
        /// default building is created and saved. A single building is kept whatever its name.
        /// Returns null when there is no installation.
        /// </summary>
        private Domain InitInstallation()
        {
            if (installation != null)
            {
                //delete unused buildings
                if (installation.GetBuildings().Count > 1)
                {
                    Console.WriteLine("Clear building DataBase");
                    foreach (var building in installation.GetBuildings().ToList())
                    {
                        if (building.Name != Resources_Panel.defaultBuildingName)
                        {
                            InstallationDesigner.DeleteBuilding(installation, building);
                        }
                    } 
                }
                if (installation.GetBuildings().Count == 0)
                {
                    Console.WriteLine("Create default building on DataBase");
                    InstallationDesigner.CreateBuilding(installation, Resources_Panel.defaultBuildingName);
                    installation.Save();
                }
                return installation.GetBuildings().First();
            }

            return null;
        }
        /// <summary>
        /// Collects the Level domains from DomainDesigner.GetAllChildren(defaultBuilding) and wraps
        /// each in an OmegaFloor. A building with no direct children leaves the list empty.
        /// </summary>
        private void InitFloorList()
        {
            floors = new List<OmegaFloor>();

            if (defaultBuilding.GetChildren().Count == 0)
                return;

            foreach (var floor in DomainDesigner.GetAllChildren(defaultBuilding))
            {
                if (floor.DomainType == DomainType.Level)
                {
                    var omegaFloor = new OmegaFloor(floor);

                    floors.Add(omegaFloor);
                }
            }
        }
        /// <summary>
        /// Panels are numbered 1, 2, 3 and so on, in the order GetPanels returns them.
        /// </summary>
        private void InitPanelList()
        {
            panels = new ObservableCollection<Domains.Panel>();

            int num = 1;
            foreach (var panel in installation.GetPanels())
            {
                var omegaPanels = new Domains.Panel(panel, null) { Number = num++ };

                panels.Add(omegaPanels);
            }
        }


        #endregion Methods

        /// <summary>
        /// The help page is chosen by the item position in SubTabPanel, not by the attached tab
        /// index. Positions with no help page, such as the Modbus topology, show nothing.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            object tabHelp = null;
            switch (SubTabPanel.SelectedIndex)
            {
                case (int)TabControlIndex.ActuatorsTab:
                    tabHelp = new ActuatorsHelp();
                    break;
                case (int)TabControlIndex.ControllerTab:
                    tabHelp = new ControllerHelp();
                    break;
                case (int)TabControlIndex.TopologyTab:
                    tabHelp = new TopologyHelp();
                    break;
            }
            if (tabHelp != null)
            {
                var helpWindow = new ModalDialogWindow(Application.Current.MainWindow, tabHelp, withHeader: true, title: Resources_Panel.txtHelp, buttons: DialogButtons.Default, closeButtonEnabled: true);
                helpWindow.ShowDialog();
            }
        }
    }
    /// <summary>
    /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public class PanelsConfigurationViewModel : NotifyPropertyChangedBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private int subnavigationTabSelectedIndex;


        public int SubnavigationTabSelectedIndex
        {
            get { return subnavigationTabSelectedIndex; }
            set
            {
                subnavigationTabSelectedIndex = value;
                OnPropertyChanged(nameof(SubnavigationTabSelectedIndex));
            }
        }
    }
}
