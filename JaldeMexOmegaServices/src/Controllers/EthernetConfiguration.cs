/*
 * Holds a controller's Ethernet settings as bindable strings plus a protocol value. Each setter
 * raises a change notice only when the new value differs, and GetAllProtocols lists every protocol
 * enum value.
 */
using JaldeMex.Omega.Common.Toolkit;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Services.Controllers
{
    public class EthernetConfiguration : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The address defaults are public constants, so other code can compare against them or
        /// restore them. The DNS fields start at two fixed public resolver addresses.
        /// </summary>
        public const string DefaultIPAddress = "192.168.0.10";
        public const string DefaultNetworkMask = "255.255.255.0";
        public const string DefaultGatewayIP = "192.168.0.254";

        private string ipAddress = DefaultIPAddress;
        private string networkMask = DefaultNetworkMask;
        private string gatewayIP = DefaultGatewayIP;
        private string dns1 = "8.8.8.8";
        private string dns2 = "8.8.4.4";
        /// <summary>
        /// Protocol has no initializer, so it starts at the enum's default value.
        /// </summary>
        private EthernetProtocol protocol;

        public EthernetProtocol Protocol
        {
            get { return this.protocol; }
            set { if (this.protocol != value) { this.protocol = value; OnPropertyChanged("Protocol"); } }
        }

        public string IPAddress
        {
            // Values are kept as plain strings, and no setter checks the address format, so any
            // text is accepted.
            get { return ipAddress; }
            set { if (ipAddress != value) { ipAddress = value; OnPropertyChanged("IPAddress"); } }
        }

        public string NetworkMask
        {
            get { return networkMask; }
            set { if (networkMask != value) { networkMask = value; OnPropertyChanged("NetworkMask"); } }
        }

        public string GatewayIP
        {
            get { return gatewayIP; }
            set { if (gatewayIP != value) { gatewayIP = value; OnPropertyChanged("GatewayIP"); } }
        }

        public string Dns1
        {
            get { return dns1; }
            set { if (dns1 != value) { dns1 = value; OnPropertyChanged("Dns1"); } }
        }

        public string Dns2
        {
            get { return dns2; }
            set { if (this.dns2 != value) { this.dns2 = value; OnPropertyChanged("Dns2"); } }
        }

        public static IEnumerable<EthernetProtocol> GetAllProtocols()
        {
            return System.Enum.GetValues(typeof(EthernetProtocol)).Cast<EthernetProtocol>();
        }
    }
}
