/*
 * Lists the installation's group addresses in a grid and lets the user force supervision
 * addresses, clear forced flags or delete all addresses. The view builds its own view model, sorts
 * rows by DatapointName by default, and sorts the address column on the numeric address instead of
 * its text. The editor view model reads address names once and wraps each address in a row view
 * model. It runs each bulk command only after OK in a warning dialog, then copies the change onto
 * the rows. A single row's edit reaches the model through IEditableObject.EndEdit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JaldeMex.Omega.UI.Design.Bom.Report;
using Welsaria.Omega.Core.Design;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System;
using JaldeMex.Omega.Common.Toolkit;
using System.Collections.ObjectModel;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;
using Welsaria.Omega.Core.Library.Catalog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Design.Resources;

namespace JaldeMex.Omega.UI.Design.Controls.GroupAddressesEditor
{
    /// <summary>
    /// Interaction logic for GroupAddressesEditorView.xaml
    /// </summary>
    public partial class GroupAddressesEditorView : UserControl
    {
        public GroupAddressesEditorView()
        {
            InitializeComponent();
            // The default sort below is attached to the view of this view model's GroupAddresses
            // collection, so that collection must stay the same instance for the sort to persist.
            DataContext = new GroupAddressesEditorViewModel();

            // Set default sorting on DatapointName
            CollectionViewSource.GetDefaultView(((GroupAddressesEditorViewModel)DataContext).GroupAddresses).SortDescriptions.Add(
                new SortDescription("DatapointName", ListSortDirection.Ascending));

            // Handle the sorting of the address column
            dgGroupAddresses.Sorting += OnGroupAddressesSorting;

            Unloaded += GroupAddressesEditorView_Unloaded;
        }

        private void GroupAddressesEditorView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing DataContext on unload detaches the grid's bindings from the view model.
            DataContext = null;
        }

        /// <summary>
        /// Handle sorting on address column
        /// Use the original int value instead of the string value
        /// </summary>
        private void OnGroupAddressesSorting(object sender, DataGridSortingEventArgs e)
        {
            // Only the address column is handled here; other columns keep the DataGrid's own
            // sorting on their bound property.
            if (e.Column == colAddress)
            {
                var cv = CollectionViewSource.GetDefaultView(dgGroupAddresses.ItemsSource);
                if (cv != null && cv.CanSort)
                {
                    // Address shows formatted text, so sorting on the integer GroupAddressValue
                    // keeps the rows in numeric order rather than string order.
                    string addressColumnName = "GroupAddressValue";
                    var currentSortDescription = cv.SortDescriptions.FirstOrDefault(c => c.PropertyName == addressColumnName);
                    ListSortDirection sortDirection = ListSortDirection.Ascending;
                    // SortDescription is a struct, so with no address sort FirstOrDefault returns
                    // a default whose PropertyName is null; only an existing ascending sort flips
                    // to descending, so clicks go ascending, descending, ascending.
                    if (currentSortDescription.PropertyName != null && currentSortDescription.Direction == ListSortDirection.Ascending)
                    {
                        sortDirection = ListSortDirection.Descending;
                    }
                    // Clearing also drops the default DatapointName sort, leaving the address as
                    // the only sort key.
                    cv.SortDescriptions.Clear();
                    cv.SortDescriptions.Add(new SortDescription(addressColumnName, sortDirection));
                    // Marking the event handled stops the DataGrid from applying its own sort on
                    // the column afterwards.
                    e.Handled = true;
                }
            }
        }
    }

    public class GroupAddressesEditorViewModel
    {
        /// <summary>
        /// Names keyed by numeric address, read once in the constructor and reused by every
        /// GetAddresses call, including the refill after a delete.
        /// </summary>
        private readonly IDictionary<int, string> addressNames;

        public ObservableCollection<GroupAddressViewModel> GroupAddresses { get; }

        public ICommand ForceSupervisionGroupAddressesCommand { get; }

        public ICommand ResetForcedGroupAddressesCommand { get; }

        public ICommand DeleteAllGroupAddressesCommand { get; }

        public GroupAddressesEditorViewModel()
        {
            addressNames = ReportCreatorHelper.GetGroupAddressNames(InstallationDesigner.GetInstallation());
            GroupAddresses = new ObservableCollection<GroupAddressViewModel>(GetAddresses());
            ForceSupervisionGroupAddressesCommand = new DelegateCommand(ForceSupervisionGroupAddresses);
            ResetForcedGroupAddressesCommand = new DelegateCommand(ResetForcedGroupAddresses);
            DeleteAllGroupAddressesCommand = new DelegateCommand(DeleteAllGroupAddresses);
        }

        private IEnumerable<GroupAddressViewModel> GetAddresses()
        {
            var domainNames = new Dictionary<int, string>();

            // Each call gets a new domain-name cache shared by the rows it creates. Every address
            // returned needs an entry in addressNames, or the indexer throws KeyNotFoundException.
            // The query runs when the caller enumerates it.
            return InstallationDesigner.GetInstallation().GetGroupAddresses(false, true, true, false).Select(ga => new GroupAddressViewModel(ga, addressNames[ga.Address], domainNames));
        }

        /// <summary>
        /// The designer changes the model first, then the loop copies the flag to supervision rows.
        /// Setting GroupAddress.IsForced as well keeps row and model equal, so a later EndEdit on
        /// that row sees no difference and does not call ForceGroupAddress again.
        /// </summary>
        private void ForceSupervisionGroupAddresses()
        {
            ConfirmAndExecute(Resources_Design.txtForceSupervisionAddressesConfirmation, Resources_Design.txtForceSupervisionAddresses, () =>
            {
                InstallationDesigner.ForceSupervisionGroupAddresses();
                // update view models
                foreach (var viewModel in GroupAddresses.Where(c => c.IsSupervision))
                {
                    viewModel.IsForced = true;
                    viewModel.GroupAddress.IsForced = true;
                }
            });
        }

        /// <summary>
        /// Same pattern as forcing, but only rows currently forced are cleared, in both row and
        /// model.
        /// </summary>
        private void ResetForcedGroupAddresses()
        {
            ConfirmAndExecute(Resources_Design.txtResetForcedAddressesConfirmation, Resources_Design.txtResetForcedAddresses, () =>
            {
                InstallationDesigner.ResetForcedGroupAddresses();
                // update view models
                foreach (var viewModel in GroupAddresses.Where(c => c.IsForced))
                {
                    viewModel.IsForced = false;
                    viewModel.GroupAddress.IsForced = false;
                }
            });

        }

        /// <summary>
        /// The collection is cleared and refilled rather than replaced because the property is
        /// get-only and the view's sort hangs on this instance; rows come from re-reading the
        /// installation after the delete.
        /// </summary>
        private void DeleteAllGroupAddresses()
        {
            ConfirmAndExecute(Resources_Design.txtDeleteAllAddressesConfirmation, Resources_Design.txtDeletedAllAddresses, () =>
            {
                var installation = InstallationDesigner.GetInstallation();
                InstallationDesigner.DeleteAllGroupAddresses(installation);
                // Refill collection
                GroupAddresses.Clear();
                foreach (var group in GetAddresses())
                {
                    GroupAddresses.Add(group);
                }
            });
        }

        /// <summary>
        /// Runs action only when the user picks OK in the modal warning dialog over the main
        /// window; any other result changes nothing.
        /// </summary>
        private static void ConfirmAndExecute(string message, string title, Action action)
        {
            var result = ModalDialogWindow.ShowModalDialog(
                Application.Current.MainWindow,
                message,
                true,
                title,
                DialogButtons.OKCancel,
                DialogIcon.Warning);

            if (result == DialogButtonResult.OK)
            {
                action();
            }
        }
    }

    /// <summary>
    /// Only IsForced raises change notifications; the other display values are set once in the
    /// constructor.
    /// </summary>
    public class GroupAddressViewModel : NotifyPropertyChangedBase, IEditableObject
    {
        public GroupAddress GroupAddress { get; }

        public string DatapointName { get; set; }
        public string AddressName { get; set; }
        public string Address { get; set; }
        public bool IsSupervision { get; set; }
        public bool IsConfigured { get; set; }

        public int GroupAddressValue=> GroupAddress.Address;

        private bool isForced;

        public bool IsForced
        {
            get
            {
                return isForced;
            }
            set
            {
                if (isForced != value)
                {
                    isForced = value;
                    OnPropertyChanged("IsForced");
                }
            }
        }

        public GroupAddressViewModel(GroupAddress groupAddress, string name, IDictionary<int, string> domainNames)
        {
            GroupAddress = groupAddress;
            Address = Strings.GaToString(groupAddress.Address);
            AddressName = name;

            // First throws InvalidOperationException if the channel type has no datapoint with
            // this address's DatapointId, so a match is required.
            var dp = groupAddress.Function.Channel.Type.Datapoints.First(dp2 => dp2.Id == groupAddress.DatapointId);

            string domainName;
            // The domain path is built only on a cache miss; with three addresses in one domain,
            // GetShortPath runs once and the other two read the dictionary.
            if (!domainNames.TryGetValue(groupAddress.Device.DomainId, out domainName))
            {
                domainName = groupAddress.Device.Domain.GetShortPath(true, "/");
                domainNames[groupAddress.Device.DomainId] = domainName;
            }

            // Example: domain path A/B, device D1, function F2, datapoint 4 labelled L gives "A/B
            // - D1/F2 - 4 (L)".
            DatapointName = $"{domainName} - {groupAddress.Device.Name}/{groupAddress.Function.Name} - {dp.Id} ({LocalizationManager.Label(dp)})";
            IsForced = GroupAddress.IsForced;
            IsSupervision = GroupAddress.IsSupervision;
            IsConfigured= GroupAddress.IsConfigured;
        }

        public void BeginEdit()
        {
            // empty implementation
        }

        /// <summary>
        /// Called when the grid commits a row edit; the model is written through LinkDesigner only
        /// when the row's flag differs from the model's, so an unchanged row does nothing.
        /// </summary>
        public void EndEdit()
        {
            if (IsForced != GroupAddress.IsForced)
            {
                LinkDesigner.ForceGroupAddress(GroupAddress, IsForced);
            }
        }

        /// <summary>
        /// Nothing is rolled back here; the model is only written in EndEdit.
        /// </summary>
        public void CancelEdit()
        {
            // empty implementation
        }
    }
}
