/*
 * Each test reloads the shipped catalog and builds panels in a fresh building. It works through
 * the core designers and, where they load, the Panel and actuator view models, then reads the
 * result back from the core model: which devices stay in the building, which channel type each
 * load gets, and extension positions and names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;
using JaldeMex.Omega.UI.Panels.ActuatorModal;
using JaldeMex.Omega.UI.Panels.Domains;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Panels (001) through the core and 001's Panel and actuator view models, with the shipped
	/// catalog. ActuatorsConfigurationViewModel holds WPF values (Visibility) and a load's view model
	/// its icon (ImageSource): neither loads here, so the view model's steps are replayed on what
	/// they call, and panels are rebuilt without loads.
	/// </summary>
	[Collection(OpenProject.Name)]
	public class PanelsTests
	{
		/// <summary>
		/// The library is reset on every call, so each test starts from the shipped catalog
		/// whatever an earlier test loaded. The building belongs to an in-memory Installation, not
		/// to the open project file.
		/// </summary>
		private static Domain NewBuilding()
		{
			OpenProject.LoadShippedCatalog();
			return InstallationDesigner.CreateBuilding(new Installation(), "Building");
		}

		/// <summary>
		/// First throws InvalidOperationException when no product has the id.
		/// </summary>
		private static CatalogProduct Device(string id)
		{
			return LibraryManager.Catalog.First(p => p.Id == id);
		}

		private static PowerDevice Load(Domain domain, string id, string name)
		{
			return DomainDesigner.CreatePowerDevice(domain, LibraryManager.PowerProducts.First(p => p.Id == id), name);
		}

		/// <summary>
		/// AddDeviceToActuator's wiring of a load to a channel.
		/// </summary>
		private static void Wire(Domain panel, PowerDevice load, IFunction function)
		{
			// The load is assigned to the panel before any connection is made. Each call creates
			// its own connector, which links the load and the channel.
			PowerDesigner.SetPanel(load, panel);
			var connector = PanelDesigner.CreatePanelConnector(panel);
			PanelDesigner.CreateConnection(connector, load, null);
			PanelDesigner.CreateConnection(connector, function, null);
		}

		[Fact]
		public void ANewPanelIsNamedAfterItsNumberAndDeletingItKeepsPowerSupplyAndCouplers()
		{
			var building = NewBuilding();
			var installation = (Installation)building.GetRoot();
			// A Panel built from just the number 6 already has the name "Switchboard 6", which the
			// core panel is then created with.
			var panel = new Panel(null, 6);
			panel.DomainPanel = building.CreatePanel(panel.PanelName);
			var supply = DomainDesigner.CreateBusDevice(panel.DomainPanel, Device("MTN693003"), "supply");
			var coupler = DomainDesigner.CreateBusDevice(panel.DomainPanel, Device("optimus.coupler.ip"), "coupler");
			DomainDesigner.CreateBusDevice(panel.DomainPanel, Device("optimus.master.switch"), "master");
			Assert.Equal("Switchboard 6", installation.GetPanels().Single().Name);

			// DeletePanelExecute: power supplies and Light couplers to the first building, then the panel goes.
			foreach (var branch in panel.DomainPanel.GetBusDevices(BusType.PowerSupply).Concat(panel.DomainPanel.GetBusDevices(BusType.Light).Where(d => d.IsLineCoupler() || d.IsIpCoupler())).ToList())
			{
				// The devices are moved out of the panel while the panel is being emptied, hence
				// the ToList before the loop. The master is not moved, so it goes with the panel
				// and the building keeps only the supply and the coupler, in that order.
				installation.GetBuildings().First().MoveDevice(branch);
			}
			building.DeleteChild(panel.DomainPanel);

			Assert.Empty(installation.GetPanels());
			Assert.Equal(new[] { supply, coupler }, building.GetBusDevices());
		}

		[Fact]
		public void SemiAutomaticCompositionAddsAMasterPerLoadKindAndLeavesOtherLoadsUnconnected()
		{
			var building = NewBuilding();
			var floor = DomainDesigner.CreateChild(building, "Floor", null);
			var panel = building.CreatePanel("Switchboard 1");
			var loads = new List<PowerDevice> { Load(floor, "LOAD-LIGHT", "l1"), Load(floor, "LOAD-LIGHT", "l2"), Load(floor, "LOAD-LIGHT-DIM", "d1"), Load(floor, "LOAD-BLIND", "b1") };
			loads.ForEach(l => PowerDesigner.SetPanel(l, panel));

			// AddSemiAutomaticActuatorsForSelectedPanel's builder (Panel.UpdatePanelFromCore on wired
			// loads makes their icons, a WPF type, so the result is read from the core).
			var builder = new PanelBuilder(panel, new PanelBuilderPreferences { Spares = { ["Switching"] = 1 } });
			// With these four product ids excluded, the builder is expected to create exactly one
			// switch master and one dim master.
			builder.ExcludedCatalogProducts = builder.ExcludedCatalogProducts.Concat(new[] { "MTN6725-0004", "MEG6725-0004", "MTN6725-0003", "MEG6725-0003" }).ToList();
			builder.Compose(loads, CancellationToken.None, new PanelCompositionProgress());

			// The two plain lights share the switch master's channel type, and the dimmable light
			// gets the dim one. The blind gets null because no master with a matching channel was
			// created, and it is the single load left with no connected function.
			Assert.Equal(new[] { "optimus.master.switch", "optimus.master.dim" }, builder.CreatedDevices.Select(d => d.ProductId));
			Assert.Equal(new[] { "optimus.switch", "optimus.switch", "optimus.dim", null }, loads.Select(l => l.ConnectedChannel?.Channel.Type.Id));
			Assert.Single(panel.GetAssociatedPowerDevices(), l => l.GetConnectedFunctions().Count == 0);
		}

		[Fact]
		public void ExtensionsGoOnTheirMastersOnlyTheLastIsDeletableAndAMasterTakesThem()
		{
			var building = NewBuilding();
			var panel = new Panel(building.CreatePanel("Switchboard 1"));
			var config = new ActuatorsUrlConfig();
			var switchMaster = new ActuatorViewModel(panel.DomainPanel, Device("optimus.master.switch"), panel, null, config);
			var dimMaster = new ActuatorViewModel(panel.DomainPanel, Device("optimus.master.dim"), panel, null, config);
			var actuators = new[] { switchMaster, dimMaster };

			// AddActuatorExecute's master ids for a dim and a switch extension.
			Assert.Equal(new[] { dimMaster }, new MasterActuatorsViewModel(actuators, new[] { "optimus.master.dim" }).MasterActuators);
			Assert.Equal(actuators, new MasterActuatorsViewModel(actuators, new[] { "optimus.master.switch", "optimus.master.dim" }).MasterActuators);

			var first = new ActuatorViewModel(panel.DomainPanel, Device("optimus.extension.dim"), panel, dimMaster, config);
			var second = new ActuatorViewModel(panel.DomainPanel, Device("optimus.extension.dim"), panel, dimMaster, config);
			// The repaired name is the master's name, a dash and the position: the second
			// extension on "Dim actuator master 1" becomes "Dim actuator master 1 - 2".
			second.RepairExtensionActuatorName();
			Assert.Equal("Dim actuator master 1 - 2", second.ActuatorName);

			// DeleteActuatorExecute deletes an extension only at the last position.
			int count = dimMaster.Actuator.GetExtensions().Count;
			Assert.NotEqual(count, ((ExtensionDevice)first.Actuator.PhysicalDevice).Position);
			Assert.Equal(count, ((ExtensionDevice)second.Actuator.PhysicalDevice).Position);

			// Deleting the dim master with true also removes its extensions, leaving only the
			// switch master in the panel.
			panel.DomainPanel.DeleteDevice(dimMaster.Actuator, true);
			Assert.Equal(new[] { switchMaster.Actuator }, panel.DomainPanel.GetBusDevices());
		}

		[Fact]
		public void UpdatePanelFromCoreRebuildsActuatorsWithExtensionsNamedAfterTheirMaster()
		{
			var building = NewBuilding();
			var domainPanel = building.CreatePanel("Switchboard 1");
			var master = DomainDesigner.CreateBusDevice(domainPanel, Device("optimus.master.switch"), "Main");
			DomainDesigner.CreateExtensionDevice(domainPanel, Device("optimus.extension.switch"), "x", master, new ActivationProcessor());
			DomainDesigner.CreateBusDevice(domainPanel, Device("MTN693003"), "supply");
			DomainDesigner.CreateBusDevice(domainPanel, Device("optimus.coupler.line"), "coupler");

			var panel = new Panel(domainPanel);
			// The rebuilt list holds the master, its extension named "Main - 1" after the master,
			// and the supply; the line coupler gets no actuator.
			panel.UpdatePanelFromCore(false);

			Assert.Equal(new[] { "Main", "Main - 1", "supply" }, panel.Actuators.Select(a => a.ActuatorName));
			Assert.Same(panel.Actuators[0], panel.Actuators[1].MasterActuatorViewModel);
			// The extension's four channels are the same objects as the last four in the master's
			// channel list.
			Assert.Equal(4, panel.Actuators[1].ChannelList.Count);
			// The master shows its extension's channels as the extension's own objects.
			Assert.Equal(panel.Actuators[1].ChannelList, panel.Actuators[0].ChannelList.TakeLast(4));
		}

		[Fact]
		public void ResettingAPanelReturnsItsWiredAndWaitingLoads()
		{
			var building = NewBuilding();
			var floor = DomainDesigner.CreateChild(building, "Floor", null);
			var panel = building.CreatePanel("Switchboard 1");
			var master = DomainDesigner.CreateBusDevice(panel, Device("optimus.master.switch"), "master");
			var wired = Load(floor, "LOAD-LIGHT", "wired");
			var waiting = Load(floor, "LOAD-LIGHT", "waiting");
			Wire(panel, wired, master.Functions[0]);
			PowerDesigner.SetPanel(waiting, panel);

			// Reset panel and reset all end in DeletePanelDevices' DeleteChild of the panel.
			building.DeleteChild(panel);

			// Deleting the panel clears the panel and the channel for the wired load and the
			// waiting load alike, and both stay on the floor in order.
			Assert.All(new[] { wired, waiting }, l => Assert.True(l.Panel == null && l.ConnectedChannel == null));
			Assert.Equal(new[] { wired, waiting }, floor.GetPowerDevices());
		}

		[Fact]
		public void ADropOnAChannelInUseIsConnectableSoTheViewDisplacesOrSwaps()
		{
			var building = NewBuilding();
			var panel = building.CreatePanel("Switchboard 1");
			var master = DomainDesigner.CreateBusDevice(panel, Device("optimus.master.switch"), "master");
			Wire(panel, Load(building, "LOAD-LIGHT", "on the channel"), master.Functions[0]);

			// Thumb_Drop's check before RemoveChannelFromSource displaces or swaps the load there.
			Assert.Equal(ConnectabilityStatus.COMPLIANT, PowerDesigner.IsConnectable(Load(building, "LOAD-LIGHT", "dropped"), master.Functions[0], false));
		}
	}
}
