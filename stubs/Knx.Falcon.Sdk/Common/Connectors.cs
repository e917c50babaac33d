// Stands in for the KNX Falcon SDK: connector parameters and KNXnet/IP discovery.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Knx.Falcon;

namespace Knx.Bus.Common.Configuration
{
	public abstract class ConnectorParameters
	{
	}

	public class UsbConnectorParameters : ConnectorParameters
	{
		public string Name { get; set; }
		public IndividualAddress? PreferredAddressToOpen { get; set; }
		public ushort? KnxManufacturerId { get; set; }
		/// <summary>Null opens the first USB interface.</summary>
		public string DevicePath { get; set; }
	}

	public class KnxIpTunnelingConnectorParameters : ConnectorParameters
	{
		public KnxIpTunnelingConnectorParameters(string host, ushort port, bool nat)
		{
			Host = host;
			Port = port;
			Nat = nat;
		}

		public string Host { get; }
		public ushort Port { get; }
		public bool Nat { get; }
	}
}

namespace Knx.Bus.Common.KnxIp
{
	[Flags]
	public enum AdapterTypes
	{
		None = 0,
		Ethernet = 1,
		Wifi = 2,
		Ppp = 4,
	}

	public class DiscoveryResult
	{
		public string FriendlyName { get; set; }
		public IPAddress IpAddress { get; set; }
		public IndividualAddress IndividualAddress { get; set; }
		public IPAddress MulticastAddress { get; set; }
		public PhysicalAddress MacAddress { get; set; }
		public IPAddress LocalAddress { get; set; }
		public ushort IpPort { get; set; }
	}

	public class DiscoveryProgress
	{
		public DiscoveryResult Info { get; set; }
	}

	/// <summary>
	/// Lists the simulated bus's IP interfaces. They answer at once, so the search ends without
	/// waiting out the timeout.
	/// </summary>
	public class DiscoveryClient
	{
		/// <summary>The simulated interfaces answer on any adapter.</summary>
		public DiscoveryClient(AdapterTypes adapterTypes)
		{
		}

		public IAsyncResult BeginDiscover(TimeSpan timeout, Action<DiscoveryProgress> progress)
		{
			return Task.Run(() =>
			{
				var results = SimulatedBus.Current.DiscoverIpInterfaces();
				foreach (var result in results)
				{
					progress?.Invoke(new DiscoveryProgress { Info = result });
				}
				return results;
			});
		}

		public IEnumerable<DiscoveryResult> EndDiscover(IAsyncResult asyncResult)
		{
			return ((Task<List<DiscoveryResult>>)asyncResult).GetAwaiter().GetResult();
		}
	}
}
