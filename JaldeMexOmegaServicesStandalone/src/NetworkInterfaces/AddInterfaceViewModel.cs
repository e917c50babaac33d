/*
 * Backs the dialog for entering or editing a KNX IP tunneling interface. It holds the form fields,
 * validates them through IDataErrorInfo, can try a live tunneling connection, and reports OK or
 * Cancel to its caller. Validation errors collect in Messages, keyed by field name, and IsValid
 * lets the OK and test commands run only while that dictionary is empty. The caller must set
 * CloseModal before either button runs, then read ButtonResult and the field values once the
 * dialog closes. IpAddress caches the address behind Server: a change of Server clears it, and
 * validation, a connection test or OK fills it again.
 */
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;
using Knx.Falcon.Sdk;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.Services.Standalone.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace JaldeMex.Omega.Services.Standalone.NetworkInterfaces
{
    public class AddInterfaceViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private const string HostnameRegex = @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$";
        private const string DefaultPort = "3671";
        /// <summary>
        /// The entry being edited; the parameterless constructor used for adding leaves it null.
        /// </summary>
        public readonly DisplayConnectionInterface ConnectionInterface;
        public DialogButtonResult ButtonResult { get; set; }
        public Action CloseModal { get; set; }

        public IPAddress IpAddress { get; set; }

        private string name;
        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        private string server;

        public string Server
        {
            get => this.server;
            set
            {
                // Only a real change drops the cached address, so OK or a test resolves the new
                // name instead of reusing the old address; setting the same text again keeps it.
                if (this.server != value)
                {
                    this.IpAddress = null;
                }
                this.server = value;
                this.OnPropertyChanged(nameof(Server));
            }
        }

        private string individualAddress;

        public string IndividualAddress
        {
            get => this.individualAddress;
            set
            {
                this.individualAddress = value;
                this.OnPropertyChanged(nameof(IndividualAddress));
            }
        }

        private string port;

        public string Port
        {
            get => this.port;
            set
            {
                this.port = value;
                this.OnPropertyChanged(nameof(Port));
            }
        }

        private bool useNat;

        public bool UseNat
        {
            get => this.useNat;
            set
            {
                this.useNat = value;
                this.OnPropertyChanged(nameof(UseNat));
            }
        }

        private bool isTesting;

        public bool IsTesting
        {
            get => this.isTesting;
            set
            {
                this.isTesting = value;
                this.OnPropertyChanged(nameof(IsTesting));
            }
        }

        private string testResult;

        public string TestResult
        {
            get => this.testResult;
            set
            {
                this.testResult = value;
                this.OnPropertyChanged(nameof(TestResult));
            }
        }

        private bool testSucceeded;

        public bool TestSucceeded
        {
            get => this.testSucceeded;
            set
            {
                this.testSucceeded = value;
                this.OnPropertyChanged(nameof(TestSucceeded));
            }
        }

        private ICommand testConnectionCommand;

        /// <summary>
        /// Created on first access and reused; it is enabled only while no test runs and the form
        /// is valid.
        /// </summary>
        public ICommand TestConnectionCommand => this.testConnectionCommand ?? (this.testConnectionCommand = new DelegateCommand(this.TestConnectionExecute, this.TestConnectionCanExecute));

        private bool TestConnectionCanExecute()
        {
            return !IsTesting && IsValid();
        }

        private void TestConnectionExecute()
        {
            TestConnectionAsync();
        }

        /// <summary>
        /// Runs the probe on a worker task and awaits it, so the dialog stays responsive; every
        /// outcome resets IsTesting so the test can run again.
        /// </summary>
        private async void TestConnectionAsync()
        {
            IsTesting = true;
            TestResult = string.Empty;
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // An IP literal is used as it is; otherwise the name is looked up and the
                    // first address returned is taken, and that address stays cached for OK.
                    bool parsed = IPAddress.TryParse(Server, out var currentIpAddress);
                    this.IpAddress = parsed ? currentIpAddress : Dns.GetHostAddresses(Server)[0];
                    // The bus lives only for this block, so success means Connect returned without
                    // throwing.
                    using (var bus = new Bus(new KnxIpTunnelingConnectorParameters(this.IpAddress.ToString(),
                        ushort.Parse(Port), this.UseNat)))
                    {
                        bus.Connect();
                        TestSucceeded = true;
                        IsTesting = false;
                        TestResult = Resources_StandAlone.txtInterfaceConnectionSuccess;
                    }
                }
                catch (SocketException)
                {
                    // Dns.GetHostAddresses throws SocketException when a name cannot be resolved,
                    // so this branch reports a lookup failure.
                    TestSucceeded = false;
                    IsTesting = false;
                    TestResult = Resources_StandAlone.txtInterfaceDnsResolutionFail;
                }
                catch (Exception)
                {
                    // Any other exception, such as a Port that ushort.Parse rejects or a host with
                    // no addresses, counts as a failed connection.
                    TestSucceeded = false;
                    IsTesting = false;
                    TestResult = Resources_StandAlone.txtInterfaceConnectionFail;
                }
            });
        }

        private ICommand okCommand;

        /// <summary>
        /// OK uses the same IsValid check as the test command, but does not wait for a running
        /// test.
        /// </summary>
        public ICommand OkCommand => this.okCommand ?? (this.okCommand = new DelegateCommand(this.OkExecute, this.IsValid));

        private ICommand cancelCommand;

        public ICommand CancelCommand => this.cancelCommand ?? (this.cancelCommand = new DelegateCommand(this.CancelExecute));

        private void OkExecute()
        {
            // A hostname that validation accepted but no test resolved leaves IpAddress null, so
            // it is looked up here; on failure an error dialog appears, ButtonResult is not
            // changed and the dialog stays open.
            if (IpAddress == null)
            {
                try
                {
                    this.IpAddress = Dns.GetHostAddresses(Server)[0];
                }
                catch (Exception)
                {
                    ModalDialogWindow.ShowModalDialog(
                        Application.Current.MainWindow,
                        string.Format(Resources_StandAlone.txtInterfaceDnsResolutionError, Server),
                        true,
                        Resources_StandAlone.errorModalTitle,
                        DialogButtons.OK,
                        DialogIcon.Error
                    );
                    return;
                }
            }

            // ButtonResult must be set before CloseModal, because the caller reads it right after
            // the dialog returns.
            ButtonResult = DialogButtonResult.OK;
            CloseModal();
        }

        private void CancelExecute()
        {
            ButtonResult = DialogButtonResult.Cancel;
            CloseModal();
        }

        /// <summary>
        /// Edit form: Server falls back to Address when the entry has no server name, and IpAddress
        /// is assigned after Server so the Server setter cannot clear it again.
        /// </summary>
        public AddInterfaceViewModel(DisplayConnectionInterface connectionInterface)
        {
            ConnectionInterface = connectionInterface;
            this.Name = connectionInterface.Name;
            this.Server = connectionInterface.Server ?? connectionInterface.Address;
            this.IpAddress = connectionInterface.IpAddress;
            this.IndividualAddress = (string)connectionInterface.IndividualAddress;
            this.Port = connectionInterface.Port.ToString();
            this.UseNat = connectionInterface.UseNat;
            this.Messages = new Dictionary<string, string>();
            this.IsTesting = false;
            this.TestResult = string.Empty;
            // Cancel is the default, so closing the window any other way reads as cancel.
            ButtonResult = DialogButtonResult.Cancel;
        }

        public AddInterfaceViewModel()
        {
            // Add form: only the standard KNXnet/IP port 3671 is prefilled, and Server stays blank
            // so IsValid fails until it is entered.
            this.Port = DefaultPort;
            this.Messages = new Dictionary<string, string>();
            this.IsTesting = false;
            this.TestResult = string.Empty;
            ButtonResult = DialogButtonResult.Cancel;
        }

        /// <summary>
        /// Called with a property name; besides returning the message, each case updates Messages
        /// so IsValid and Message reflect the latest check. Names other than these three return an
        /// empty string and leave Messages untouched.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                switch (columnName)
                {
                    case nameof(IndividualAddress):
                        // The individual address is optional: blank text clears any earlier error.
                        if (string.IsNullOrWhiteSpace(IndividualAddress))
                        {
                            RemoveErrorMessage(nameof(IndividualAddress));
                            break;
                        }
                        if (!KnxHelper.IsValidIndividualAddress(IndividualAddress))
                        {
                            result = Resources_StandAlone.txtInterfaceValidationIndividualAddress;
                            AddErrorMessage(nameof(IndividualAddress), result);
                        }
                        else
                        {
                            RemoveErrorMessage(nameof(IndividualAddress));
                        }
                        break;

                    case nameof(Server):
                        var isIpAddress = IPAddress.TryParse(Server, out var ipAddress);
                        var isHostname = Server != null && Regex.Match(Server, HostnameRegex).Success;
                        if (isIpAddress)
                        {
                            this.IpAddress = ipAddress;
                        }

                        if (isIpAddress || isHostname)
                        {
                            RemoveErrorMessage(nameof(Server));
                        }
                        else
                        {
                            result = Resources_StandAlone.txtInterfaceValidationIpAddress;
                            AddErrorMessage(nameof(Server), result);
                        }

                        break;

                    case nameof(Port):
                        // Any whole number from 0 to 65535 passes; "70000" or "abc" fail.
                        if (!ushort.TryParse(Port, out _))
                        {
                            result = Resources_StandAlone.txtInterfaceValidationPort;
                            AddErrorMessage(nameof(Port), result);
                        }
                        else
                        {
                            RemoveErrorMessage(nameof(Port));
                        }
                        break;
                }
                return result;
            }
        }

        public string Error { get; }

        public Dictionary<string, string> Messages { get; }

        /// <summary>
        /// Shows only the first entry of the dictionary, or an empty string when there is none.
        /// </summary>
        public string Message =>
            Messages != null && Messages.Any() ? Messages.FirstOrDefault().Value : string.Empty;

        public bool IsValid()
        {
            // A blank Server or Port fails even without a recorded error, which covers the add
            // form before any field was validated.
            return !Messages.Any() && !string.IsNullOrWhiteSpace(Server) && !string.IsNullOrWhiteSpace(Port);
        }

        private void AddErrorMessage(string field, string error)
        {
            // An existing error for the field keeps its first text; both notifications are raised
            // every time, even when nothing changed, so bound views read Message again.
            if (!Messages.ContainsKey(field))
            {
                Messages.Add(field, error);
            }

            OnPropertyChanged(nameof(Messages));
            OnPropertyChanged(nameof(Message));
        }

        private void RemoveErrorMessage(string field)
        {
            // Removing a field that has no error is harmless, and the notifications still fire.
            if (Messages.ContainsKey(field))
            {
                Messages.Remove(field);
            }

            OnPropertyChanged(nameof(Messages));
            OnPropertyChanged(nameof(Message));
        }
    }
}
