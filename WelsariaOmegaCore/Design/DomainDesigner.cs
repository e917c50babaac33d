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
		/// segment, with the device part of its individual address or none. A Modbus product's
		/// device is a Modbus device instead, at the next free slave address of the installation
		/// with the product's serial line settings.
		/// </summary>
		public static BusDevice CreateKnxDevice(Domain domain, CatalogProduct product, string name, Line line, int segment, int? ia)
		{
			var device = NewBusDevice(domain, product, name);
			if (product.BusType == Library.Products.BusType.Modbus)
			{
				int address = domain.GetRoot().GetBusDevices(Library.Products.BusType.Modbus).Select(d => (d.PhysicalDevice as ModbusDevice)?.Address ?? 0).Max() + 1;
				device.PhysicalDevice = new ModbusDevice { Device = device, Address = address, BaudRate = product.BaudRate, Parity = product.Parity, Duplex = product.Duplex };
				return device;
			}
			device.PhysicalDevice = new SModeDevice { Device = device, Line = line, Segment = segment, Ia = ia };
			return device;
		}

		/// <summary>
		/// Copies a KNX device onto the line under the domain. The copy keeps the product, name,
		/// preset and its functions' presets and parameter values; it gets no individual address,
		/// so two devices never share one.
		/// </summary>
		public static BusDevice CopyKnxDevice(Domain domain, BusDevice source, Line line, int segment)
		{
			var copy = CreateKnxDevice(domain, source.CatalogProduct, source.Name, line, segment, null);
			copy.PresetId = source.PresetId;
			foreach (AbstractFunction function in copy.Functions)
			{
				if (source.Functions.FirstOrDefault(f => f.ChannelId == function.ChannelId) is AbstractFunction original)
				{
					function.ChannelTypeId = original.ChannelTypeId;
					function.PresetId = original.PresetId;
					function.Parameters = original.Parameters.Select(p => new BusParameter { Id = p.Id, Value = p.Value, IsVisible = p.IsVisible, Definition = p.Definition }).ToList();
				}
			}
			return copy;
		}

		/// <summary>
		/// Creates an extension module driven by its master device.
		/// </summary>
		public static BusDevice CreateExtensionDevice(Domain domain, CatalogProduct product, string name, BusDevice master, ActivationProcessor processor)
		{
			var device = NewBusDevice(domain, product, name);
			var position = master.GetExtensions().Count + 1;
			device.PhysicalDevice = new ExtensionDevice { Device = device, Master = master, Position = position };
			return device;
		}

		/// <summary>
		/// Creates a device of a product that needs no bus address (controller, power supply), or
		/// a panel actuator or KNX product put in a panel.
		/// </summary>
		public static BusDevice CreateBusDevice(Domain domain, CatalogProduct product, string name)
		{
			var device = NewBusDevice(domain, product, name);
			if (product.BusType == Library.Products.BusType.Optimus || product.BusType == Library.Products.BusType.Knx)
			{
				// A panel actuator (its extensions name it by its DeviceId) or a KNX product (a
				// DALI gateway) is a KNX device; line and address come later, from the topology.
				device.PhysicalDevice = new SModeDevice { Device = device };
			}
			return device;
		}

		/// <summary>
		/// Removes the device from the domain (or the zone under it that holds it), and with
		/// removeLinks its functions from the links of the installation.
		/// </summary>
		public static void DeleteDevice(Domain domain, AbstractDevice device, bool removeLinks)
		{
			if (device == null)
			{
				return;
			}
			domain.Devices.Remove(device);
			device.Domain?.Devices.Remove(device);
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

		public static void DeleteDevice(Domain domain, AbstractDevice device)
		{
			DeleteDevice(domain, device, true);
		}

		/// <summary>
		/// Creates a zone under the parent.
		/// </summary>
		public static Domain CreateChild(Domain parent, string name, string description)
		{
			var child = new Domain { Id = NextId(parent), Name = name, Description = description, DomainType = DomainType.Zone, Parent = parent };
			parent.Children.Add(child);
			ModifyDomain(parent);
			return child;
		}

		/// <summary>
		/// Removes a sub-domain with everything in it and the links of its devices; loads wired in a
		/// panel of it leave that panel.
		/// </summary>
		public static void DeleteChild(Domain parent, Domain child)
		{
			foreach (PowerDevice load in Flatten(child).SelectMany(d => d.GetAssociatedPowerDevices()).ToList())
			{
				PowerDesigner.SetPanel(load, null);
			}
			foreach (AbstractDevice device in child.GetAllDevices().ToList())
			{
				DeleteDevice(device.Domain, device, true);
			}
			parent.Children.Remove(child);
			ModifyDomain(parent);
		}

		public static System.Collections.Generic.IEnumerable<Domain> GetAllChildren(Domain domain)
		{
			return domain.GetAllChildren();
		}

		/// <summary>
		/// Places a load of the library's load model in the domain, with the model's default preset.
		/// </summary>
		public static PowerDevice CreatePowerDevice(Domain domain, Library.Products.Product loadModel, string name)
		{
			var device = new PowerDevice { Id = NextId(domain), Name = name, Domain = domain, Product = loadModel, ProductId = loadModel.Id };
			var presets = device.Channel?.Type.Presets;
			device.PresetId = presets?.FirstOrDefault(p => p.IsDefault)?.Id ?? presets?.FirstOrDefault()?.Id;
			domain.Devices.Add(device);
			ModifyDomain(domain);
			return device;
		}

		/// <summary>
		/// Moves a device into the target domain.
		/// </summary>
		public static void MoveDevice(Domain target, AbstractDevice device)
		{
			device.Domain?.Devices.Remove(device);
			device.Domain = target;
			target.Devices.Add(device);
			ModifyDomain(target);
		}

		/// <summary>
		/// Moves a zone under a new parent: under a zone it becomes a subzone, elsewhere a zone.
		/// </summary>
		public static void MoveInto(Domain child, Domain newParent)
		{
			if (child.DomainType == DomainType.Zone || child.DomainType == DomainType.SubZone)
			{
				child.DomainType = newParent.DomainType == DomainType.Zone ? DomainType.SubZone : DomainType.Zone;
			}
			child.Parent?.Children.Remove(child);
			child.Parent = newParent;
			newParent.Children.Add(child);
			ModifyDomain(newParent);
		}

		/// <summary>
		/// Gives a floor its plan picture.
		/// </summary>
		public static void SetImage(Domain floor, byte[] image)
		{
			floor.Image = image;
			ModifyDomain(floor);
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
			// One function per channel of the product, with the channel type's default preset and
			// parameters.
			foreach (var channel in product.Channels)
			{
				device.Functions.Add(new BusFunction
				{
					Id = device.Id + "." + channel.Id,
					Name = channel.Name ?? channel.Id,
					ChannelId = channel.Id,
					PresetId = channel.Type.Presets.FirstOrDefault(p => p.IsDefault)?.Id ?? channel.Type.Presets.FirstOrDefault()?.Id,
					Parameters = channel.Type.Parameters.Select(p => new BusParameter { Id = p.Id, Value = p.Value, IsVisible = p.IsVisible, Definition = p.Definition }).ToList(),
					Device = device
				});
			}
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
			var links = domains.SelectMany(d => d.Links).ToList();
			if (links.Count > 0)
			{
				max = System.Math.Max(max, links.Max(l => l.Id));
			}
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
