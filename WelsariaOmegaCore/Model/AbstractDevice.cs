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
	}
}
