/*
 * Holds the controller's KNX settings: a bindable address that defaults to 1.1.251 and notifies
 * only on change, and a Mode that is always TP-UART and cannot be set.
 */
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Services.Controllers
{
    public class KnxConfiguration : NotifyPropertyChangedBase
    {
        private string knxAddress = "1.1.251";

        public string KnxAddress
        {
            get { return knxAddress; }
            set { if (value != knxAddress) { knxAddress = value; OnPropertyChanged("KnxAddress"); } }
        }

        public string Mode
        {
            get { return "TP-UART"; }
        }
    }
}
