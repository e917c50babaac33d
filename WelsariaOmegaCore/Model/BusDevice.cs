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

		/// <summary>
		/// The device preset applied last (BusDeviceDesigner.ApplyPreset).
		/// </summary>
		public string PresetId { get; set; }

		/// <summary>
		/// Chosen commercial reference; the product's first one when none was chosen.
		/// </summary>
		public string ReferenceId { get; set; }

		[JsonIgnore]
		public CatalogProduct Product => CatalogProduct;

		[JsonIgnore]
		public ProductReference Reference => CatalogProduct?.References.FirstOrDefault(r => r.Reference == ReferenceId) ?? CatalogProduct?.References.FirstOrDefault();

		/// <summary>
		/// The device's functions and those of its extension modules.
		/// </summary>
		public IReadOnlyCollection<IFunction> GetAllFunctions()
		{
			return GetFunctions().Concat(GetExtensions().SelectMany(e => e.GetFunctions())).ToList();
		}

		/// <summary>
		/// The extension modules this device is master of, in their order.
		/// </summary>
		public List<BusDevice> GetExtensions()
		{
			var root = Domain?.GetRoot();
			if (root == null)
			{
				return new List<BusDevice>();
			}
			return Domain.Flatten(root).SelectMany(d => d.Devices).OfType<BusDevice>()
				.Where(d => d.PhysicalDevice is ExtensionDevice e && e.Master == this)
				.OrderBy(d => ((ExtensionDevice)d.PhysicalDevice).Position).ToList();
		}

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
