using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A node of the installation's tree (building, floor, room, zone, area, line, panel) holding
	/// its sub-domains and the devices placed in it.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class Domain
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public DomainType DomainType { get; set; }
		public Domain Parent { get; set; }
		public List<Domain> Children { get; set; } = new List<Domain>();
		public List<AbstractDevice> Devices { get; set; } = new List<AbstractDevice>();
		public List<Link> Links { get; set; } = new List<Link>();
		public List<PanelConnector> PanelConnectors { get; set; } = new List<PanelConnector>();

		/// <summary>
		/// The floor plan picture of a floor, null when none.
		/// </summary>
		public byte[] Image { get; set; }

		/// <summary>
		/// A zone's outline on its floor's plan: 0 a rectangle, 1 a polygon; its bounds and, for a
		/// polygon, its vertices {x, y}.
		/// </summary>
		public int ZoneShape { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public List<double[]> Points { get; set; }

		public byte[] GetImage()
		{
			return Image;
		}

		public List<Domain> GetChildren()
		{
			return Children.ToList();
		}

		/// <summary>
		/// Every domain under this one.
		/// </summary>
		public IEnumerable<Domain> GetAllChildren()
		{
			return Children.SelectMany(Flatten).ToList();
		}

		/// <summary>
		/// Loads placed in this domain and its sub-domains.
		/// </summary>
		public List<PowerDevice> GetPowerDevices()
		{
			return GetAllDevices().OfType<PowerDevice>().ToList();
		}

		/// <summary>
		/// Loads of the installation wired in this panel.
		/// </summary>
		public IEnumerable<PowerDevice> GetAssociatedPowerDevices()
		{
			return Flatten(GetRoot()).SelectMany(d => d.Devices).OfType<PowerDevice>().Where(p => p.Panel == this).ToList();
		}

		/// <summary>
		/// Creates a panel (electrical distribution board) under this domain.
		/// </summary>
		public Domain CreatePanel(string name)
		{
			var panel = Design.DomainDesigner.CreateChild(this, name, null);
			panel.DomainType = DomainType.Panel;
			Design.DomainDesigner.ModifyDomain(this);
			return panel;
		}

		public void DeleteChild(Domain child)
		{
			Design.DomainDesigner.DeleteChild(this, child);
		}

		public void MoveDevice(AbstractDevice device)
		{
			Design.DomainDesigner.MoveDevice(this, device);
		}

		/// <summary>
		/// Deletes a device of this domain; withExtensions also deletes the extension modules it is master of.
		/// </summary>
		public void DeleteDevice(BusDevice device, bool withExtensions)
		{
			if (withExtensions)
			{
				foreach (BusDevice extension in device.GetExtensions())
				{
					Design.DomainDesigner.DeleteDevice(extension.Domain, extension, true);
				}
			}
			Design.DomainDesigner.DeleteDevice(device.Domain ?? this, device, true);
		}

		/// <summary>
		/// Names of the domains from the building down to this one, joined by the separator;
		/// withSelf includes this domain.
		/// </summary>
		public string GetShortPath(bool withSelf = true, string separator = "/")
		{
			var names = new List<string>();
			for (var domain = withSelf ? this : Parent; domain != null && !(domain is Installation); domain = domain.Parent)
			{
				names.Insert(0, domain.Name);
			}
			return string.Join(separator, names);
		}

		public IReadOnlyCollection<Link> GetLinks()
		{
			return Links.ToList();
		}

		/// <summary>
		/// Bus devices of this domain and its sub-domains on the bus; Undefined gives every bus.
		/// </summary>
		public List<BusDevice> GetBusDevices(Welsaria.Omega.Core.Library.Products.BusType busType = Welsaria.Omega.Core.Library.Products.BusType.Undefined)
		{
			return GetAllDevices().OfType<BusDevice>().Where(d => busType == Welsaria.Omega.Core.Library.Products.BusType.Undefined || d.BusType == busType).ToList();
		}

		/// <summary>
		/// Every device of this domain and of its sub-domains.
		/// </summary>
		public IEnumerable<AbstractDevice> GetAllDevices()
		{
			return Devices.Concat(Children.SelectMany(c => c.GetAllDevices()));
		}

		internal static IEnumerable<Domain> Flatten(Domain domain)
		{
			return new[] { domain }.Concat(domain.Children.SelectMany(Flatten));
		}

		/// <summary>
		/// The installation this domain belongs to; null when its tree has none at the root.
		/// </summary>
		[JsonIgnore]
		public Installation Installation => GetRoot() as Installation;

		/// <summary>
		/// The root of the tree this domain belongs to.
		/// </summary>
		public Domain GetRoot()
		{
			var domain = this;
			while (domain.Parent != null)
			{
				domain = domain.Parent;
			}
			return domain;
		}
	}
}
