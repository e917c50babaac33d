using JaldeMex.Omega.Common.Toolkit;
using Newtonsoft.Json;

namespace JaldeMex.Omega.Services.Controllers
{
    /// <summary>
    /// How the program reaches the controller's REST API: over https, by default at the
    /// controller's Ethernet address (its settings in the Panels screen), else at the remote
    /// address and port (the Ethernet address while no remote address is set).
    /// </summary>
    public class ApiAccessSettings : NotifyPropertyChangedBase
    {
        private bool isAccessLocked;
        private bool isUsingDefaultSettings = true;
        private bool replaceTouchConfiguration;
        private string remoteAddress;
        private int remotePort = 443;

        /// <summary>
        /// The controller's Ethernet settings, whose address the default settings reach; the
        /// controller holding these settings sets it.
        /// </summary>
        [JsonIgnore]
        public EthernetConfiguration EthernetConfiguration { get; set; }

        [JsonIgnore]
        public string ApiUrl => "https://" + ControllerIpAddress + "/api";

        [JsonIgnore]
        public string ApiUpdateUrl => ApiUrl + "/update";

        /// <summary>
        /// Host the raw https calls go to, with ":port" unless the port is 443.
        /// </summary>
        [JsonIgnore]
        public string ControllerIpAddress => IsUsingDefaultSettings || string.IsNullOrEmpty(RemoteAddress)
            ? EthernetConfiguration?.IPAddress
            : RemoteAddress + (RemotePort == 443 ? string.Empty : ":" + RemotePort);

        public bool IsAccessLocked
        {
            get { return isAccessLocked; }
            set { if (isAccessLocked != value) { isAccessLocked = value; OnPropertyChanged("IsAccessLocked"); } }
        }

        public bool IsUsingDefaultSettings
        {
            get { return isUsingDefaultSettings; }
            set { if (isUsingDefaultSettings != value) { isUsingDefaultSettings = value; OnPropertyChanged("IsUsingDefaultSettings"); } }
        }

        public bool ReplaceTouchConfiguration
        {
            get { return replaceTouchConfiguration; }
            set { if (replaceTouchConfiguration != value) { replaceTouchConfiguration = value; OnPropertyChanged("ReplaceTouchConfiguration"); } }
        }

        public string RemoteAddress
        {
            get { return remoteAddress; }
            set { if (remoteAddress != value) { remoteAddress = value; OnPropertyChanged("RemoteAddress"); } }
        }

        public int RemotePort
        {
            get { return remotePort; }
            set { if (remotePort != value) { remotePort = value; OnPropertyChanged("RemotePort"); } }
        }
    }
}
