// Stands in for the KNX Falcon SDK: a connection to the KNX bus through one interface of the
// simulated bus (see Knx.Falcon.SimulatedBus).
using System;
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;
using Knx.Bus.Common.Exceptions;
using Knx.Falcon;

namespace Knx.Falcon.Sdk
{
	public class Bus : IDisposable
	{
		private readonly ConnectorParameters parameters;
		private SimulatedBus simulatedBus;
		private object knxInterface;

		public Bus(ConnectorParameters parameters)
		{
			this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
			Network = new BusNetwork(this);
		}

		public event Action<BusConnectionStatus> StateChanged;

		public event Action<GroupValueEventArgs> GroupValueReceived;

		public bool IsConnected { get; private set; }

		public BusNetwork Network { get; }

		public void Connect()
		{
			if (IsConnected)
			{
				return;
			}
			simulatedBus = SimulatedBus.Current;
			knxInterface = simulatedBus.FindInterface(parameters);
			simulatedBus.AddListener(this);
			IsConnected = true;
			StateChanged?.Invoke(BusConnectionStatus.Connected);
		}

		public void Disconnect()
		{
			if (!IsConnected)
			{
				return;
			}
			simulatedBus.RemoveListener(this);
			IsConnected = false;
			StateChanged?.Invoke(BusConnectionStatus.Disconnected);
		}

		public void Dispose()
		{
			Disconnect();
		}

		/// <summary>The interface's own settings; Address is its individual address.</summary>
		public LocalConfiguration GetLocalConfiguration()
		{
			return new LocalConfiguration { Address = ConnectedBus().GetInterfaceAddress(knxInterface) };
		}

		/// <summary>Writes the configuration's address into the interface.</summary>
		public void SetLocalConfiguration(LocalConfiguration configuration)
		{
			ConnectedBus().SetInterfaceAddress(knxInterface, configuration.Address);
		}

		/// <summary>Opens the device at the address; throws NoResponseReceivedException where none stands.</summary>
		public Device OpenDevice(IndividualAddress address, ConnectionModes mode, object options = null)
		{
			var bus = ConnectedBus();
			if (!bus.HasDevice(address))
			{
				throw new NoResponseReceivedException("No device answers at " + address);
			}
			return new Device(bus, address);
		}

		internal SimulatedBus ConnectedBus()
		{
			if (!IsConnected)
			{
				throw new ConnectionException("The bus is not connected");
			}
			return simulatedBus;
		}

		internal void OnGroupValueReceived(GroupValueEventArgs args)
		{
			GroupValueReceived?.Invoke(args);
		}
	}

	public class LocalConfiguration
	{
		public IndividualAddress Address { get; set; }
	}

	public class BusNetwork
	{
		private readonly Bus bus;

		internal BusNetwork(Bus bus)
		{
			this.bus = bus;
		}

		/// <summary>True when a device stands at the address; the simulated devices answer at once.</summary>
		public bool PingIndividualAddress(IndividualAddress address, bool connectionOriented, TimeSpan timeout, object options = null)
		{
			return bus.ConnectedBus().HasDevice(address);
		}

		/// <summary>Broadcasts the address: the device in programming mode takes it.</summary>
		public void WriteIndividualAddress(IndividualAddress newAddress)
		{
			bus.ConnectedBus().WriteIndividualAddress(newAddress);
		}
	}
}
