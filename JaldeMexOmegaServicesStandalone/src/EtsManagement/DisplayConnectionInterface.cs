/*
 * Holds the settings of one bus connection interface, either USB or Ethernet, as one bindable
 * object. Name, IndividualAddress, Address, Port, UseNat and Server raise a change notification
 * through the base class on every set. The other members are plain auto-properties.
 * EtsManager.LaunchEtsBackgroundApplication reads Type to pick the branch. For Ethernet it then
 * reads IndividualAddress, ConnectionString, MacAddress, IpAddress, Port and UseNat. Otherwise it
 * reads PreferredAddressToOpen, KnxManufacturerId and DevicePath.
 */
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;
using Knx.Falcon.Sdk;
using JaldeMex.Omega.Common.Toolkit;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace JaldeMex.Omega.Services.Standalone.EtsManagement
{
    public class DisplayConnectionInterface : NotifyPropertyChangedBase
    {
        private string name;
        private IndividualAddress individualAddress;
        private string address;
        private ushort port;
        private bool useNat;
        private string server;

        public UsbConnectorParameters UsbConn { get; set; }

        public string Error { get; set; }

        public string DevicePath { get; set; }

        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// Nullable, but a USB launch through EtsManager reads .Value, so it must be set whenever
        /// Type is not "Ethernet" or that launch fails.
        /// </summary>
        public ushort? KnxManufacturerId { get; set; }

        public PhysicalAddress MacAddress { get; set; }

        public IndividualAddress? PreferredAddressToOpen { get; set; }

        /// <summary>
        /// EtsManager compares this with "Ethernet" exactly and case-sensitively; any other value,
        /// including null or "USB", is launched as USB.
        /// </summary>
        public string Type { get; set; }  // USB or Ethernet

        public Bus Bus { get; set; }

        /// <summary>
        /// Only code inside this assembly can set this.
        /// </summary>
        public IPAddress MulticastAddress { get; internal set; }

        public string LocalAddress { get; internal set; }

        public bool IsUserInterface { get; set; }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // The setter raises the notification on every assignment, even when the new value
                // equals the old one.
                OnPropertyChanged("Name");
            }
        }

        public IndividualAddress IndividualAddress
        {
            get
            {
                return individualAddress;
            }
            set
            {
                individualAddress = value;
                OnPropertyChanged("IndividualAddress");
            }
        }

        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
                OnPropertyChanged("Address");
            }
        }

        public ushort Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
                OnPropertyChanged("Port");
            }
        }

        public bool UseNat
        {
            get
            {
                return useNat;
            }
            set
            {
                useNat = value;
                OnPropertyChanged("UseNat");
            }
        }

        public string Server
        {
            get
            {
                return server;
            }
            set
            {
                server = value;
                OnPropertyChanged("Server");
            }
        }

       

        /// <summary>
        /// Passed to the IP tunnelling bus interface as its second argument when an Ethernet launch
        /// is made.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}
