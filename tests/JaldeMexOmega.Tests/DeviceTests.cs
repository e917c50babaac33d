using JaldeMex.Omega.CommonProtocol;
using JaldeMex.Omega.KNX;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void KnxDeviceCopiedOntoAnotherLineKeepsItsProductAndSettingsAndLeavesTheOriginal()
		{
			var building = new Domain { Id = 1, Name = "Building", DomainType = DomainType.Building };
			var line1 = new Line { Id = 2, Name = "1.1", Address = 0x11, Parent = building };
			var line2 = new Line { Id = 3, Name = "1.2", Address = 0x12, Parent = building };
			building.Children.Add(line1);
			building.Children.Add(line2);
			var changed = new ChannelTypePreset { Id = "changed", ParameterValues = { ["delay"] = "5" } };
			var type = new ChannelType { Presets = { new ChannelTypePreset { Id = "default", IsDefault = true }, changed } };
			var product = new CatalogProduct { ProductId = "MTN6725-0001", Model = "DALI gateway", BusType = BusType.Knx, Channels = { new Channel { Id = "1", Type = type } } };

			var device = DeviceHelper.CreateDevice(building, product, "gateway", line1, 4, 7);
			var function = (BusFunction)device.Functions[0];
			function.Parameters.Add(new BusParameter { Id = "delay", Value = "0" });
			// ApplyPreset turns "delay" from "0" into "5" on the original before the copy. The
			// copy's single "5" is therefore taken from the original device, not from the default
			// preset.
			BusFunctionDesigner.ApplyPreset(function, changed, null, false);
			var copy = new KnxDevice().CopyDevice(building, device, line2, 1);

			Assert.NotSame(device, copy);
			Assert.NotEqual(device.Id, copy.Id);
			Assert.Same(product, copy.CatalogProduct);
			Assert.Same(line2, ((SModeDevice)copy.PhysicalDevice).Line);
			Assert.Same(line1, ((SModeDevice)device.PhysicalDevice).Line);
			Assert.Equal(7, ((SModeDevice)device.PhysicalDevice).Ia);
			Assert.Contains(copy, building.Devices);
			Assert.Equal("changed", copy.Functions[0].PresetId);
			Assert.Equal("5", Assert.Single(copy.Functions[0].GetParameters(false)).Value);
		}
	}
}
