using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.Omega.CommonProtocol;
using JaldeMex.Omega.Configuration;
using Welsaria.Omega.Core.Configuration.Controller;
using Welsaria.Omega.Core.Configuration.Ets;
using Welsaria.Omega.Core.Configuration.Ets.Launcher;
using Welsaria.Omega.Core.Configuration.Ets.Launcher.UserSettings;
using Welsaria.Omega.Core.Configuration.Modbus;
using Welsaria.Omega.Core.Configuration.SMode;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel, so no other test rewrites the
	/// simulated bus file meanwhile.
	/// </summary>
	[Collection(SimulatedBusFile.Name)]
	public class CommissioningBusTests
	{
		[Fact]
		public async Task CommissioningWritesTheAddressOnceTheProgrammingButtonIsPressedThenTheGroupTableOfANewDeviceOnTheSimulatedBusThroughEts()
		{
			// The PM placeholder is replaced by true or false to set the device's programming
			// mode; the rest of the description stays the same.
			string bus = "{ \"usbInterfaces\": [ { \"name\": \"USB\", \"devicePath\": \"usb-1\", \"manufacturerId\": 1, \"individualAddress\": \"1.1.255\" } ], \"devices\": [ { \"individualAddress\": \"15.15.255\", \"maskVersion\": 1968, \"serialNumber\": \"00C8000A0005\", \"programmingMode\": PM } ] }";
			SimulatedBusFile.Use(bus.Replace("PM", "false"));
			var installation = new Installation();
			var building = InstallationDesigner.CreateBuilding(installation, "b");
			var button = new CatalogProduct { Id = "pb", Model = "Push button", BusType = BusType.Knx, Channels = { new Channel { Id = "b1", Type = new ChannelType { Id = "pb", Direction = "Input", Datapoints = { new Datapoint { Id = "Switch", MainCC = new MainCC { DPT = "1.001" } } } } } } };
			var device = DomainDesigner.CreateKnxDevice(building, button, "pb", new Line { Address = 0x11 }, 0, 6);
			var group = new GroupAddress { Address = 0x0801, DatapointId = "Switch", Function = device.GetFunctions().First() };
			installation.GroupAddresses.Add(group);

			// ETS's stand-in, started by the core's launcher on the simulated USB interface.
			var ets = new EtsLauncher("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "ETS5.dll") }, Directory.CreateTempSubdirectory().FullName);
			// The USB interface passed here matches the one in the bus description: address
			// 1.1.255, manufacturer 1, path usb-1.
			ets.StartHiddenEts5(1, "/project=\"p\"", new EtsUsbBusInterface("1.1.255", 1, "usb-1"), "plugin");
			try
			{
				// As KnxDeviceHelper commissions: the address only for an unaddressed device, the
				// parameters unless "address only", never the third flag; a failure applied.
				async Task Commission(bool addressOnly)
				{
					var configurator = new SModeConfigurator(device);
					Assert.True(await configurator.IsReadyAsync());
					try
					{
						// The first flag is true only while the device is Unaddressed, so after
						// IA_WRITTEN the second commission does not write the address again.
						await configurator.ConfigureAsync(device.BusState == BusDeviceBusState.Unaddressed, !addressOnly, false, CancellationToken.None, null);
					}
					catch (DeviceNotFoundException)
					{
						// The failure is recorded on the device before the exception goes on to
						// the assertion.
						configurator.ApplyFailure();
						throw;
					}
					configurator.ApplySuccess();
				}

				// The programming button not yet pressed: the device is not found, then pressed,
				// the next commission writes the address.
				var network = EtsRuntimeNetworkFactory.Create();
				// With programming mode off, no device takes the broadcast address and the
				// configurator reports the device as not found.
				await Assert.ThrowsAsync<DeviceNotFoundException>(() => Commission(true));
				SimulatedBusFile.Use(bus.Replace("PM", "true"));
				await Commission(true);
				// The written address answers, while 0xFFFF, where no device stands, does not.
				Assert.True(await network.PingAsync(0x1106));
				Assert.False(await network.PingAsync(0xFFFF));
				Assert.Equal(BusDeviceBusState.IA_WRITTEN, device.BusState);
				// The group stays unconfigured because an address-only pass skips the parameters.
				Assert.False(group.IsConfigured);

				await Commission(false);
				// Three bytes are read back from the group table: the 1 followed by the group
				// address 0x0801, high byte first.
				Assert.Equal(new byte[] { 1, 0x08, 0x01 }, await network.ReadMemoryAsync(0x1106, SModeConfigurator.GroupTableAddress, 3));
				// 1968 is the mask version given in the bus description.
				Assert.Equal((ushort)1968, ((SModeDevice)device.PhysicalDevice).MaskVersion);
				Assert.True(group.IsConfigured);
				Assert.True(BusDeviceDesigner.IsConfigured(device));
			}
			finally
			{
				ets.Stop();
			}
		}
	}

	[Collection(OpenProject.Name)]
	public class CommissioningModbusTests
	{
		[Fact]
		public void TheShippedModbusProductPlacedInDesignGetsAnAddressItsLineSettingsAndAProfileTheControllerKnows()
		{
			LibraryManager.Clear();
			// Single below requires exactly one Modbus product in the shipped catalog.
			LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
			var building = InstallationDesigner.CreateBuilding(new Installation(), "b");
			var product = LibraryManager.Catalog.Single(p => p.BusType == BusType.Modbus);
			// Design places a product of any other bus through DeviceHelper.CreateDevice (FloorViewModel.AddBusDevice).
			var devices = new[] { DeviceHelper.CreateDevice(building, product, "device", new Line(), 4), DeviceHelper.CreateDevice(building, product, "device", new Line(), 4) };
			var controller = DomainDesigner.CreateBusDevice(building, LibraryManager.Catalog.First(p => p.BusType == BusType.Controller), "controller");

			// Two devices from the same product get slave addresses 1 and 2 in the order they are
			// placed.
			Assert.Equal(new int?[] { 1, 2 }, devices.Select(d => ((ModbusDevice)d.PhysicalDevice).Address));
			Assert.Equal(19200, ModbusDeviceDesigner.FindBestBaudRate(building.Installation));
			Assert.StartsWith("Set the device's Modbus slave address to 2, its line to 19200 baud, parity 2", new ModbusConfigurator(devices[1]).GetInstructionDescription(product.Instructions.Single()));
			// Collects each field's EnumMember value; a field without the attribute yields null.
			var profiles = typeof(NSwag.ModbusDeviceCreateProfile).GetFields().Select(f => f.GetCustomAttribute<EnumMemberAttribute>()?.Value);
			// Every Modbus device the controller reports must have a profile among those names.
			Assert.All(new ControllerConfigurator(controller).GetModbusDevices(), d => Assert.Contains(d.Profile, profiles));
		}
	}
}
