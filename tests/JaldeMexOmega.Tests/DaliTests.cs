using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JaldeMex.Omega.Services.KnxTopology;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.UI.Dali.Controls;
using JaldeMex.Omega.UI.Dali.Knx;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;
using JaldeMex.Omega.UI.Panels.Domains;
using Knx.Bus.Common;
using Knx.Falcon.Sdk;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// A DALI gateway at 1.1.3 on the simulated bus, its DALI object at index 6, driven through the
	/// gateway helper. Download, upload and the lamps' state pass the gateway's view model, which
	/// holds WPF values (Visibility), so they are not reached here.
	/// </summary>
	[Collection(SimulatedBusFile.Name)]
	public class DaliTests : IDisposable
	{
		private const string Gateway = "1.1.3";
		private const byte DaliObject = 6;

		/// <summary>The bus file holding the gateway; object is the rest of its DALI object's JSON.</summary>
		private static DaliKnxHelper Helper(string obj)
		{
			SimulatedBusFile.Use("{ \"usbInterfaces\": [ { \"name\": \"USB\", \"devicePath\": \"usb-1\", \"manufacturerId\": 1, \"individualAddress\": \"1.1.255\" } ], "
				+ "\"devices\": [ { \"individualAddress\": \"" + Gateway + "\", \"objects\": [ { \"index\": 6, \"type\": 1000, " + obj + " } ] } ] }");
			InterfaceHelper.SelectedInterface = InterfaceHelper.FindInterfaces().Single();
			return DaliKnxHelper.GetInstance(Gateway);
		}

		/// <summary>What the gateway's property holds now, count elements of the size the type gives.</summary>
		private static byte[] Read(byte property, ushort count, PropertyDataType type)
		{
			using (var bus = InterfaceHelper.GetBusFromInterface(InterfaceHelper.SelectedInterface))
			{
				bus.Connect();
				using (var device = bus.OpenDevice((IndividualAddress)Gateway, ConnectionModes.BusMonitor))
				{
					return device.ReadProperty(DaliObject, property, type, 1, count, null);
				}
			}
		}

		public void Dispose()
		{
			DaliKnxHelper.Dispose(Gateway);
			InterfaceHelper.SelectedInterface = null;
		}

		[Fact]
		public async Task NewInstallationWritesCommandOneAndReadsBackTheFoundCount()
		{
			var helper = Helper("\"commandProperties\": [218], \"commandResults\": { \"218\": { \"1\": \"000300\" } }, \"properties\": { \"218\": \"000000\" }");
			var reports = new List<(bool, int)>();

			await helper.NewInstallationAsync(DaliObject, (done, found) => reports.Add((done, found)));

			Assert.Equal((true, 3), reports.Last());
		}

		[Fact]
		public async Task AssigningALampToAGroupWritesCommandFiveAndWaitsForTheGateway()
		{
			var helper = Helper("\"commandProperties\": [218], \"properties\": { \"218\": \"050000\" }");

			await helper.SetSingleDeviceConfigurationAsync(DaliObject, 5, 2);

			Assert.Equal(new byte[] { 0, 5, 2 }, Read(218, 1, PropertyDataType.Generic03));
		}

		[Fact]
		public async Task LampAndGroupCommandsCarryTheirBytes()
		{
			var helper = Helper("\"properties\": { \"218\": \"000000\" }");
			var commands = new (Func<Task>, byte[])[]
			{
				(() => helper.SetLightAsync(DaliObject, 5, 255), new byte[] { 11, 5, 255 }),
				(() => helper.SetLightBlinkingAsync(DaliObject, 5, true), new byte[] { 4, 0x45, 0 }),
				(() => helper.SetLightGroupAsync(DaliObject, 2, false), new byte[] { 8, 2, 0 }),
				(() => helper.SetLightGroupBlinkingAsync(DaliObject, 2, true), new byte[] { 4, 2, 255 }),
				(() => helper.SetLightGroupBlinkingAsync(DaliObject, 2, false), new byte[] { 4, 2, 0 }),
			};

			foreach (var (send, bytes) in commands)
			{
				await send();
				Assert.Equal(bytes, Read(218, 1, PropertyDataType.Generic03));
			}

			// Commands sent at once share the gateway's device, each in turn.
			await Task.WhenAll(Enumerable.Range(0, 20).Select(i => helper.SetLightAsync(DaliObject, (byte)i, 255)));
		}

		[Fact]
		public void AGatewayAddedToAPanelGetsAnAddressAndItsGroupChannelsTakeTheShippedDaliGroupLoad()
		{
			using (var project = new OpenProject())
			{
				OpenProject.LoadShippedCatalog();
				var building = project.Installation.GetBuildings().Single();
				var panel = new Panel(building.CreatePanel("Switchboard 1"));
				// AddActuatorExecute's actuator for the gateway chosen in the add-actuator dialog.
				var gateway = new ActuatorViewModel(panel.DomainPanel, LibraryManager.Catalog.First(p => p.Id == "MTN6725-0001"), panel, null, new ActuatorsUrlConfig()).Actuator;
				var group = DomainDesigner.CreatePowerDevice(building, LibraryManager.PowerProducts.First(p => p.Id == "power.dali-group"), "Hall");
				KnxTopologyManager.RefreshIntegratorTopology();

				// The address the DALI tab reads.
				var smode = (SModeDevice)gateway.PhysicalDevice;
				Assert.Equal("0.0.1", LineDesigner.AddressToString(smode.Line.Address) + "." + smode.Ia);
				Assert.Equal(ConnectabilityStatus.COMPLIANT, PowerDesigner.IsConnectable(group, gateway.Functions[0], false));
			}
		}

		[Fact]
		public void FailureAndPowerBytesAreDecoded()
		{
			Assert.Equal(DaliDeviceFailureState.ECGFailure, DaliKnxHelper.GetFailureState(0x06));
			Assert.Equal(DaliDeviceFailureState.None, DaliKnxHelper.GetFailureState(0x00));
			Assert.Equal(DaliDevicePowerState.On, DaliKnxHelper.GetPowerState(0xFF));
			Assert.Equal(DaliDevicePowerState.None, DaliKnxHelper.GetPowerState(0x80));
		}
	}
}
