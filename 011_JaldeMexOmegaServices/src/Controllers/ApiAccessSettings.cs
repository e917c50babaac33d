using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Services.Controllers
{
    /// <summary>
    /// How the program reaches the controller's REST API. The defaults point at this machine;
    /// the user sets the controller's own address.
    /// </summary>
    public class ApiAccessSettings : NotifyPropertyChangedBase
    {
        private string apiUrl = "http://127.0.0.1:8080/api";
        private string apiUpdateUrl = "http://127.0.0.1:8080/update";
        private string controllerIpAddress = "127.0.0.1";
        private bool isAccessLocked;
        private bool isUsingDefaultSettings = true;
        private bool replaceTouchConfiguration;
        private string remoteAddress = string.Empty;
        private int remotePort = 443;

        public string ApiUrl
        {
            get { return apiUrl; }
            set { if (apiUrl != value) { apiUrl = value; OnPropertyChanged("ApiUrl"); } }
        }

        public string ApiUpdateUrl
        {
            get { return apiUpdateUrl; }
            set { if (apiUpdateUrl != value) { apiUpdateUrl = value; OnPropertyChanged("ApiUpdateUrl"); } }
        }

        public string ControllerIpAddress
        {
            get { return controllerIpAddress; }
            set { if (controllerIpAddress != value) { controllerIpAddress = value; OnPropertyChanged("ControllerIpAddress"); } }
        }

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
