/*
 * Drives the interface selection dialog: it lists KNX interfaces found by discovery together with
 * ones the user entered by hand, and lets the user add, edit and delete entries. User entries are
 * stored as UserInterfaceDto records in a blob of the current project's installation; the
 * constructor reads them once, and every add, edit or delete writes them again. Each refresh
 * rebuilds the list from the kept user entries followed by the new discovery result, and restores
 * the selection where it can. Next and Cancel only record the result and raise OnButtonClicked;
 * the host then reads DialogResult and SelectedInterface.
 */
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.ProjectManagement.UiState;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Knx.Bus.Common;
using JaldeMex.Omega.Services.Standalone.Resources;

namespace JaldeMex.Omega.Services.Standalone.NetworkInterfaces
{
    public class InterfaceModalViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Declare Installation project object
        /// </summary>
        private readonly Installation installation;
        /// <summary>
        /// Raised by both Next and Cancel; subscribers tell them apart through DialogResult.
        /// </summary>
        public event EventHandler OnButtonClicked;

        private ICommand nextCommand;
        private ICommand cancelCommand;
        private ICommand refreshCommand;
        /// <summary>
        /// Starts as Cancel, so a dialog closed without either button reports cancel.
        /// </summary>
        private DialogButtonResult dialogResult;

        private bool isBusy;
        private string currentWork;

        private ObservableCollection<DisplayConnectionInterface> displayInterfaces;
        private DisplayConnectionInterface selectedInterface;
        private ICommand addInterfaceCommand;
        private ICommand editInterfaceCommand;
        private ICommand deleteInterfaceCommand;

        public ObservableCollection<DisplayConnectionInterface> DisplayInterfaces
        {
            get => this.displayInterfaces;
            set
            {
                displayInterfaces = value;
                this.OnPropertyChanged(nameof(DisplayInterfaces));
            }
        }

        public DisplayConnectionInterface SelectedInterface
        {
            get => this.selectedInterface;
            set
            {
                this.selectedInterface = value;
                this.OnPropertyChanged(nameof(SelectedInterface));
            }
        }
        
        /// <summary>
        /// Describe the result
        /// </summary>
        public DialogButtonResult DialogResult => this.dialogResult;

        /// <summary>
        /// Set busy
        /// </summary>
        public bool IsBusy
        {
            get => this.isBusy;
            set
            {
                this.isBusy = value;
                this.OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Describe current state
        /// </summary>
        public string CurrentWork
        {
            get => this.currentWork;
            set
            {
                this.currentWork = value;
                this.OnPropertyChanged(nameof(CurrentWork));
            }
        }

        public InterfaceModalViewModel()
        {
            // Takes the installation of the project that is current at construction; every later
            // save goes to that same installation.
            this.installation = ProjectManagerService.CurrentProject.Installation;
            dialogResult = DialogButtonResult.Cancel;
            IsBusy = false;

            DisplayInterfaces = new ObservableCollection<DisplayConnectionInterface>();
            // User entries must be loaded before the first refresh, because a refresh keeps only
            // the user entries already in the list and discards all others.
            LoadUserInterfaces();
            RefreshInterfaces();
        }

        public ICommand NextCommand => this.nextCommand ?? (this.nextCommand = new DelegateCommand(NextExecute));
        public ICommand CancelCommand => this.cancelCommand ?? (this.cancelCommand = new DelegateCommand(CancelExecute));

        public ICommand RefreshCommand => this.refreshCommand ?? (this.refreshCommand =
                                              new DelegateCommand(RefreshInterfaces, CanRefresh));

        /// <summary>
        /// Next button is clicked
        /// </summary>
        private void NextExecute()
        {
            dialogResult = DialogButtonResult.Next;
            OnButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancel button is clicked
        /// </summary>
        private void CancelExecute()
        {
            dialogResult = DialogButtonResult.Cancel;
            OnButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        private bool CanRefresh()
        {
            // True only after StopWork has emptied CurrentWork, so no refresh can start while
            // another one runs.
            return CurrentWork == string.Empty;
        }

        /// <summary>
        ///     Refresh the interfaces available and display them
        /// </summary>
        public async void RefreshInterfaces()
        {
            // StartWork runs before the await, so IsBusy is already true when control returns to
            // the caller; the timer in InterfaceModal relies on that to skip ticks.
            StartWork(Services.Resources.Resources_Preferences.txtRefreshing);
            // Discovery runs on a worker task; the code after the await continues on the caller's
            // context, so the collection is replaced on the thread that started the refresh.
            var interfaces = await Task.Factory.StartNew(InterfaceHelper.FindInterfaces);
            var picked = SelectedInterface;
            // Example: two user entries and three discovered devices give a five-item list with
            // the user entries first; discovered entries from the previous run are replaced, not
            // merged.
            DisplayInterfaces = new ObservableCollection<DisplayConnectionInterface>(
                DisplayInterfaces.Where(i => i.IsUserInterface).Concat(interfaces));
            // The new list drops the selection; the same interface in it stays picked (a user entry
            // is kept as it is, a discovered one is found again by USB device path or IP address and port).
            SelectedInterface = picked == null || picked.IsUserInterface ? picked : DisplayInterfaces.FirstOrDefault(i =>
                !i.IsUserInterface && i.DevicePath == picked.DevicePath && (picked.UsbConn != null || i.Address == picked.Address && i.Port == picked.Port));
            StopWork();
        }

        /// <summary>
        ///     Start work and set the name of the state
        /// </summary>
        /// <param name="state"></param>
        private void StartWork(string state)
        {
            CurrentWork = state;
            IsBusy = true;
        }

        /// <summary>
        ///     Stop the work
        /// </summary>
        private void StopWork()
        {
            IsBusy = false;
            CurrentWork = string.Empty;
            // Asks WPF to query CanExecute again, so Refresh is enabled without waiting for other
            // input.
            CommandManager.InvalidateRequerySuggested();
        }
        public ICommand AddInterfaceCommand => this.addInterfaceCommand ?? (this.addInterfaceCommand = new DelegateCommand(AddInterfaceExecute));

        public ICommand EditInterfaceCommand => this.editInterfaceCommand ?? (this.editInterfaceCommand = new DelegateCommand<DisplayConnectionInterface>(EditInterfaceExecute));

        public ICommand DeleteInterfaceCommand => this.deleteInterfaceCommand ?? (this.deleteInterfaceCommand = new DelegateCommand<DisplayConnectionInterface>(DeleteInterfaceExecute));

        private void AddInterfaceExecute()
        {
            // ShowDialog blocks until the dialog closes; only an OK result adds an entry.
            var addInterfaceControl = new AddInterfaceControl();
            var addInterfaceViewModel = new AddInterfaceViewModel();
            var dialog = new ModalDialogWindow(Application.Current.MainWindow, addInterfaceControl, true,
               Resources_StandAlone.txtInterfaceAddTitle, DialogButtons.None, DialogIcon.None, "", "", true, true, false);
            addInterfaceControl.DataContext = addInterfaceViewModel;
            addInterfaceViewModel.CloseModal = dialog.Close;
            dialog.ShowDialog(true);

            if (addInterfaceViewModel.ButtonResult == DialogButtonResult.Cancel)
            {
                return;
            }
            // The entry is flagged as user-defined so it is saved and survives refreshes; Address
            // takes the text of the address that OK resolved before it reported OK.
            var userInterface = new DisplayConnectionInterface()
            {
                Name = addInterfaceViewModel.Name,
                IndividualAddress =
                    new IndividualAddress(addInterfaceViewModel.IndividualAddress),
                IpAddress = addInterfaceViewModel.IpAddress,
                Server = addInterfaceViewModel.Server, 
                Address = addInterfaceViewModel.IpAddress.ToString(),
                MacAddress = System.Net.NetworkInformation.PhysicalAddress.None,
                Port = ushort.Parse(addInterfaceViewModel.Port),
                UseNat = addInterfaceViewModel.UseNat,
                IsUserInterface = true, 
                Type = "Ethernet"
            };
            DisplayInterfaces.Add(userInterface);

            SaveUserInterfaces();
        }

        private void EditInterfaceExecute(DisplayConnectionInterface obj)
        {
            // Edits the given object in place; the list holds the same instance, so it need not be
            // added again. SaveUserInterfaces writes only entries with IsUserInterface set, so
            // changes to a discovered entry are not stored.
            var addInterfaceControl = new AddInterfaceControl();
            var addInterfaceViewModel = new AddInterfaceViewModel(obj);
            var dialog = new ModalDialogWindow(Application.Current.MainWindow, addInterfaceControl, true,
                Resources_StandAlone.txtInterfaceEditTitle, DialogButtons.None, DialogIcon.None, "", "", true, true, false);
            addInterfaceControl.DataContext = addInterfaceViewModel;
            addInterfaceViewModel.CloseModal = dialog.Close;
            dialog.ShowDialog(true);
            if (addInterfaceViewModel.ButtonResult == DialogButtonResult.Cancel)
            {
                return;
            }
            obj.Name = addInterfaceViewModel.Name;
            obj.IndividualAddress = new IndividualAddress(addInterfaceViewModel.IndividualAddress);
            // IpAddress and Address both come from the address the dialog resolved, while Server
            // keeps the text the user typed.
            obj.IpAddress = addInterfaceViewModel.IpAddress;
            obj.Address = addInterfaceViewModel.IpAddress.ToString();
            obj.Server = addInterfaceViewModel.Server;
            obj.Port = ushort.Parse(addInterfaceViewModel.Port);
            obj.UseNat = addInterfaceViewModel.UseNat;

            SaveUserInterfaces();
        }

        private void DeleteInterfaceExecute(DisplayConnectionInterface item)
        {
            var result = ModalDialogWindow.ShowModalDialog(
                Application.Current.MainWindow,
                Resources_StandAlone.txtInterfaceDeletionConfirmation,
                true,
                Resources_StandAlone.txtInterfaceDeletionConfirmationTitle,
                DialogButtons.YesNo,
                DialogIcon.Error
            );
            // Only an explicit Yes deletes; a discovered entry removed here is not in the saved
            // data and reappears on the next refresh if discovery still finds it.
            if (result == DialogButtonResult.Yes)
            {
                DisplayInterfaces.Remove(item);
                SaveUserInterfaces();
            }
        }

        private void SaveUserInterfaces()
        {
            // Writes every user entry, as text, under the blob id that LoadUserInterfaces reads,
            // and never stores discovered entries. The resolved IP address is saved next to the
            // Server text, so a reload uses that address rather than looking the name up again.
            var blobId = BlobIdentifiers.GetUserInterfacesBlobId();

            var data = DisplayInterfaces
                .Where(i => i.IsUserInterface)
                .Select(i => new UserInterfaceDto()
                {
                    Name = i.Name,
                    IndividualAddress = (string)i.IndividualAddress,
                    IpAddress = i.IpAddress.ToString(),
                    Port = i.Port.ToString(),
                    UseNat = i.UseNat,
                    Server = i.Server
                });

            ProjectManagerService.SaveBlob(installation, blobId, data);
        }

        private void LoadUserInterfaces()
        {
            var blobId = BlobIdentifiers.GetUserInterfacesBlobId();

            IEnumerable<UserInterfaceDto> userInterfaces = (IEnumerable<UserInterfaceDto>)ProjectManagerService
                .GetBlob<IEnumerable<UserInterfaceDto>>(installation, blobId);

            // With no stored blob, the list gets no user entries.
            if (userInterfaces == null)
            {
                return;
            }

            // Strings are parsed back strictly: IPAddress.Parse and ushort.Parse throw on text
            // they reject, which ends loading and with it the constructor.
            foreach (var userInterface in userInterfaces)
            {
                DisplayInterfaces.Add(new DisplayConnectionInterface()
                {
                    Name = userInterface.Name,
                    Address = userInterface.IpAddress,
                    IpAddress = IPAddress.Parse(userInterface.IpAddress),
                    Server = userInterface.Server,                      
                    IndividualAddress = (IndividualAddress)userInterface.IndividualAddress,
                    Port = ushort.Parse(userInterface.Port),
                    UseNat = userInterface.UseNat,
                    MacAddress = System.Net.NetworkInformation.PhysicalAddress.None,
                    IsUserInterface = true,
                    Type = "Ethernet"
                });
            }
        }
    }

    /// <summary>
    /// Storage shape of one user interface; every value but UseNat is kept as text and parsed back
    /// when loading.
    /// </summary>
    public class UserInterfaceDto
    {
        public string Name { get; set; }
        public string Server { get; set; }
        public string IpAddress { get; set; }
        public string IndividualAddress { get; set; }
        public string Port { get; set; }
        public bool UseNat { get; set; }
    }
}
