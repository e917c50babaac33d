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

		public IReadOnlyCollection<Link> GetLinks()
		{
			return Links.ToList();
		}

		/// <summary>
		/// Bus devices of this domain and its sub-domains on the bus; Undefined gives every bus.
		/// </summary>
		public IReadOnlyCollection<BusDevice> GetBusDevices(Welsaria.Omega.Core.Library.Products.BusType busType = Welsaria.Omega.Core.Library.Products.BusType.Undefined)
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
