using JaldeMex.Omega.CommonProtocol;
using JaldeMex.Omega.KNX;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void KnxDeviceCopiedOntoAnotherLineKeepsItsProductAndLeavesTheOriginal()
		{
			var building = new Domain { Id = 1, Name = "Building", DomainType = DomainType.Building };
			var line1 = new Line { Id = 2, Name = "1.1", Address = 0x11, Parent = building };
			var line2 = new Line { Id = 3, Name = "1.2", Address = 0x12, Parent = building };
			building.Children.Add(line1);
			building.Children.Add(line2);
			var product = new CatalogProduct { ProductId = "MTN6725-0001", Model = "DALI gateway", BusType = BusType.Knx };

			var device = DeviceHelper.CreateDevice(building, product, "gateway", line1, 4, 7);
			var copy = new KnxDevice().CopyDevice(building, device, line2, 1);

			Assert.NotSame(device, copy);
			Assert.NotEqual(device.Id, copy.Id);
			Assert.Same(product, copy.CatalogProduct);
			Assert.Same(line2, ((SModeDevice)copy.PhysicalDevice).Line);
			Assert.Same(line1, ((SModeDevice)device.PhysicalDevice).Line);
			Assert.Equal(7, ((SModeDevice)device.PhysicalDevice).Ia);
			Assert.Contains(copy, building.Devices);
		}
	}
}
