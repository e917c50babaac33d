using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Anything placed in a domain: a bus device or a powered load.
	/// </summary>
	[JsonObject(IsReference = true)]
	public abstract class AbstractDevice
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public Domain Domain { get; set; }
		public List<IFunction> Functions { get; set; } = new List<IFunction>();

		/// <summary>
		/// Position on the floor plan (DeviceDesigner.SetMap).
		/// </summary>
		public double X { get; set; }
		public double Y { get; set; }

		[JsonIgnore]
		public int DomainId => Domain?.Id ?? 0;

		public virtual IReadOnlyCollection<IFunction> GetFunctions()
		{
			return Functions.ToList();
		}

		/// <summary>
		/// Writes the device's installation to its project file.
		/// </summary>
		public void Save()
		{
			(Domain?.GetRoot() as Installation)?.Save();
		}

		/// <summary>
		/// Links of the whole installation that hold one of this device's functions.
		/// </summary>
		public IReadOnlyCollection<Link> GetLinks()
		{
			if (Domain == null)
			{
				return new List<Link>();
			}
			return Flatten(Domain.GetRoot()).SelectMany(d => d.Links).Where(l => l.Members.Any(m => m.Function != null && (m.Function.Device == this || m.Function == this as IFunction))).ToList();
		}

		private static IEnumerable<Domain> Flatten(Domain domain)
		{
			return Domain.Flatten(domain);
		}
	}
}
