/*
 * Backs the mobile app settings. A command opens the address held in a resource string, and two
 * bindable switches for cloud connectivity and automatic updates both start off and notify only on
 * change.
 */
using System.Diagnostics;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Resources;

namespace JaldeMex.Omega.Services.Controllers
{
    public class MobileAppConfiguration : NotifyPropertyChangedBase
    {
        public ICommand UserGuideOpenCommand { get; set; }

        public MobileAppConfiguration()
        {
            this.UserGuideOpenCommand = new DelegateCommand(this.UserGuideOpenCommandExecute);
        }

        private void UserGuideOpenCommandExecute()
        {
            string conciergeUrl = Resources_Controllers.txtMobileAppUrl;
            // UseShellExecute hands the address to the operating system's shell, which opens it
            // with the default handler. Without it, Process.Start would try to run the text as an
            // executable file and fail.
            var processInfo = new ProcessStartInfo
            {
                FileName = conciergeUrl,
                UseShellExecute = true
            };
            Process.Start(processInfo);
        }

        private bool _cloudConnectivityEnabled;
        public bool CloudConnectivityEnabled
        {
            get => _cloudConnectivityEnabled; set
            {
                if (_cloudConnectivityEnabled != value)
                {
                    _cloudConnectivityEnabled = value;
                    OnPropertyChanged(nameof(CloudConnectivityEnabled));
                }
            }
        }

        private bool _automaticUpdatesEnabled;

        public bool AutomaticUpdatesEnabled
        {
            get => _automaticUpdatesEnabled; set
            {
                if (_automaticUpdatesEnabled != value)
                {
                    _automaticUpdatesEnabled = value;
                    OnPropertyChanged(nameof(AutomaticUpdatesEnabled));
                }
            }
        }
    }
}
