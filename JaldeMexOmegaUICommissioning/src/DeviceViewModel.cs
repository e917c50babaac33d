/*
 * View model for one device on the commissioning page. It holds the display state the UI binds to
 * (progress, status text, colour brush, action text, report) together with the bus device, the
 * controller data and a cancellation source. The action text steps through a sorted list of
 * strings using the forward and previous commands. The forward command also sets an event that
 * WaitForNext awaits, so a commissioning sequence can pause until the user advances. The retry,
 * cancel and cancel-all commands call the controller or KNX helpers or the owning commissioning
 * view model, and selection changes refresh that view model's selected-device count.
 */
namespace JaldeMex.Omega.UI.Commissioning
{
    using JaldeMex.Omega.Common.Controls.Catalog;
    using Welsaria.Omega.Core.Library.Products;
    using Welsaria.Omega.Core.Model;
    using JaldeMex.Omega.Services.Controllers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using JaldeMex.Omega.Common.Toolkit;
    using Resources;
    using JaldeMex.Omega.UI.Commissioning.CommissionHelpers;
    using Welsaria.Omega.Core.Design;

    /// <summary>
    /// Represents a view model of an added device.
    /// </summary>
    public class DeviceViewModel : CatalogProductViewModel
    {
        #region " -- Construction -- "

        /// <summary>
        /// Gate between the UI and a waiting sequence. WaitForNext resets it and waits on it, and
        /// MoveActionTextForwardExecute sets it. A forward press made before WaitForNext is called
        /// is therefore cleared and does not count.
        /// </summary>
        private readonly ManualResetEventSlim moveNextSemaphore = new ManualResetEventSlim();

        public DeviceViewModel(CommissioningViewModel commissioningVM, SortedList<int, string> _actions, Installation installation)
        {
            // The static counter starts at 0 and is incremented atomically, so instances get the
            // ids 1, 2, 3 and so on in creation order, with no duplicates even when they are
            // created on several threads.
            this.Id = Interlocked.Increment(ref m_Counter);
            this.installation = installation;

            this.commissioningViewModel = commissioningVM;
            this.ConfigurationStatus = Resources.Resources_Commissioning.notConfigured;
            // The device starts grey with the not-configured status. Retry and
            // ApplyStartStateForDevice later switch the brush to orange.
            Color grey = (Color)ColorConverter.ConvertFromString(ZallanexGrey);
            this.ProgressColor = new SolidColorBrush(grey);
            this.HyperlinkVisible = false;

            this.actions = _actions;
            // SortedList's indexer looks up by key, so Actions[0] reads the entry with key 0, not
            // the first position. A null or empty list leaves the action text empty.
            if (null != this.Actions && this.Actions.Count > 0)
            {
                this.ActionText = this.Actions[0];
            }
            else
            {
                this.ActionText = "";
            }
        }

        #endregion

        #region " -- Properties -- "

        private int progress;

        /// <summary>
        /// The setter raises the notification on every assignment, even when the value is
        /// unchanged. RetryCommissioningCanExecute treats 100 as finished.
        /// </summary>
        public int Progress
        {
            get { return this.progress; }
            set
            {
                this.progress = value;
                this.OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Internal unique id TEMPORARY USED ONLY FOR IDENTIFICATION
        /// </summary>
        protected static int id = 0;

        private string droppedLoadName;
        public string DroppedLoadName
        {
            get
            {
                return this.droppedLoadName;
            }
            set
            {
                if (this.droppedLoadName != value)
                {
                    this.droppedLoadName = value;
                    this.OnPropertyChanged("DroppedLoadName");
                }
            }
        }

        private string modelLabel;
        public string ModelLabel
        {
            get
            {
                return this.modelLabel;
            }
            set
            {
                if (this.modelLabel != value)
                {
                    this.modelLabel = value;
                    this.OnPropertyChanged("ModelLabel");
                }
            }
        }

        private BusDevice welsariaDevice;
        public BusDevice WelsariaDevice { get { return this.welsariaDevice; } set { this.welsariaDevice = value; } }

        private ImageSource icon;
        public ImageSource Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                if (this.icon != value)
                {
                    this.icon = value;
                    this.OnPropertyChanged("Icon");
                }
            }
        }

        private Product loadModel;
        public Product LoadModel
        {
            get
            {
                return this.loadModel;
            }
            set
            {
                if (this.loadModel != value)
                {
                    this.loadModel = value;
                    this.OnPropertyChanged("LoadModel");
                }
            }
        }

        private Domain parent;
        public Domain Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                if (this.parent != value)
                {
                    this.parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        private string parentName;
        public string ParentName
        {
            get
            {
                return this.parentName;
            }
            set
            {
                if (this.parentName != value)
                {
                    this.parentName = value;
                    this.OnPropertyChanged("ParentName");
                }
            }
        }

        public int Id { get; set; }

        /// <summary>
        /// Current instance counter
        /// </summary>
        private static int m_Counter = 0;

        /// <summary>
        /// Total floor number per model
        /// </summary>
        private int floorNb;

        private bool isSelected;
        public bool ForUnload { get; set; }
        /// <summary>
        /// Besides its own notification, this raises NbOfSelectedDevices on the owning
        /// commissioning view model so its count refreshes. When no owner is set, only the local
        /// notification fires.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
                if (this.commissioningViewModel != null)
                {
                    this.commissioningViewModel.OnPropertyChanged("NbOfSelectedDevices");
                }
            }
        }

        /// <summary>
        /// Unlike most properties here, FloorNb, IsCommissioned, Reference and Address raise no
        /// change notification, so bound views do not refresh when they change.
        /// </summary>
        public int FloorNb
        {
            get
            {
                return this.floorNb;
            }
            set
            {
                this.floorNb = value;
            }
        }

        private bool isCommissioned;
        public bool IsCommissioned
        {
            get
            {
                return this.isCommissioned;
            }
            set
            {
                this.isCommissioned = value;
            }
        }

        public string Reference { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// The string value of the current action.
        /// </summary>
        private string actionText;
        public string ActionText
        {
            get
            {
                return actionText;
            }
            set
            {
                if (this.actionText != value)
                {
                    this.actionText = value;
                    this.OnPropertyChanged("ActionText");
                }
            }
        }

        private bool hyperlinkVisible;
        public bool HyperlinkVisible
        {
            get
            {
                return hyperlinkVisible;
            }
            set
            {
                if (this.hyperlinkVisible != value)
                {
                    this.hyperlinkVisible = value;
                    this.OnPropertyChanged("HyperlinkVisible");
                }
            }
        }

        /// <summary>
        /// The string value of the action that may have hyperlink.
        /// </summary>
        private string actionText2;
        public string ActionText2
        {
            get
            {
                return actionText2;
            }
            set
            {
                if (this.actionText2 != value)
                {
                    this.actionText2 = value;
                    this.OnPropertyChanged("ActionText2");
                }
            }
        }

        private FlowDocument report;
        public FlowDocument Report
        {
            get
            {
                return this.report;
            }
            set
            {
                if (this.report != value)
                {
                    this.report = value;
                    this.OnPropertyChanged("Report");
                }
            }
        }

        private string configurationStatus;

        /// <summary>
        /// Gets / sets the status of the tagged device.
        /// </summary>
        public string ConfigurationStatus
        {
            get
            {
                return this.configurationStatus;
            }
            set
            {
                this.configurationStatus = value;
                this.OnPropertyChanged("ConfigurationStatus");
            }
        }

        private bool isBeingCommissioned;

        public bool IsBeingCommissioned
        {
            get
            {
                return this.isBeingCommissioned;
            }
            set
            {
                this.isBeingCommissioned = value;
                this.OnPropertyChanged("IsBeingCommissioned");
            }
        }

        private Brush progressColor;

        public Brush ProgressColor
        {
            get
            {
                return this.progressColor;
            }
            set
            {
                if (this.progressColor != value)
                {
                    this.progressColor = value;
                    this.OnPropertyChanged("ProgressColor");
                }
            }
        }


        /// <summary>
        /// ZallanexGrey / FF9FA0A4
        /// </summary>
        private const string ZallanexGrey = "#FF9FA0A4";

        /// <summary>
        /// ZallanexGreen / FF4FA600
        /// </summary>
        private const string ZallanexGreen = "#FF4FA600";

        /// <summary>
        /// ZallanexOrange / FFF4A100
        /// </summary>
        private const string ZallanexOrange = "#FFF4A100";

        /// <summary>
        /// ZallanexRed / FFEB5B25
        /// </summary>
        private const string ZallanexRed = "#FFEB5B25";

        /// <summary>
        /// A view model of the device commissioning page.
        /// </summary>
        private readonly CommissioningViewModel commissioningViewModel;

        /// <summary>
        /// Supplied from outside for each commissioning run. CancelCommissions cancels it, which
        /// stops whatever work observes its token.
        /// </summary>
        private CancellationTokenSource cancellationToken;

        /// <summary>
        /// Gets / sets the cancellation token which is used to stop the commissioning sequence.
        /// </summary>
        public CancellationTokenSource CancellationToken
        {
            get
            {
                return this.cancellationToken;
            }
            set
            {
                this.cancellationToken = value;
            }
        }

        public bool AddressOnly { get; set; }

        public int IndexForCommissioning { get; internal set; }

        private readonly Installation installation;

        private bool isAddressedButNotCommissioned;

        public bool IsAddressedButNotCommissioned
        {
            get
            {
                return this.isAddressedButNotCommissioned;
            }
            set
            {
                this.isAddressedButNotCommissioned = value;
                this.OnPropertyChanged("IsAddressedButNotCommissioned");
            }
        }

        public bool FlagAllCommissioningCancelled { get; set; }

        public bool IsControllerCommissioned { get; set; }

        public Controller ControllerData { get; internal set; }

        /// <summary>
        /// Navigation mixes positions and keys: it takes a value's position with IndexOfValue and
        /// then tests ContainsKey on the neighbouring position. It only moves correctly when the
        /// keys are 0, 1, 2 and so on, equal to the positions.
        /// </summary>
        private readonly SortedList<int, String> actions;

        public SortedList<int, String> Actions
        {
            get
            {
                return this.actions;
            }
        }

        private List<GroupAddress> controllerGroupAddresses;
        public List<GroupAddress> ControllerGroupAddresses
        {
            get
            {
                return this.controllerGroupAddresses;
            }
            set
            {
                this.controllerGroupAddresses = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as Parent, but without the equality check or a change
        /// notification.
        /// </summary>
        public Domain Parent1
        {
            get 
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }
        #endregion

        #region " -- Commands -- "

        private ICommand moveActionTextForward;
        public ICommand MoveActionTextForward
        {
            get
            {
                // Created lazily on first access. The command parameter is the action text
                // currently shown, and that text is what the execute and can-execute methods
                // locate in Actions.
                return moveActionTextForward ?? (moveActionTextForward = new DelegateCommand<string>(x => this.MoveActionTextForwardExecute(x), x => this.MoveActionTextNextCanExecute(x)));
            }
        }

        private ICommand moveActionTextPrevious;
        public ICommand MoveActionTextPrevious
        {
            get
            {
                return moveActionTextPrevious ?? (moveActionTextPrevious = new DelegateCommand<string>(x => this.MoveActionTextPreviousExecute(x), x => this.MoveActionTextPreviousCanExecute(x)));
            }
        }

        /// <summary>
        /// Example: with keys {0,1,2} mapped to "A","B","C" and current "B", the index is 1, key 0
        /// exists, and ActionText becomes Values[0], "A". An unknown text gives index -1, so key -2
        /// is tested and nothing changes.
        /// </summary>
        private void MoveActionTextPreviousExecute(string currentAction)
        {
            int index = this.Actions.IndexOfValue(currentAction);

            if (this.Actions.ContainsKey(index - 1))
            {
                this.ActionText = this.Actions.Values[index - 1];

                // A null ActionText2 also differs from string.Empty, so the hyperlink is hidden in
                // that case too.
                if (this.ActionText2 != string.Empty)
                {
                    this.HyperlinkVisible = false;
                }
            }
        }

        /// <summary>
        /// Returns false for a null list or a text not in the list. For the first action, "A" at
        /// position 0, it tests key -1, which is absent, so the command is disabled.
        /// </summary>
        private bool MoveActionTextPreviousCanExecute(string currentAction)
        {
            bool result = false;

            if (null != this.Actions && this.Actions.ContainsValue(currentAction))
            {
                int index = this.Actions.IndexOfValue(currentAction);

                if (this.Actions.ContainsKey(index - 1))
                {
                    result = true;
                }
            }

            return result;
        }

        private bool MoveActionTextNextCanExecute(string currentAction)
        {
            // Modbus devices always enable the command, even on the last action, so the user can
            // always release WaitForNext. In that case the execute sets the event and leaves the
            // text as it is. A null device falls through to the normal check.
            if (this.WelsariaDevice?.BusType == BusType.Modbus)
                return true;

            if (null != this.Actions && this.Actions.ContainsValue(currentAction))
            {
                int index = this.Actions.IndexOfValue(currentAction);

                if (this.Actions.ContainsKey(index + 1))
                {
                    return true;
                }
            }

            return false;
        }

        private void MoveActionTextForwardExecute(string currentAction)
        {
            // The event is set before the text is examined, so a waiting sequence is released even
            // when there is no next action.
            this.moveNextSemaphore.Set();

            int index = this.Actions.IndexOfValue(currentAction);

            if (this.Actions.ContainsKey(index + 1))
            {
                // Extra bound check on the position. Example: with keys {0,1,5}, ContainsKey(2) is
                // false and nothing moves. With keys {0,1,2}, moving from position 1 shows
                // Values[2].
                if (index + 1 < this.Actions.Values.Count)
                {
                    this.ActionText = this.Actions.Values[index + 1];
                }

                if (this.ActionText2 != string.Empty)
                {
                    this.HyperlinkVisible = false;
                }
            }
        }

        public Task WaitForNext(CancellationToken cancel)
        {
            // Reset comes first, so only a forward press made after this call completes the task.
            // The wait runs on a thread-pool thread, so the UI thread is not blocked. If the token
            // is cancelled, Wait throws OperationCanceledException, which surfaces through the
            // returned task.
            this.moveNextSemaphore.Reset();
            return Task.Run(() => this.moveNextSemaphore.Wait(cancel));
        }

        private ICommand retryCommissioning;
        public ICommand RetryCommissioning
        {
            get
            {
                return retryCommissioning ?? (retryCommissioning = new DelegateCommand(RetryCommissioningExecute, () => RetryCommissioningCanExecute()));
            }
        }

        private bool RetryCommissioningCanExecute()
        {
            // Retry is offered only for an idle, uncommissioned device not at 100%, and only for
            // KNX devices or ones with controller data. WelsariaDevice is read without a null check
            // and must be set whenever the command re-queries.
            return this.IsBeingCommissioned == false
                && this.IsCommissioned == false
                && this.Progress != 100
                && (this.WelsariaDevice.BusType == BusType.Knx || this.ControllerData != null);
        }


        /// <summary>
        /// Devices with controller data go through the controller helper, and the commissioning
        /// view model is told the device is commissioned only when that helper reports success. The
        /// other path first shows 0% with the pending status in orange, then awaits the KNX helper.
        /// It passes the negation of AddressOnly and the ForUnload flag along with fixed arguments.
        /// </summary>
        private async void RetryCommissioningExecute()
        {
            if (this.ControllerData != null)
            {
                bool isSuccess = await ControllerHelper.CommissionControllerAsync(this, this.installation);
                if (isSuccess)
                {
                    this.commissioningViewModel.ApplyDeviceIsCommissioned(this);
                }
            }
            else
            {
                this.Progress = 0;
                this.ConfigurationStatus = Resources.Resources_Commissioning.pending;
                Color orange = (Color)ColorConverter.ConvertFromString(ZallanexOrange);
                this.ProgressColor = new SolidColorBrush(orange);

                await KnxDeviceHelper.CommissionDeviceAsync(this.commissioningViewModel, this, this.installation, !this.AddressOnly, false, false, this.ForUnload, true, null, false);
            }
        }

        /// <summary>
        /// Always marks the bus device NotConfigured, but persists it with Save only when
        /// ControllerData is set. The addressed-but-not-commissioned flag is cleared in both cases.
        /// </summary>
        public void ApplyUnconfigure()
        {
            // Set bus state of the device
            BusDeviceDesigner.SetBusState(this.WelsariaDevice, BusDeviceBusState.NotConfigured, true);

            // Save only for controller devices.
            if (this.ControllerData != null)
            {
                this.WelsariaDevice.Save();
            }

            this.IsAddressedButNotCommissioned = false;
        }

        /// <summary>
        /// Puts the device into the running look: progress 1, an orange brush and the pending
        /// status. RetryCommissioningExecute uses progress 0 instead.
        /// </summary>
        public void ApplyStartStateForDevice()
        {
            this.Progress = 1;
            Color orange = (Color)ColorConverter.ConvertFromString(ZallanexOrange);
            this.ProgressColor = new SolidColorBrush(orange);
            this.ConfigurationStatus = Resources.Resources_Commissioning.pending;
        }

        private ICommand cancelCommissioning;
        public ICommand CancelCommissioning
        {
            get
            {
                return cancelCommissioning ?? (cancelCommissioning = new DelegateCommand(CancelCommissioningExecute, () => CancelCommissioningCanExecute()));
            }
        }

        /// <summary>
        /// Enabled only while commissioning is running. It is also disabled when Reference contains
        /// "LSS100" or equals "36170-00.REG", because those devices are cancelled elsewhere.
        /// </summary>
        private bool CancelCommissioningCanExecute()
        {
            //Roof Top buttons / screens handles cancel differently
            return this.IsBeingCommissioned && (!this.Reference.Contains("LSS100") && !this.Reference.Equals("36170-00.REG"));
        }

        private void CancelCommissioningExecute()
        {
            this.CancelCommissions();
        }

        private ICommand cancelAllCommissioning;
        public ICommand CancelAllCommissioning
        {
            get
            {
                return cancelAllCommissioning ?? (cancelAllCommissioning = new DelegateCommand(CancelAllCommissioningExecute, () => CancelAllCommissioningCanExecute()));
            }
        }

        /// <summary>
        /// Unlike the single cancel, this stays enabled whenever the device is idle. While
        /// commissioning runs, it uses the same reference exclusions: a reference "XLSS100Y" gives
        /// false, and any other gives true.
        /// </summary>
        private bool CancelAllCommissioningCanExecute()
        {
            //Roof Top buttons / screens handles cancel differently
            if (this.IsBeingCommissioned)
                return !(this.Reference.Contains("LSS100") || this.Reference.Equals("36170-00.REG"));
            else
                return true;
        }

        /// <summary>
        /// Order: cancel this device's run, set the flag that callers can read to see that
        /// everything was cancelled, then close the addressing modal. The cast requires
        /// AddressingModal to be a Window.
        /// </summary>
        private void CancelAllCommissioningExecute()
        {
            this.CancelCommissions();
            this.FlagAllCommissioningCancelled = true;
            ((Window)this.commissioningViewModel.AddressingModal).Close();
        }

        /// <summary>
        /// Cancels the given device's commissioning sequence.
        /// </summary>
        public void CancelCommissions()
        {
            // Does nothing when no source is set, and in that case IsBeingCommissioned is also
            // left unchanged. Cancelling a source that is already cancelled has no further effect.
            if (this.CancellationToken != null)
            {
                this.CancellationToken.Cancel();
                this.IsBeingCommissioned = false;
            }
        }

        #endregion
    }
}
