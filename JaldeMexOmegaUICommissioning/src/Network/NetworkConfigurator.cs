/*
 * Finds a local Ethernet adapter that can reach a controller through its device API. If the
 * controller is not reachable as is, each adapter in turn is switched to a fixed static IPv4
 * address with netsh, and the original settings are restored when the controller cannot be reached
 * that way. The adapter that worked keeps the default address and is remembered in
 * ControllerNetwork, together with its original settings captured in a NetworkModel, so
 * ResetNetworkConfiguration can later put them back. Each address change waits ten seconds for the
 * network to settle. WMI is used to rank PCI adapters first and to set DNS servers.
 */
using Newtonsoft.Json;
using NLog;
using NSwag;
using NSwag.Api;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.Omega.UI.Commissioning.Exceptions;

namespace JaldeMex.Omega.UI.Commissioning.Network
{
    public static class NetworkConfigurator
    {
        /// <summary>
        /// The static address, mask and gateway applied to an adapter while probing for the
        /// controller.
        /// </summary>
        private const string DefaultLocalIPAddress = "192.168.0.11";
        private const string DefaultLocalNetworkMask = "255.255.255.0";
        private const string DefaultLocalGateway = "192.168.0.254";
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A snapshot taken before the change. It holds the adapter's original settings, which are
        /// restored on reset or when a later search no longer reaches the controller through it.
        /// </summary>
        public static NetworkModel ControllerNetwork { get; private set; }

        /// <summary>
        /// Tries to reach the controller automatically.
        /// </summary>
        public static async Task<bool> TryFindControllerNetworkInterface(DeviceApi testApi, bool tryDefaultSettings, 
            CancellationToken token, DeviceViewModel device)
        {
            // Returns true when the config endpoint answers. A 401 becomes PasswordException so
            // callers can ask for credentials. Other ApiExceptions return false, and any other
            // exception propagates.
            async Task<bool> PingController()
            {
                try
                {
                    await testApi.DeviceConfigApiGetAsync();

                    return true;
                }
                catch (ApiException e)
                {
                    if (e.StatusCode == 401)
                        throw new PasswordException();
                    return false;
                }
            }

            // Controller may already be reachable
            if (await PingController())
            {
                // Reached without changing any adapter now. Settings kept from an earlier search
                // stay, since that adapter may still hold the default address.
                return true;
            }

            // Without permission to change adapter settings, an unreachable controller ends the
            // search here.
            if (!tryDefaultSettings) return false;
            
            // Configuration was tested on a network interface, reset it
            if (ControllerNetwork != null)
            {
                if (token.IsCancellationRequested)
                    return false;
                
                // The adapter from an earlier search is switched back to the default address,
                // because it may have been restored since then.
                await SetIpByNetwork(ControllerNetwork, token, DefaultLocalIPAddress, DefaultLocalNetworkMask, DefaultLocalGateway);
                
                try
                {
                    token.ThrowIfCancellationRequested();
                    if (await PingController())
                        return true;
                    token.ThrowIfCancellationRequested();
                    // Not reachable through the remembered adapter: its original settings are
                    // restored and it is forgotten before a full scan.
                    await SetIpSettingsByNetwork(ControllerNetwork, token);
                    ControllerNetwork = null;
                }
                catch (PasswordException)
                {
                    throw;
                }
                catch (Exception)
                {
                    // Cancellation and failures end up here too. The original settings are
                    // restored, and the scan below still runs.
                    await SetIpSettingsByNetwork(ControllerNetwork, token);
                    ControllerNetwork = null;
                }
            }
            
            // Find the ethernet interface, try to apply default and ping the controller
            var macAddresses = new List<string>();
            // WMI MAC addresses have their colons removed so they compare equal to
            // PhysicalAddress.ToString(), which has no separators.
            using (var searcher = new ManagementObjectSearcher(
                "Select MACAddress, PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                        macAddresses.Add(mo["MACAddress"].ToString().Replace(":", ""));
                }
            }

            // Only Ethernet adapters that are up are probed, PCI-backed ones first, so they are
            // changed and tested before others.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType == NetworkInterfaceType.Ethernet).OrderBy(c => c, new NetworkInterfaceByMAC(macAddresses));
            
            foreach (var nic in interfaces)
            {
                device.ActionText2 = "Setting configuration of " + nic.Description + "...";
                if (token.IsCancellationRequested)
                    return false;
                // Built before the address change, so it records the settings to restore.
                var tmpNetwork = new NetworkModel(nic);
                await SetIpByNetwork(tmpNetwork, token, DefaultLocalIPAddress, DefaultLocalNetworkMask, DefaultLocalGateway);
                
                try
                {
                    token.ThrowIfCancellationRequested();
                    
                    device.ActionText2 = "Pinging controller via " + nic.Description + "...";

                    if (await PingController())
                    {
                        // The adapter keeps the default address, and the snapshot is kept for
                        // ResetNetworkConfiguration.
                        ControllerNetwork = tmpNetwork;
                        return true;
                    }
                    token.ThrowIfCancellationRequested();
                    device.ActionText2 = "Restoring configuration of " + nic.Description + "...";
                    await SetIpSettingsByNetwork(tmpNetwork, token);
                }
                catch (PasswordException)
                {
                    // A 401 means the controller was reached, so the adapter is kept at the
                    // default address and remembered before the password error propagates.
                    ControllerNetwork = tmpNetwork;
                    throw;
                }
                catch (Exception)
                {
                    // After the restore, the scan moves on to the next adapter.
                    device.ActionText2 = "Restoring configuration of " + nic.Description + "...";
                    await SetIpSettingsByNetwork(tmpNetwork, token);
                }
            }

            // Reached only when no adapter reached the controller. Every probed adapter was
            // restored on the way.
            device.ActionText2 = string.Empty;
            return false;
        }


        /// <summary>
        /// Interfaces whose MAC address belongs to a PCI adapter first
        /// </summary>
        private class NetworkInterfaceByMAC : IComparer<NetworkInterface>
        {
            private readonly List<string> macAddresses;

            public NetworkInterfaceByMAC(List<string> macAddresses)
            {
                this.macAddresses = macAddresses;
            }

            /// <summary>
            /// Adapters whose MAC is in the PCI list sort before the others. Equal cases return 0,
            /// and OrderBy is stable, so ties keep their enumeration order. With an empty list, all
            /// adapters compare equal.
            /// </summary>
            public int Compare(NetworkInterface x, NetworkInterface y)
            {
                if (macAddresses.Count == 0) return 0;
                
                var validX = macAddresses.Contains(x.GetPhysicalAddress().ToString());
                var validY = macAddresses.Contains(y.GetPhysicalAddress().ToString());
                              
                if (validX == validY) return 0;
                return !validX ? 1 : -1;
            }
        }

        /// <summary>
        /// Resets a network's configuration to the one that was stored.
        /// </summary>
        public static async Task ResetNetworkConfiguration(CancellationToken token)
        {
            if(ControllerNetwork != null)
                await SetIpSettingsByNetwork(ControllerNetwork, token);
        }

        /// <summary>
        /// Sets the IP of a given network.
        /// </summary>
        public static async Task SetIpByNetwork(NetworkModel network, CancellationToken token, string ipAddress = "", string subnetMask = "", string gateway = "")
        {
            var instance = network.NetworkInterface;

            // Restore mode: when ipAddress is empty, the address, mask and gateway all come from
            // the stored snapshot. A subnetMask or gateway passed without an ipAddress is ignored.
            var pIp = ipAddress == "" ? network.IpAdddress.ToString() : ipAddress;
            var mask = ipAddress == "" ? network.SubMask.ToString() : subnetMask;
            var gw = ipAddress == "" ? network.GatewayAddress.FirstOrDefault()?.Address.ToString() : gateway;
            
            // netsh is started with the runas verb so the change runs elevated. Verb only takes
            // effect with UseShellExecute set to true.
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo("netsh",
                    "interface ip set address \"" + instance.Name + "\" static "
                    + pIp + " " + mask + " " + gw)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            try
            {
                proc.Start();
                proc.WaitForExit();
                proc.Dispose();
                // A cancelled token makes the delay throw after netsh has already applied the
                // change. That exception is logged and rethrown like any other.
                await Task.Delay(10000, token); // Wait for the network to apply
            }
            catch (Exception e)
            {
                logger.Error("Error while setting Ip on interface " + instance.Name + ", " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Try to restore initial IP settings.
        /// </summary>
        public static async Task SetIpSettingsByNetwork(NetworkModel network, CancellationToken token)
        {
            // An adapter that was on DHCP goes back to DHCP. Otherwise, SetIpByNetwork with no
            // explicit values reapplies the stored static address.
            if (network.IsDhcp)
                await SetDhcpByNetwork(network, token);
            else
                await SetIpByNetwork(network, token);
            // DNS is reapplied after the address in both cases, from the snapshot's first two
            // servers.
            SetDnsByNetwork(network);
        }

        private static async Task SetDhcpByNetwork(NetworkModel network, CancellationToken token)
        {
            var instance = network.NetworkInterface;
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo("netsh",
                    "interface ip set address \"" + instance.Name + "\" dhcp")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            try
            {
                proc.Start();
                proc.WaitForExit();
                proc.Dispose();
                await Task.Delay(10000, token); // Wait for the network to apply
            }
            catch (Exception e)
            {
                logger.Error("Error when activating DHCP on interface " + instance.Name + ", " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets the Dns servers on a given network.
        /// </summary>
        public static void SetDnsByNetwork(NetworkModel network)
        {
            var dnsString = ComputeDnsServers(network.PreferedDns?.ToString(), network.SecondaryDns?.ToString());

            using var mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            using var moc = mc.GetInstances();
            // Picks the IP-enabled WMI adapter configurations whose Caption equals the interface
            // name.
            foreach (var managementObject in moc.Cast<ManagementObject>().Where(
                         managementObject => (bool)managementObject["IPEnabled"] &&
                                             managementObject["Caption"].Equals(network.NetworkInterface.Name)))
            {
                using var methodParameters = managementObject.GetMethodParameters("SetDNSServerSearchOrder");
                // Splitting turns the joined string back into the server array that
                // SetDNSServerSearchOrder expects. With no servers stored, the array holds one
                // empty string.
                methodParameters["DNSServerSearchOrder"] = dnsString.Split(',');
                managementObject.InvokeMethod("SetDNSServerSearchOrder", methodParameters, null);
            }
        }
        
        private static string ComputeDnsServers(string primary, string secondary)
        {
            var dnsString = string.Empty;
            if (!string.IsNullOrEmpty(primary))
            {
                dnsString += primary;
            }
            if (!string.IsNullOrEmpty(secondary))
            {
                dnsString += "," + secondary;
            }
            return dnsString;
        }
    }
}
