/*
 * Tests of the core design model. The first test has the panel builder wire three switching loads,
 * plus one spare, to actuators from a catalog that holds only one two-channel actuator. It then
 * checks that a link started from a load accepts only a compatible function. The second test
 * checks that deleting a device through the building also reaches a device held in a child zone.
 * The Type helper gives each channel one "Switch" datapoint with the given DPT and the load types
 * it can drive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	[Collection(OpenProject.Name)]
	public class CoreModelTests
	{
		private static ChannelType Type(string id, string direction, string dpt, params string[] loads)
		{
			// The loads list stays empty for input channels, which drive nothing.
			return new ChannelType { Id = id, Direction = direction, Datapoints = { new Datapoint { Id = "Switch", MainCC = new MainCC { DPT = dpt, Abbrev = "SW" } } }, PowerDeviceTypes = loads.ToList() };
		}

		[Fact]
		public void PanelBuilderAddsAnActuatorAndWiresTheLoadsAndALinkTakesOnlyCompatibleFunctions()
		{
			var installation = new Installation();
			var building = InstallationDesigner.CreateBuilding(installation, "b");
			var panel = building.CreatePanel("p");
			var actuator = new CatalogProduct { Id = "act2", Model = "Switch actuator 2", BusType = BusType.Optimus, Channels = { new Channel { Id = "c1", Type = Type("sw", "Output", "1.001", "Switching") }, new Channel { Id = "c2", Type = Type("sw", "Output", "1.001", "Switching") } } };
			var button = new CatalogProduct { Id = "pb", Model = "Push button", BusType = BusType.Knx, Channels = { new Channel { Id = "b1", Type = Type("pb", "Input", "1.001") } } };
			var sensor = new CatalogProduct { Id = "t", Model = "Temperature", BusType = BusType.Knx, Channels = { new Channel { Id = "t1", Type = Type("t", "Input", "9.001") } } };
			// Clearing the library here and loading a folder with only the actuator leaves the
			// builder just this product to choose from.
			LibraryManager.Clear();
			var light = new Product { Id = "light", PowerDeviceType = PowerDeviceType.Switching, Channels = { new Channel { Id = "p", Type = Type("light", "Output", "1.001") } } };
			var loads = new List<PowerDevice> { DomainDesigner.CreatePowerDevice(building, light, "l1"), DomainDesigner.CreatePowerDevice(building, light, "l2"), DomainDesigner.CreatePowerDevice(building, light, "l3") };
			var folder = System.IO.Directory.CreateTempSubdirectory().FullName;
			System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "devices.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new[] { actuator }));
			LibraryManager.LoadDirectory(folder);

			var builder = new PanelBuilder(panel, new PanelBuilderPreferences { Spares = { ["Switching"] = 1 } });
			// Worked: three loads plus one spare need four channels, so two two-channel actuators
			// are created.
			builder.Compose(loads, CancellationToken.None, new PanelCompositionProgress());

			Assert.Equal(2, builder.CreatedDevices.Count());
			Assert.All(loads, l => Assert.Equal(panel, l.Panel));
			Assert.All(loads, l => Assert.NotNull(l.ConnectedChannel));
			// The one function without panel connectors is the spare channel.
			Assert.Single(panel.GetBusDevices().SelectMany(d => d.GetFunctions()).OfType<AbstractFunction>().Where(f => f.PanelConnectors.Count == 0));

			var link = LinkDesigner.CreateLink(building, "Link");
			LinkDesigner.AddConnectionMember(link, new PowerLinkMember(loads[0]), true);
			var pb = DomainDesigner.CreateBusDevice(building, button, "pb").GetFunctions().First();
			var t = DomainDesigner.CreateBusDevice(building, sensor, "t").GetFunctions().First();
			// The button's input carries the same DPT 1.001 as the linked load, and the link
			// accepts it; the 9.001 sensor and a second load are refused.
			Assert.True(LinkDesigner.IsLinkable(pb, link));
			Assert.False(LinkDesigner.IsLinkable(t, link));
			Assert.False(LinkDesigner.IsLinkable(loads[1], link));
			// Clearing again keeps the temporary catalog out of later tests in the same
			// collection.
			LibraryManager.Clear();
		}

		[Fact]
		public void ADeviceDeletedThroughItsFloorLeavesTheZoneHoldingIt()
		{
			var floor = InstallationDesigner.CreateBuilding(new Installation(), "b");
			var zone = DomainDesigner.CreateChild(floor, "Room 1", null);
			var device = DomainDesigner.CreateBusDevice(zone, new CatalogProduct { Id = "pb", Model = "Push button", BusType = BusType.Knx }, "pb");

			DomainDesigner.DeleteDevice(floor, device);

			// An empty result shows that the deletion, started from the building, removed the
			// device held by its child zone.
			Assert.Empty(floor.GetBusDevices());
		}
	}
}
