using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A device on a bus, made from a catalog product. What is specific to its bus (line and
	/// individual address, master of an extension, ...) is held by its PhysicalDevice.
	/// </summary>
	public class BusDevice : AbstractDevice
	{
		public CatalogProduct CatalogProduct { get; set; }
		public string ProductId { get; set; }
		public BusType BusType { get; set; }
		public PhysicalDevice PhysicalDevice { get; set; }
		public BusDeviceBusState BusState { get; set; }

		[JsonIgnore]
		public CatalogProduct Product => CatalogProduct;

		/// <summary>
		/// The group addresses given to the datapoints of the device's functions.
		/// </summary>
		public IEnumerable<GroupAddress> GetGroupAddresses()
		{
			var installation = Domain?.GetRoot() as Installation;
			if (installation == null)
			{
				return Enumerable.Empty<GroupAddress>();
			}
			return installation.GroupAddresses.Where(g => g.Function != null && g.Function.Device == this).ToList();
		}
	}
}
