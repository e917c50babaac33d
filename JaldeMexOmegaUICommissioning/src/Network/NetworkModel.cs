/*
 * Captures an adapter's IPv4 settings at construction so NetworkConfigurator can restore them
 * after changing the adapter. The static address, mask and gateways are recorded only when DHCP is
 * off. Up to two DNS servers are recorded in either case.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace JaldeMex.Omega.UI.Commissioning.Network
{
    public class NetworkModel
    {
        public NetworkInterface NetworkInterface { get; set; }
        public IPAddress PreferedDns { get; set; }
        public IPAddress SecondaryDns { get; set; }
        public GatewayIPAddressInformationCollection GatewayAddress { get; set; }
        public IPAddress SubMask { get; set; }
        public IPAddress IpAdddress { get; set; }
        public bool IsDhcp { get; set; }

        public NetworkModel(NetworkInterface networkInterface)
        {
            NetworkInterface = networkInterface;
            var ipProperties = networkInterface.GetIPProperties();
            var properties = ipProperties.GetIPv4Properties();

            IsDhcp = properties.IsDhcpEnabled;

            // On DHCP these stay null, and restoring uses DHCP instead. When an adapter has
            // several IPv4 addresses, the last one in the list is kept.
            if (!IsDhcp && ipProperties.UnicastAddresses != null)
            {
                foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        GatewayAddress = ipProperties.GatewayAddresses;
                        SubMask = address.IPv4Mask;
                        IpAdddress = address.Address;
                    }
                }
            }
            // Only the first two DNS servers are kept. Any missing one is null, and
            // ComputeDnsServers skips it.
            PreferedDns = ipProperties.DnsAddresses.Count > 0 ? ipProperties.DnsAddresses[0] : null;
            SecondaryDns = ipProperties.DnsAddresses.Count > 1 ? ipProperties.DnsAddresses[1] : null;
        }

        /// <summary>
        /// Delegates to object, so hashing stays based on the instance.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();
    }
}
