using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A wiring in a panel between actuator channels and the loads they drive.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class PanelConnector
	{
		public int Id { get; set; }
		public Domain Panel { get; set; }
		public List<IFunction> Functions { get; set; } = new List<IFunction>();
		public List<PowerDevice> PowerDevices { get; set; } = new List<PowerDevice>();

		/// <summary>
		/// The loads on this connector; recursive also gives the loads standing for them (DALI groups
		/// of a gateway's load).
		/// </summary>
		public IEnumerable<PowerDevice> GetPowerDevices(bool recursive)
		{
			if (!recursive)
			{
				return PowerDevices.ToList();
			}
			var all = PowerDevices.ToList();
			var root = Panel?.GetRoot();
			if (root != null)
			{
				all.AddRange(Domain.Flatten(root).SelectMany(d => d.Devices).OfType<PowerDevice>().Where(p => p.Device != null && PowerDevices.Contains(p.Device as PowerDevice)));
			}
			return all.Distinct().ToList();
		}
	}
}
