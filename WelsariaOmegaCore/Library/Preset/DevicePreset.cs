using System.Collections.Generic;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.Preset
{
	/// <summary>
	/// A ready-made setting of a whole device: the preset to give each of its channels.
	/// </summary>
	public class DevicePreset
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsDefault { get; set; }
		public ProductIcon Icon { get; set; } = new ProductIcon();

		/// <summary>
		/// Channel id to channel type preset id.
		/// </summary>
		public Dictionary<string, string> ChannelPresets { get; set; } = new Dictionary<string, string>();
	}
}
