using System.Linq;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Creates and copies the devices of a domain.
	/// </summary>
	public static class DomainDesigner
	{
		/// <summary>
		/// Creates a KNX device from a catalog product, named, under the domain, on the line and
		/// segment, with the device part of its individual address or none.
		/// </summary>
		public static BusDevice CreateKnxDevice(Domain domain, CatalogProduct product, string name, Line line, int segment, int? ia)
		{
			var device = NewBusDevice(domain, product, name);
			device.PhysicalDevice = new SModeDevice { Device = device, Line = line, Segment = segment, Ia = ia };
			return device;
		}

		/// <summary>
		/// Copies a KNX device onto the line under the domain. The copy keeps the product and
		/// name; it gets no individual address, so two devices never share one.
		/// </summary>
		public static BusDevice CopyKnxDevice(Domain domain, BusDevice source, Line line, int segment)
		{
			return CreateKnxDevice(domain, source.CatalogProduct, source.Name, line, segment, null);
		}

		/// <summary>
		/// Creates an extension module driven by its master device.
		/// </summary>
		public static BusDevice CreateExtensionDevice(Domain domain, CatalogProduct product, string name, BusDevice master, ActivationProcessor processor)
		{
			var device = NewBusDevice(domain, product, name);
			device.PhysicalDevice = new ExtensionDevice { Device = device, Master = master };
			return device;
		}

		/// <summary>
		/// Creates a device of a product that needs no bus address (controller, power supply).
		/// </summary>
		public static BusDevice CreateBusDevice(Domain domain, CatalogProduct product, string name)
		{
			return NewBusDevice(domain, product, name);
		}

		/// <summary>
		/// Removes the device from the domain, and with removeLinks its functions from the links
		/// of the installation.
		/// </summary>
		public static void DeleteDevice(Domain domain, AbstractDevice device, bool removeLinks)
		{
			if (device == null)
			{
				return;
			}
			domain.Devices.Remove(device);
			if (removeLinks)
			{
				foreach (Domain linkDomain in Flatten(domain.GetRoot()))
				{
					foreach (Link link in linkDomain.Links)
					{
						link.Members.RemoveAll(m => m.Function != null && m.Function.Device == device);
					}
				}
			}
			ModifyDomain(domain);
		}

		/// <summary>
		/// Writes the domain's installation to its project file.
		/// </summary>
		public static void ModifyDomain(Domain domain)
		{
			(domain.GetRoot() as Installation)?.Save();
		}

		private static BusDevice NewBusDevice(Domain domain, CatalogProduct product, string name)
		{
			var device = new BusDevice
			{
				Id = NextId(domain),
				Name = name,
				Domain = domain,
				CatalogProduct = product,
				ProductId = product.ProductId,
				BusType = product.BusType
			};
			domain.Devices.Add(device);
			return device;
		}

		/// <summary>
		/// One more than the highest id of the domains and devices of the tree.
		/// </summary>
		internal static int NextId(Domain domain)
		{
			var root = domain.GetRoot();
			var domains = Flatten(root).ToList();
			var max = domains.Max(d => d.Id);
			var devices = domains.SelectMany(d => d.Devices).ToList();
			if (devices.Count > 0)
			{
				max = System.Math.Max(max, devices.Max(d => d.Id));
			}
			return max + 1;
		}

		private static System.Collections.Generic.IEnumerable<Domain> Flatten(Domain domain)
		{
			return new[] { domain }.Concat(domain.Children.SelectMany(Flatten));
		}
	}
}
