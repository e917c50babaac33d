using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// A KNX group address of the installation (main&lt;&lt;11 | middle&lt;&lt;8 | sub) given to one
	/// datapoint of a function: for a link, or a supervision address the controller watches. A
	/// forced one was set by hand and is kept when addresses are given again; a configured one was
	/// written to the devices.
	/// </summary>
	[JsonObject(IsReference = true)]
	public class GroupAddress
	{
		public int Address { get; set; }
		public string Name { get; set; }
		public bool IsForced { get; set; }
		public bool IsSupervision { get; set; }
		public bool IsConfigured { get; set; }
		public string DatapointId { get; set; }
		public IFunction Function { get; set; }
		public Link Link { get; set; }

		[JsonIgnore]
		public AbstractDevice Device => Function?.Device;

		[JsonIgnore]
		public string FunctionId => Function?.Id;
	}
}
