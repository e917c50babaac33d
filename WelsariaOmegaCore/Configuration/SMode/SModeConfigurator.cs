using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Welsaria.Omega.Core.Configuration.Ets;
using Welsaria.Omega.Core.Configuration.Ets.Launcher;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Configuration.SMode
{
	/// <summary>
	/// Kind of product a commissioning list entry stands for.
	/// </summary>
	public enum ProductType
	{
		Load,
		Power,
		BusDevice
	}

	/// <summary>
	/// Configures a KNX S-mode device through ETS's runtime network: writes its individual address
	/// to the device in programming mode (withIa) and finds it there, then writes its group address
	/// table (count, then two bytes per address, at GroupTableAddress; with the parameters or on its
	/// own with withGroupAddresses) and its parameter values (one byte each, at ParameterAddress).
	/// </summary>
	public class SModeConfigurator
	{
		public enum ProgressStep
		{
			ProgrammingMode,
			IndividualAddress,
			Configuration,
			Unload,
			Done
		}

		public const ushort GroupTableAddress = 0x0116;
		public const ushort ParameterAddress = 0x4000;
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private readonly BusDevice device;
		private bool addressOnly;

		public SModeConfigurator(BusDevice device)
		{
			this.device = device;
		}

		private int Address
		{
			get
			{
				var ia = (device.PhysicalDevice as SModeDevice)?.IndividualAddress;
				if (ia == null)
				{
					throw new DeviceNotFoundException("Device " + device.Name + " has no individual address");
				}
				return ia.Value;
			}
		}

		/// <summary>
		/// True when ETS runs with its bus interface, so its runtime network can reach the device
		/// (a new device answers only once its address is written).
		/// </summary>
		public Task<bool> IsReadyAsync()
		{
			return Task.FromResult(EtsLauncher.Current != null && EtsLauncher.Current.IsRunning);
		}

		public async Task ConfigureAsync(bool withIa, bool withParameters, bool withGroupAddresses, CancellationToken token, IProgress<Tuple<ProgressStep, int>> progress)
		{
			var network = EtsRuntimeNetworkFactory.Create();
			int address = Address;
			addressOnly = !withParameters && !withGroupAddresses;
			progress?.Report(Tuple.Create(ProgressStep.ProgrammingMode, 0));
			if (withIa)
			{
				progress?.Report(Tuple.Create(ProgressStep.IndividualAddress, 30));
				await network.WriteIndividualAddressAsync(address);
			}
			if (!await network.PingAsync(address))
			{
				throw new DeviceNotFoundException("Device " + device.Name + " does not answer at " + IndividualAddressExtensions.IaToString(address));
			}
			if (withIa)
			{
				BusDeviceDesigner.SetBusState(device, BusDeviceBusState.IA_WRITTEN, true);
			}
			token.ThrowIfCancellationRequested();
			var smode = (SModeDevice)device.PhysicalDevice;
			smode.MaskVersion = await network.ReadMaskVersionAsync(address);
			if (withParameters || withGroupAddresses)
			{
				token.ThrowIfCancellationRequested();
				progress?.Report(Tuple.Create(ProgressStep.Configuration, 50));
				var addresses = device.GetGroupAddresses().Select(g => g.Address).Distinct().OrderBy(a => a).ToList();
				var table = new List<byte> { (byte)addresses.Count };
				addresses.ForEach(a => table.AddRange(new[] { (byte)(a >> 8), (byte)a }));
				await network.WriteMemoryAsync(address, GroupTableAddress, table.ToArray());
				device.GetGroupAddresses().ToList().ForEach(g => g.IsConfigured = true);
			}
			if (withParameters)
			{
				token.ThrowIfCancellationRequested();
				progress?.Report(Tuple.Create(ProgressStep.Configuration, 75));
				await network.WriteMemoryAsync(address, ParameterAddress, ParameterBytes());
			}
			progress?.Report(Tuple.Create(ProgressStep.Done, 100));
			logger.Info("Device " + device.Name + " configured at " + IndividualAddressExtensions.IaToString(address));
		}

		/// <summary>
		/// Configures the device for a test: its address and group addresses, no parameters;
		/// clearProject first unloads what the device held.
		/// </summary>
		public async Task ConfigureForTestingAsync(CancellationToken token, IProgress<Tuple<ProgressStep, int>> progress, bool withIa, bool clearProject)
		{
			if (clearProject)
			{
				await UnloadAsync(false, token, progress);
			}
			await ConfigureAsync(withIa, false, true, token, progress);
		}

		/// <summary>
		/// Empties the device's group address table (and its parameters unless onlyAddresses).
		/// </summary>
		public async Task UnloadAsync(bool onlyAddresses, CancellationToken token, IProgress<Tuple<ProgressStep, int>> progress)
		{
			var network = EtsRuntimeNetworkFactory.Create();
			progress?.Report(Tuple.Create(ProgressStep.Unload, 0));
			await network.WriteMemoryAsync(Address, GroupTableAddress, new byte[] { 0 });
			if (!onlyAddresses)
			{
				await network.WriteMemoryAsync(Address, ParameterAddress, new byte[ParameterBytes().Length]);
			}
			device.GetGroupAddresses().ToList().ForEach(g => g.IsConfigured = false);
			progress?.Report(Tuple.Create(ProgressStep.Done, 100));
		}

		/// <summary>
		/// Configured, or IA_WRITTEN when the last configuration wrote only the address.
		/// </summary>
		public void ApplySuccess()
		{
			BusDeviceDesigner.SetBusState(device, addressOnly ? BusDeviceBusState.IA_WRITTEN : BusDeviceBusState.Configured, false);
		}

		/// <summary>
		/// ToConfigure, or left unaddressed when no address was written (no device was in
		/// programming mode), so the next commissioning writes it again.
		/// </summary>
		public void ApplyFailure()
		{
			if (device.BusState != BusDeviceBusState.Unaddressed)
			{
				BusDeviceDesigner.SetBusState(device, BusDeviceBusState.ToConfigure, false);
			}
		}

		private byte[] ParameterBytes()
		{
			return device.GetFunctions().SelectMany(f => f.GetParameters(false)).Select(p => byte.TryParse(p.Value, out byte b) ? b : (byte)0).ToArray();
		}
	}
}
