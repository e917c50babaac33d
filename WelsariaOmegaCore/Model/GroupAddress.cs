using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A KNX group address of the installation; a forced one was set by hand and is kept when
	/// addresses are given again.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class GroupAddress
	{
		public int Address { get; set; }
		public string Name { get; set; }
		public bool IsForced { get; set; }
		public string DatapointId { get; set; }
		public IFunction Function { get; set; }
	}
}
