using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Welsaria.Omega.Core.Configuration.Ets;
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
	/// Configures a KNX S-mode device through ETS's runtime network: finds it at its individual
	/// address, then writes its group address table (count, then two bytes per address, at
	/// GroupTableAddress) and its parameter values (one byte each, at ParameterAddress).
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
		/// True when the device answers at its individual address.
		/// </summary>
		public async Task<bool> IsReadyAsync()
		{
			return await EtsRuntimeNetworkFactory.Create().PingAsync(Address);
		}

		public async Task ConfigureAsync(bool withIa, bool withParameters, bool withGroupAddresses, CancellationToken token, IProgress<Tuple<ProgressStep, int>> progress)
		{
			var network = EtsRuntimeNetworkFactory.Create();
			int address = Address;
			progress?.Report(Tuple.Create(ProgressStep.ProgrammingMode, 0));
			if (!await network.PingAsync(address))
			{
				throw new DeviceNotFoundException("Device " + device.Name + " does not answer at " + IndividualAddressExtensions.IaToString(address));
			}
			token.ThrowIfCancellationRequested();
			var smode = (SModeDevice)device.PhysicalDevice;
			smode.MaskVersion = await network.ReadMaskVersionAsync(address);
			if (withIa)
			{
				progress?.Report(Tuple.Create(ProgressStep.IndividualAddress, 30));
				BusDeviceDesigner.SetBusState(device, BusDeviceBusState.IA_WRITTEN, true);
			}
			if (withGroupAddresses)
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

		public void ApplySuccess()
		{
			BusDeviceDesigner.SetBusState(device, BusDeviceBusState.Configured, false);
		}

		public void ApplyFailure()
		{
			BusDeviceDesigner.SetBusState(device, BusDeviceBusState.ToConfigure, false);
		}

		private byte[] ParameterBytes()
		{
			return device.GetFunctions().SelectMany(f => f.GetParameters(false)).Select(p => byte.TryParse(p.Value, out byte b) ? b : (byte)0).ToArray();
		}
	}
}
