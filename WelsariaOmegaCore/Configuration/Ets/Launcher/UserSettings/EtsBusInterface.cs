/*
 * Describes the bus interface ETS is started with, as either a USB device or a KNXnet/IP tunneling
 * endpoint; both share the individual address held by the base class. Each variant turns its
 * fields two ways: into Knx.Bus connector parameters for opening a connection, and into a flat
 * string-keyed settings map whose "Type" entry ("Usb" or "IpTunneling") tells which variant wrote
 * it.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;

namespace Welsaria.Omega.Core.Configuration.Ets.Launcher.UserSettings
{
    /// <summary>
    /// The bus interface ETS is started with. The launcher writes it into ETS's user settings, and
    /// ETS's runtime network reaches the bus through it.
    /// </summary>
    public abstract class EtsBusInterface
    {
        protected EtsBusInterface(string individualAddress)
        {
            IndividualAddress = individualAddress;
        }

        public string IndividualAddress { get; }

        /// <summary>
        /// Built from the variant's own fields only; the settings map is produced separately by
        /// ToSettings.
        /// </summary>
        internal abstract ConnectorParameters CreateConnectorParameters();

        /// <summary>
        /// Values are stored as they are (ushort and bool boxed as objects), under fixed key names
        /// shared by both variants for "Type" and "IndividualAddress".
        /// </summary>
        internal abstract Dictionary<string, object> ToSettings();
    }

    public class EtsUsbBusInterface : EtsBusInterface
    {
        public EtsUsbBusInterface(string individualAddress, ushort manufacturerId, string devicePath) : base(individualAddress)
        {
            ManufacturerId = manufacturerId;
            DevicePath = devicePath;
        }

        public ushort ManufacturerId { get; }

        public string DevicePath { get; }

        internal override ConnectorParameters CreateConnectorParameters()
        {
            // A null or empty IndividualAddress leaves PreferredAddressToOpen null; any other text
            // is parsed by the IndividualAddress constructor, e.g. "1.1.5".
            return new UsbConnectorParameters
            {
                DevicePath = DevicePath,
                KnxManufacturerId = ManufacturerId,
                PreferredAddressToOpen = string.IsNullOrEmpty(IndividualAddress) ? (IndividualAddress?)null : new IndividualAddress(IndividualAddress)
            };
        }

        internal override Dictionary<string, object> ToSettings()
        {
            return new Dictionary<string, object>
            {
                { "Type", "Usb" },
                { "IndividualAddress", IndividualAddress },
                { "ManufacturerId", ManufacturerId },
                { "DevicePath", DevicePath }
            };
        }
    }

    public class EtsIpTunnelingBusInterface : EtsBusInterface
    {
        public EtsIpTunnelingBusInterface(string individualAddress, string connectionString, PhysicalAddress macAddress, IPAddress ipAddress, ushort port, bool useNat) : base(individualAddress)
        {
            ConnectionString = connectionString;
            MacAddress = macAddress;
            IpAddress = ipAddress;
            Port = port;
            UseNat = useNat;
        }

        public string ConnectionString { get; }

        public PhysicalAddress MacAddress { get; }

        public IPAddress IpAddress { get; }

        public ushort Port { get; }

        public bool UseNat { get; }

        internal override ConnectorParameters CreateConnectorParameters()
        {
            // Only the IP address text, port and NAT flag go to the connector; ConnectionString
            // and MacAddress appear only in the settings map.
            return new KnxIpTunnelingConnectorParameters(IpAddress.ToString(), Port, UseNat);
        }

        internal override Dictionary<string, object> ToSettings()
        {
            // MacAddress and IpAddress are written as their ToString text, or as null entries when
            // unset.
            return new Dictionary<string, object>
            {
                { "Type", "IpTunneling" },
                { "IndividualAddress", IndividualAddress },
                { "ConnectionString", ConnectionString },
                { "MacAddress", MacAddress?.ToString() },
                { "IpAddress", IpAddress?.ToString() },
                { "Port", Port },
                { "UseNat", UseNat }
            };
        }
    }
}
